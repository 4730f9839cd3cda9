using System;
using System.IO;
using System.Linq;
using BellaRia;
using Xunit;

namespace Launcher.Tests
{
    public class LauncherTests
    {
        [Fact]
        public void GameDirIsAHiddenFolderInHome()
        {
            var home = Environment.GetEnvironmentVariable("HOME");
            Assert.Equal(home + "/.Obnovik", GameDir.GetGameDir("Obnovik"));
        }

        [Fact]
        public void ShortcutStartsTheUpdaterWithTheBundledJava()
        {
            var gameDir = GameDir.GetGameDir("Obnovik");
            var link = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lnk");
            try
            {
                Shortcuts.CreateShortcut(link);
                var fields = File.ReadAllLines(link).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
                Assert.Equal(gameDir + @"\launcher\bootstrap\jre\bin\javaw.exe", fields["TargetPath"]);
                Assert.Equal("-jar \"" + gameDir + @"\launcher\bootstrap\updater.jar" + "\"", fields["Arguments"]);
            }
            finally
            {
                File.Delete(link);
            }
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            Assert.Equal(desktop + @"\BellaRia.lnk", Shortcuts.GetDesktopShortcutAddress());
        }
    }
}
