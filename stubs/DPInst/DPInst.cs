// Stand-in for DPInst.exe, the Windows driver package installer, embedded as the DPInst32 and
// DPInst64 resources. "/lm /sw" installs every INF in the folder this program lies in: it writes
// the package's Uninstall entry and its service key. "/u <inf>" (other switches may follow)
// removes the Uninstall entry that the same INF made. The exit code is the number of packages
// handled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace SynoFen.Stubs
{
    static class DPInst
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        static int Main(string[] args)
        {
            // Started with a path holding backslashes, the base folder Mono reports is wrong, so the
            // folder is taken from the path itself.
            string exePath = typeof(DPInst).Assembly.Location;
            string folder = exePath.Substring(0, exePath.LastIndexOfAny(new char[] { '\\', '/' }));

            int uninstall = Array.FindIndex(args, arg => arg.Equals("/u", StringComparison.OrdinalIgnoreCase));
            if (uninstall >= 0 && uninstall + 1 < args.Length)
            {
                return Uninstall(args[uninstall + 1]);
            }

            int handled = 0;
            foreach (string inf in Directory.GetFiles(folder, "*.inf"))
            {
                Install(inf, exePath);
                handled++;
            }
            return handled;
        }

        static void Install(string inf, string exePath)
        {
            Dictionary<string, string> entries = ReadInf(inf);
            string provider = Value(entries, "Version", "Provider");
            string[] driverVer = Value(entries, "Version", "DriverVer").Split(',');
            string driverClass = Value(entries, "Version", "Class");
            string[] addService = entries.First(entry => entry.Key.EndsWith(".AddService", StringComparison.OrdinalIgnoreCase)).Value.Split(',');
            string service = addService[0].Trim();

            RegistryKey uninstallEntry = Registry.LocalMachine.CreateSubKey(UninstallKey + @"\" + EntryName(inf));
            uninstallEntry.SetValue("Publisher", provider);
            uninstallEntry.SetValue("DisplayName", "Windows Driver Package - " + provider + " (" + service + ") " + driverClass);
            uninstallEntry.SetValue("DisplayVersion", driverVer[0].Trim() + " " + driverVer[1].Trim());
            uninstallEntry.SetValue("UninstallString", exePath + " /u " + inf);
            uninstallEntry.Close();

            // %12% is the drivers folder.
            RegistryKey serviceKey = Registry.LocalMachine.CreateSubKey(@"SYSTEM\ControlSet001\services\" + service);
            serviceKey.SetValue("ImagePath", Value(entries, addService[2].Trim(), "ServiceBinary").Replace("%12%", @"\SystemRoot\System32\drivers"));
            serviceKey.Close();
        }

        static int Uninstall(string inf)
        {
            string name = EntryName(inf);
            using (RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey(UninstallKey, true))
            {
                if (uninstallKey == null || uninstallKey.OpenSubKey(name) == null)
                {
                    return 0;
                }
                uninstallKey.DeleteSubKeyTree(name);
                return 1;
            }
        }

        /// <summary>
        /// The Uninstall entry is named from the INF's contents, so the same INF finds it again.
        /// </summary>
        static string EntryName(string inf)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return BitConverter.ToString(sha1.ComputeHash(File.ReadAllBytes(inf))).Replace("-", "");
            }
        }

        /// <summary>
        /// Reads "key=value" lines as "section.key"; the first of a repeated key counts. Comments
        /// start with ';'.
        /// </summary>
        static Dictionary<string, string> ReadInf(string inf)
        {
            Dictionary<string, string> entries = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string section = "";
            foreach (string fullLine in File.ReadAllLines(inf))
            {
                string line = fullLine.Split(';')[0].Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("["))
                {
                    section = line.Trim('[', ']');
                }
                else if (equals > 0 && !entries.ContainsKey(section + "." + line.Substring(0, equals).Trim()))
                {
                    entries[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            return entries;
        }

        /// <summary>
        /// A value with its %name% tokens replaced from [Strings]; quotes are dropped.
        /// </summary>
        static string Value(Dictionary<string, string> entries, string section, string key)
        {
            return Regex.Replace(entries[section + "." + key], "%([^%]+)%", token =>
            {
                string text;
                return entries.TryGetValue("Strings." + token.Groups[1].Value, out text) ? text.Trim('"') : token.Value;
            });
        }
    }
}
