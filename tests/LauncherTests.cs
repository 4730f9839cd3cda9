/*
 * Checks three behaviours with xUnit: the game folder is a hidden folder under HOME, the shortcut
 * starts updater.jar with the bundled javaw.exe, and a firewall rule is recorded once with its
 * quotes removed. The shortcut fields are read back from the Name=value lines that
 * WshShortcut.Save writes.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BellaRia;
using Xunit;

namespace Launcher.Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// CallerFilePath supplies this source file's path at compile time, so the stubs folder is
        /// found next to tests no matter what the working directory is.
        /// </summary>
        private static string StubsDir([CallerFilePath] string testFile = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(testFile), "..", "stubs"));
        }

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
                // Splitting at the first '=' only keeps values that contain '=' whole.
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

        [Fact]
        public void FirewallRuleIsAddedOnlyOnceWithoutQuotes()
        {
            var rules = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rules");
            // These environment changes are process-wide and stay set after the test ends.
            Environment.SetEnvironmentVariable("NETSH_RULES", rules);
            Environment.SetEnvironmentVariable("PATH", StubsDir() + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            var program = GameDir.GetGameDir("Obnovik") + @"\game\server.exe";
            try
            {
                Firewall.AllowFirewall("\"" + program + "\"", "\"Game Server\"");
                // The expected line is the rule name, a tab, then the program path, with both
                // quote pairs stripped.
                Assert.Equal(new[] { "Game Server\t" + program }, File.ReadAllLines(rules));

                // A repeated call with the same arguments must not add a second line.
                Firewall.AllowFirewall("\"" + program + "\"", "\"Game Server\"");
                Assert.Single(File.ReadAllLines(rules));
            }
            finally
            {
                File.Delete(rules);
            }
        }
    }
}
