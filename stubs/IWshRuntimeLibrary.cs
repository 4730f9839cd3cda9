// Stand-in for the Windows Script Host Object Model (IWshRuntimeLibrary), a COM
// library that only Windows has. It holds just what src/Shortcuts.cs calls; Save()
// writes the shortcut as a small text file of Name=value lines, so that what the
// program set can be read back.
using System;
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        public WshCollection SpecialFolders { get; } = new WshCollection();

        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    public class WshCollection
    {
        public object Item(ref object index)
        {
            var folder = (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), (string)index, true);
            return Environment.GetFolderPath(folder);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string _fullName;

        public WshShortcut(string fullName)
        {
            _fullName = fullName;
        }

        public string Description { get; set; }
        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            File.WriteAllLines(_fullName, new[]
            {
                "Description=" + Description,
                "TargetPath=" + TargetPath,
                "Arguments=" + Arguments,
                "IconLocation=" + IconLocation
            });
        }
    }
}
