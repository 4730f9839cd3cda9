/*
 * Builds a per-user data folder for a name. On Windows, "Obnovik" maps to
 * %HOMEDRIVE%%HOMEPATH%\AppData\Roaming\.Obnovik. Unix uses a dot folder under HOME, and macOS
 * uses Library/Application Support.
 */
using System;

namespace BellaRia
{
    public static class GameDir
    {
        public static string GetGameDir(string name)
        {
            string home = Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX
                    ? Environment.GetEnvironmentVariable("HOME")
                    : Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%");
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Unix:
                    return home + @"/." + name;
                case PlatformID.MacOSX:
                    return home + @"/Library/Application Support/" + name;
                default:
                    return home + @"\AppData\Roaming\." + name;
            }
        }
    }
}
