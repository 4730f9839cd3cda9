/*
 * Creates Windows .lnk shortcuts through the WSH COM library. Each shortcut runs the bundled javaw
 * on updater.jar and uses the game directory's icon. The desktop location comes from WSH's
 * "Desktop" special folder.
 */
using IWshRuntimeLibrary;

namespace BellaRia
{
    public class Shortcuts
    {
        public static void CreateShortcut(string shortcutAddress)
        {
            var shell = new WshShell();
            var shortcut = (IWshShortcut)shell.CreateShortcut(shortcutAddress);
            shortcut.Description = "Obnovik Minecraft Launcher and Client";
            shortcut.TargetPath = GameDir.GetGameDir("Obnovik") + @"\launcher\bootstrap\jre\bin\javaw.exe";
            // This launch gets no -Xmx1G and no working directory, unlike the updater run in
            // Download.
            shortcut.Arguments = "-jar \"" + GameDir.GetGameDir("Obnovik") + @"\launcher\bootstrap\updater.jar" + "\"";
            shortcut.IconLocation = GameDir.GetGameDir("Obnovik") + @"\launcher\bootstrap\obnovik.ico";
            shortcut.Save();
        }
        public static string GetDesktopShortcutAddress()
        {
            object folder = "Desktop";
            var shell = new WshShell();
            return (string)shell.SpecialFolders.Item(ref folder) + @"\BellaRia.lnk";
        }
    }
}
