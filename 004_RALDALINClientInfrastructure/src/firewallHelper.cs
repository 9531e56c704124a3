/*
 * Opens or closes a local TCP port in the Windows firewall by building netsh advfirewall commands
 * and running each through cmd.exe. Both public methods clean their inputs first. Each then issues
 * one inbound and one outbound command with the same rule name and port. The commands run one
 * after the other, and each waits for its process to exit.
 */
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.Text.RegularExpressions;

namespace RALDALIN.Client.Infrastructure
{
    public class firewallHelper
    {
        private static string FirewallCmd { get; } = "netsh advfirewall firewall";

        public static void AddRule(string port,string ruleName)
        {
            port = SanitizePort(port);
            ruleName = SanitizeRuleName(ruleName);
            var inCommand = $"{FirewallCmd} add rule name=\"{ruleName}\" dir=in protocol=TCP localport={port} action=allow";
            var outCommand = $"{FirewallCmd} add rule name=\"{ruleName}\" dir=out protocol=TCP localport={port} action=allow";
            RunCmd(inCommand);
            RunCmd(outCommand);
        }

        public static void RemoveRule(string port, string ruleName)
        {
            port = SanitizePort(port);
            ruleName = SanitizeRuleName(ruleName);
            var inCommand = $"{FirewallCmd} delete rule name=\"{ruleName}\" dir=in protocol=TCP localport={port}";
            var outCommand = $"{FirewallCmd} delete rule name=\"{ruleName}\" dir=out protocol=TCP localport={port}";
            RunCmd(inCommand);
            RunCmd(outCommand);
        }

        /// <summary>
        /// Keeps only letters, digits, commas and hyphens. A list such as 80,443 or a range such as
        /// 5000-5010 survives, while spaces and shell characters are dropped. Null becomes empty.
        /// </summary>
        private static string SanitizePort(string port)
        {
            return Regex.Replace(port ?? string.Empty, @"[^A-Za-z0-9,\-]", string.Empty);
        }

        /// <summary>
        /// Removes double quotes, &amp;, |, &lt;, &gt;, ^, % and line breaks. These would end the
        /// quoted name or be interpreted by cmd.exe.
        /// </summary>
        private static string SanitizeRuleName(string ruleName)
        {
            return Regex.Replace(ruleName ?? string.Empty, "[\"&|<>^%\\r\\n]", string.Empty);
        }
        
        /// <summary>
        /// Runs the command through cmd /c and waits for it to finish. Any exception is swallowed,
        /// so callers get no sign that a rule was not applied.
        /// </summary>
        private static void RunCmd(string command)
        {
            try
            {
                using (var myPro = new Process())
                {
                    myPro.StartInfo.FileName = "cmd.exe";
                    myPro.StartInfo.Arguments = "/c " + command;
                    myPro.StartInfo.UseShellExecute = false;
                    myPro.StartInfo.RedirectStandardInput = true;
                    myPro.StartInfo.RedirectStandardOutput = true;
                    myPro.StartInfo.RedirectStandardError = true;
                    myPro.StartInfo.CreateNoWindow = false;
                    myPro.Start();
                    myPro.WaitForExit();
                    myPro.Close();
                }
            }
            catch
            {
            }
        }
    }
}
