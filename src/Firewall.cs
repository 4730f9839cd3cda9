/*
 * Adds an inbound allow rule for one program through netsh, unless a rule with the given name
 * already exists. Double quotes are stripped from both the path and the rule name, so neither can
 * end the quoted netsh arguments early.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace BellaRia
{
    public class Firewall
    {


        static public void AllowFirewall(string path, string ruleName)
        {
            path = StripQuotes(path);
            ruleName = StripQuotes(ruleName);
            Process process = new Process
            {
                EnableRaisingEvents = false,
                StartInfo = {
                    FileName = "netsh",
                    Arguments = "advfirewall firewall show rule name=\"" + ruleName + "\"" ,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            bool hasrule = false;
            process.Start();
            while(!process.StandardOutput.EndOfStream)
            {
                string s = process.StandardOutput.ReadLine();
                // Any output line that contains the rule name as a substring counts as an existing
                // rule.
                if(s != null && (hasrule = s.Contains(ruleName)))
                {
                    break;
                }
            }
            process.WaitForExit();
            if(hasrule)
            {
                return;
            }
            process = new Process
            {
                EnableRaisingEvents = false,
            };
            process.StartInfo.FileName = "netsh";
            // The new rule allows every protocol and address, limited to the given program path.
            process.StartInfo.Arguments =
                "advfirewall firewall add rule name=\"" +
                ruleName +
                "\" dir=in action=allow protocol=any localip=any remoteip=any program=\"" +
                path +
                "\"";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            process.WaitForExit();
        }

        /// <summary>
        /// Null is returned unchanged, and all double quotes are removed, e.g. a"b becomes ab.
        /// </summary>
        private static string StripQuotes(string value)
        {
            return value == null ? null : value.Replace("\"", "");
        }
    }
}
