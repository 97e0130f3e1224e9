/*
 * These tests start the installer as a separate process and judge it only from outside: its exit
 * code, its log file, and the key folders in the per-test Mono registry. Before a run, a test can
 * seed the registry by writing a key's values.xml directly. After the run, it reads those files
 * back. xUnit builds a new instance for each test, so the constructor and Dispose create and
 * delete a fresh home folder every time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

namespace SynoFen.Tests
{
    // Each test runs the built installer through stubs/run, with its own HOME (log and work
    // folder, also the working directory) and its own MONO_REGISTRY_PATH, on the X display that
    // xvfb-run gives.
    public class InstallerTests : IDisposable
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string ServiceKey = @"SYSTEM\ControlSet001\services\OptoPortService";
        private const string ReaderKey = @"SYSTEM\CurrentControlSet\Enum\USB\VID_065A&PID_0009\5&2F3B1C4&0&2";

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance gets its own folder
        /// name.
        /// </summary>
        private readonly string home = Path.Combine(Path.GetTempPath(), "installer-test-" + Guid.NewGuid().ToString("N"));

        public InstallerTests()
        {
            Directory.CreateDirectory(home);
        }

        public void Dispose()
        {
            // The recursive delete also removes the registry folder and the log.
            Directory.Delete(home, true);
        }

        [Fact]
        public void WindowStartsAndShowsItsTexts()
        {
            Process installer = Start("");
            try
            {
                string windows = "";
                // This polls the X window tree once a second, up to 60 tries, until the version
                // text shows. The window appearing counts as success, so the installer must still
                // be running.
                for (int i = 0; i < 60 && !windows.Contains("Driver version 3.0.0.0"); i++)
                {
                    Thread.Sleep(1000);
                    windows = Output("xwininfo", "-root -tree");
                }
                Assert.False(installer.HasExited);
                Assert.Contains("\"USB Driver Installer\"", windows);
                Assert.Contains("\"Install\"", windows);
                Assert.Contains("\"Uninstall\"", windows);
                Assert.Contains("This program installs the USB driver", windows);
                Assert.Contains("Driver version 3.0.0.0", windows);
            }
            finally
            {
                // The window stays open until it is closed, so the test ends the process in
                // finally, even when an assertion fails.
                installer.Kill();
                installer.WaitForExit();
            }
        }

        [Fact]
        public void SilentInstallWritesTheDriverAndStopsAtTheSameVersion()
        {
            Assert.Equal(0, Run("/s"));
            Assert.Single(Entries(), entry => entry.Contains("DORVAVIK CO.,LTD") && entry.Contains(" 3.0.0.0<"));
            Assert.True(Directory.Exists(KeyFolder(ServiceKey)));
            Assert.Contains("Install OK!!", Log());

            // A second install of the same version exits 2 instead of 0.
            Assert.Equal(2, Run("/s"));
            Assert.Contains("Same version installed!!", Log());
        }

        [Fact]
        public void SilentUninstallRemovesTheEntryAndTheServiceKey()
        {
            Assert.Equal(0, Run("/s"));

            Assert.Equal(0, Run("/s /u"));
            Assert.Empty(Entries());
            Assert.False(Directory.Exists(KeyFolder(ServiceKey)));
            Assert.Contains("Uninstall OK!!", Log());
        }

        [Fact]
        public void SilentUninstallWithNothingInstalledFails()
        {
            // Uninstall with no entry present exits 1.
            Assert.Equal(1, Run("/s /u"));
            Assert.Contains("Not installed!!", Log());
        }

        [Fact]
        public void UnsupportedWindowsOrProcessorStopsTheInstall()
        {
            // Start places these settings in the installer's environment. Each run must exit 1,
            // write its own log line and leave no Uninstall entry.
            Assert.Equal(1, Run("/s", "KERNEL32_VERSION=6.0"));
            Assert.Contains("Invalid OS version!!", Log());

            Assert.Equal(1, Run("/s", "KERNEL32_PROCESSOR=6"));
            Assert.Contains("Invalid processor architecture!!", Log());
            Assert.Empty(Entries());
        }

        [Fact]
        public void InstallRemovesTheDeviceKeysOfAReader()
        {
            WriteKey(ReaderKey, "DeviceDesc", "Mivanix USB Code Reader 1D");

            Assert.Equal(0, Run("/s"));
            Assert.False(Directory.Exists(KeyFolder(ReaderKey)));
            Assert.Contains("Delete 1D Device OK!!", Log());
        }

        [Fact]
        public void ReaderWhosePortCannotBeOpenedStopsTheInstall()
        {
            // Here FriendlyName carries the port, and the install stops with exit code 1 before
            // any entry is written.
            WriteKey(ReaderKey, "FriendlyName", "Mivanix USB Code Reader 1D (COM3)");

            Assert.Equal(1, Run("/s"));
            Assert.Contains("IsConnectDevice Check NG!!", Log());
            Assert.Empty(Entries());
        }

        [Fact]
        public void InstallRemovesTheEntryOfAnOlderVersionButNotOtherProducts()
        {
            string oldEntry = UninstallKey + @"\OptoPortOld";
            // This entry shares the publisher and the driver DisplayName form but has version
            // 2.0.0.0. The entry written at 552 has the same publisher but a different
            // DisplayName, and it must survive.
            WriteKey(oldEntry, "Publisher", "DORVAVIK CO.,LTD", "DisplayName", "Windows Driver Package - DORVAVIK CO.,LTD (OptoPortService) Ports",
                "DisplayVersion", "05/10/2019 2.0.0.0", "UninstallString", @"C:\Program Files\DIFX\DPInst.exe /u C:\OptoPort\OptoPort.inf");
            string otherProduct = UninstallKey + @"\ReaderUtility";
            WriteKey(otherProduct, "Publisher", "DORVAVIK CO.,LTD", "DisplayName", "Mivanix Code Reader Utility",
                "DisplayVersion", "1.2.0", "UninstallString", @"C:\Program Files\Mivanix\uninst.exe");

            Assert.Equal(0, Run("/s"));
            Assert.False(Directory.Exists(KeyFolder(oldEntry)));
            Assert.True(Directory.Exists(KeyFolder(otherProduct)));
            Assert.Single(Entries(), entry => entry.Contains(" 3.0.0.0<"));
            Assert.Contains("DeleteUninstallRegistry OK!!", Log());
        }

        private static string Top([CallerFilePath] string file = "")
        {
            // CallerFilePath is filled in at compile time. For example,
            // /repo/tests/InstallerTests.cs gives /repo/tests and then /repo, where stubs/run
            // lies.
            return Path.GetDirectoryName(Path.GetDirectoryName(file));
        }

        private Process Start(string arguments, params string[] environment)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("bash", Path.Combine(Top(), "stubs", "run") + " " + arguments);
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = home;
            startInfo.EnvironmentVariables["HOME"] = home;
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(home, "registry");
            foreach (string setting in environment)
            {
                // Each setting is "NAME=VALUE". For example, "KERNEL32_VERSION=6.0" sets
                // KERNEL32_VERSION to 6.0.
                startInfo.EnvironmentVariables[setting.Split('=')[0]] = setting.Split('=')[1];
            }
            return Process.Start(startInfo);
        }

        private int Run(string arguments, params string[] environment)
        {
            Process installer = Start(arguments, environment);
            // The wait is at most 180000 ms, three minutes. If the process is still running, the
            // assertion fails before ExitCode is read, and ExitCode cannot be read from a running
            // process anyway.
            Assert.True(installer.WaitForExit(180000));
            return installer.ExitCode;
        }

        private static string Output(string program, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            using (Process process = Process.Start(startInfo))
            {
                // All output is read before waiting, so the child cannot block on a full pipe
                // while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private string Log()
        {
            // Because HOME is the test's own folder, this log holds only this test's runs. It
            // throws if the installer never wrote it.
            return File.ReadAllText(Path.Combine(home, ".config", "OptoInstaller", "USBDriverInstallLog.txt"));
        }

        // Mono keeps a key as a folder, named in lower case, with its values in values.xml.
        private string KeyFolder(string key)
        {
            // For example, ServiceKey becomes
            // <home>/registry/LocalMachine/system/controlset001/services/optoportservice.
            return Path.Combine(home, "registry", "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'));
        }

        /// <summary>
        /// The arguments alternate name, value, name, value. Each pair becomes one string value,
        /// and the values.xml written replaces any existing one.
        /// </summary>
        private void WriteKey(string key, params string[] namesAndValues)
        {
            string values = "";
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                values += "<value name=\"" + namesAndValues[i] + "\" type=\"string\">" + namesAndValues[i + 1] + "</value>";
            }
            Directory.CreateDirectory(KeyFolder(key));
            File.WriteAllText(Path.Combine(KeyFolder(key), "values.xml"), "<values>" + values + "</values>");
        }

        private string[] Entries()
        {
            string uninstall = KeyFolder(UninstallKey);
            // This returns one values.xml text per Uninstall subkey. It gives an empty array when
            // the Uninstall key folder does not exist yet.
            return Directory.Exists(uninstall) ? Directory.GetDirectories(uninstall).Select(entry => File.ReadAllText(Path.Combine(entry, "values.xml"))).ToArray() : new string[0];
        }
    }
}
