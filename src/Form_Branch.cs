/*
 * Installs or uninstalls a USB serial driver package from one WinForms window, either through its
 * two buttons or silently when started with /s, where /u selects uninstall. Each button handler
 * runs a fixed chain of checks on the UI thread (administrator rights, the serial port of a
 * matching device, any registered earlier package, processor architecture and, for install, the OS
 * version) and stops at the first failure with a message box or, in silent mode, an exit code and
 * Close. The actual work extracts embedded tools and driver files from resources into one scratch
 * folder (root), runs them as child processes, waits, and deletes that folder again. MakeFiles,
 * MakeDevcon, DoInstall and DeleteConnectDeviceHistory all share and wipe that folder in turn, so
 * their calls must not overlap. Leftover driver files, inf files and service keys are then removed
 * directly from the system folders and registry, and every step appends a line to a log file.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading;
using System.Security.Principal;
using System.Resources;
using SynoFen.Properties;
using System.Management;
using System.Text.RegularExpressions;

namespace SynoFen
{
    public partial class Form_Branch : Form
    {
        #region -- Constant Definitions --

        // Driver Version information
        public const string INSTALL_VERSION = "3.0.0.0";

        // OS Version information
        public const short OSVERSIONINFOEX_SIZE = 156;
        /// <summary>
        /// 148 is five four-byte ints plus the 128-byte ANSI szCSDVersion buffer; the EX size of
        /// 156 adds the trailing fields of 2+2+2+1+1 bytes.
        /// </summary>
        public const short OSVERSIONINFO_SIZE = 148;
        /// <summary>
        /// Values of dwPlatformId; the install path never reads that field and relies on
        /// wProductType and the version numbers instead.
        /// </summary>
        public const byte VER_PLATFORM_WIN32s = 0;
        public const byte VER_PLATFORM_WIN32_WINDOWS = 1;
        public const byte VER_PLATFORM_WIN32_NT = 2;
        /// <summary>
        /// Bit flags that GetVersionEx can report in wSuiteMask.
        /// </summary>
        public const short VER_SUITE_PERSONAL = 0x0200;
        public const short VER_SUITE_DATACENTER = 0x0080;
        public const short VER_SUITE_ENTERPRISE = 0x0002;
        public const short VER_SUITE_BLADE = 0x0400;
        /// <summary>
        /// Values of wProductType. The OS check accepts only workstation and server, and any other
        /// value skips the version switch entirely.
        /// </summary>
        public const byte VER_NT_WORKSTATION = 0x1;
        public const byte VER_NT_DOMAIN_CONTROLLER = 0x2;
        public const byte VER_NT_SERVER = 0x3;
        /// <summary>
        /// Product type codes that GetProductInfo can write to its out parameter.
        /// </summary>
        public const uint PRODUCT_BUSINESS = 0x00000006;
        public const uint PRODUCT_ENTERPRISE = 0x00000004;
        public const uint PRODUCT_HOME_BASIC = 0x00000002;
        public const uint PRODUCT_HOME_PREMIUM = 0x00000003;
        public const uint PRODUCT_ULTIMATE = 0x00000001;
        public const uint PRODUCT_UNDEFINED = 0x00000000;

        /// <summary>
        /// Field order and sizes mirror the native OSVERSIONINFOEX layout, so fields must not be
        /// reordered or retyped without changing the size constants above.
        /// </summary>
        public struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            /// <summary>
            /// The struct has no CharSet, so it marshals as ANSI and this field occupies exactly
            /// 128 bytes, matching the GetVersionExA entry point.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }
        /// <summary>
        /// Bound to the ANSI entry so the struct's 128-byte string and the size constants line up.
        /// A zero return means the call rejected the struct, which the install handler answers by
        /// retrying with the shorter size.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVersionExA")]
        public static extern int GetVersionEx(ref OSVERSIONINFOEX o);


        // CPU Architecture information
        public struct SYSTEM_INFO
        {
            /// <summary>
            /// GetNativeSystemInfo puts the processor architecture in the low 16 bits of this
            /// first field. The handlers accept only 0 (32-bit) and 9 (64-bit).
            /// </summary>
            public UInt32 dwOemId;
            public UInt32 dwPageSize;
            public UIntPtr lpMinimumApplicationAddress;
            public UIntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public UInt32 dwNumberOfProcessors;
            public UInt32 dwProcessorType;
            public UInt32 dwAllocationGranularity;
            public UInt32 wProcessorLevel;
            public UInt32 wProcessorRevision;
        }

        /// <summary>
        /// Writes a product type code for the given OS and service pack numbers into
        /// pdwReturnedProductType.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetProductInfo")]
        public static extern bool GetProductInfo(int dwOSMajorVersion, int dwOSMinorVersion, int dwSpMajorVersion, int dwSpMinorVersion, out uint pdwReturnedProductType);

        /// <summary>
        /// The native variant reports the machine's own architecture even to a 32-bit process
        /// running on 64-bit Windows, so the driver set chosen from it matches the OS rather than
        /// this process.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetNativeSystemInfo")]
        public static extern bool GetSystemInfo(ref SYSTEM_INFO sysInfo);

        // DriverData
        private string root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\DorvaVik\UsbDriverInstaller";
        /// <summary>
        /// Subfolders that InitializeDirectory creates inside root. The extracted files themselves
        /// land directly in root, because the file constants below carry their own leading
        /// backslash.
        /// </summary>
        private const string Folder32 = @"\i386";
        private const string Folder64 = @"\amd64";

        /// <summary>
        /// Each name starts with a backslash so it can be appended directly to root, or to the
        /// system drivers folder in DeleteSysFile.
        /// </summary>
        private const string DPInstExe = @"\DPInst.exe";
        private const string JpnRes = @"\ja-JP\Installer.resources.dll";
        private const string OptoPortInf = @"\OptoPort.inf";
        private const string OptoPortSys = @"\OptoPort.sys";
        private const string OptoPortCat = @"\optoport.cat";
        private const string WdfCoInstDll = @"\WdfCoinstaller01011.dll";
        private const string DevconExe = @"\devcon.exe";

        // Flags
        public bool osVersion = false;
        /// <summary>
        /// Set from the command line in Form_Branch_Load. debugFlag only enables exception dialogs,
        /// and only while silentFlag is off.
        /// </summary>
        public bool debugFlag = false;
        public bool silentFlag = false;
        /// <summary>
        /// Only read in silent mode, where Form_Branch_Shown uses it to decide which button to
        /// click.
        /// </summary>
        public bool uninstallFlag = false;

        #endregion

        #region -- Constructor --
        /// <summary>
        /// Builds the controls and fills the window with the version label and the introductory
        /// text before it is shown.
        /// </summary>
        public Form_Branch()
        {
            InitializeComponent();
            StartPosition = FormStartPosition.CenterScreen;

            // Reparenting label2 into pictureBox1 makes its transparent background show the
            // watermark image; its position becomes relative to the picture box.
            this.pictureBox1.Controls.Add(this.label2);
            this.label2.Text = Resources.String_DriverVersionFull;
            this.textBox1.Text = Resources.String_Information;

        }
        #endregion

        #region -- Event Handler --

        // Install button
        [STAThread]
        private void button1_Click(object sender, EventArgs e)
        {

            // Runs the whole install on the UI thread, using textBox1 as a progress log. Every
            // check below returns early on failure; in silent mode a failed check sets a non-zero
            // exit code and closes the form instead of showing a dialog.
            textBox1.ForeColor = System.Drawing.Color.Teal;
            textBox1.Text = "";
            int result;
            // The wait cursor stays until the finish dialog is shown; early returns leave it to
            // the next mouse move.
            Cursor wCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            LogOutput("Installation started!!");

            // Later steps write under HKLM, the Windows inf folder and the system drivers folder,
            // which need an elevated process.
            if (!IsAdministrator())
            {
                if (!silentFlag)
                {
                    MessageBox.Show(Resources.String_InstallationAsAdministrator, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    // Close does not end this method; the return after the log line does, so each
                    // silent branch still logs its failure.
                    Environment.ExitCode = 1;
                    this.Close();
                }
                LogOutput("Administrator Check NG!!");
                return;
            }
            LogOutput("Administrator Check OK!!");

            // To deal with no connection of the device
            if (!IsConnectDevice())
            {
                if (!silentFlag)
                {
                    MessageBox.Show(Resources.String_DisconnectCommunication, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    Environment.ExitCode = 1;
                    this.Close();
                }
                LogOutput("IsConnectDevice Check NG!!");
                return;
            }
            LogOutput("IsConnectDevice Check OK!!");

            // The architecture value read here chooses the 32- or 64-bit tools both for the device
            // cleanup just below and for DoInstall later.
            SYSTEM_INFO sysInfo = new SYSTEM_INFO();
            GetSystemInfo(ref sysInfo);

            // Runs before the architecture check, so an unknown architecture still reaches
            // MakeDevcon, which uses the 64-bit devcon for any value other than 0.
            if (DeleteConnectDeviceHistory(sysInfo.dwOemId))
            {
                LogOutput("Delete Connect Device History OK!!");
            }

            // To deal with already exist the Win7 driver
            string chkFormerVersion = CheckAndUnInstallFormerVersion(true);
            // Result codes: s means an entry at INSTALL_VERSION was found, e means the Uninstall
            // key could not be opened, and n covers everything else, including a different version
            // that was just uninstalled or had its entry removed. Only s stops the install; e and
            // n continue.
            if (chkFormerVersion != "n")
            {
                if (chkFormerVersion == "s")
                {
                    if (!silentFlag)
                    {
                        this.textBox1.Text += Resources.String_InstalledSame + "\r\n";
                        MessageBox.Show(Resources.String_MB_ErrorInstalledSame, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        // Exit code 2 is kept for an already installed same version, apart from 1
                        // for failed checks and -1 for a failed driver run.
                        Environment.ExitCode = 2;
                        this.Close();
                    }
                    LogOutput("Installed Check Result : Same version installed!!");
                    return;
                }
                // Reached only for e, because s has already returned.
                LogOutput("Installed Check Result : No exist Registry for UninstallDifferentVersion!!");
            }

            textBox1.Text += "\r\n";

            // To deal with a different OS
            this.osVersion = true;
            this.textBox1.Text += Resources.String_OSVersionCheck + "\r\n";
            OSVERSIONINFOEX versionInfo = new OSVERSIONINFOEX();
            // The EX size is tried first; on a zero return the call is repeated with the plain
            // size, which leaves the EX-only fields such as wProductType at zero.
            versionInfo.dwOSVersionInfoSize = OSVERSIONINFOEX_SIZE;
            int retCode = GetVersionEx(ref versionInfo);
            if (retCode == 0)
            {
                versionInfo.dwOSVersionInfoSize = OSVERSIONINFO_SIZE;
                GetVersionEx(ref versionInfo);
            }

            this.textBox1.Text += "  Version: " + versionInfo.dwMajorVersion.ToString() + "." + versionInfo.dwMinorVersion.ToString();

            // Any other product type, including the zero left by the fallback call, skips this
            // switch and keeps osVersion true, so the check passes.
            if ((versionInfo.wProductType == VER_NT_WORKSTATION) || (versionInfo.wProductType == VER_NT_SERVER))
            {
                // Example: major 6 with minor 1 passes, major 6 with minor 0 fails, major 5 fails,
                // and any major other than 6 or 10 fails.
                switch (versionInfo.dwMajorVersion)
                {
                    // For Windows XP Family
                    case 5:
                        {
                            this.osVersion = false;
                            break;
                        }
                    // For Windows Vista or 7 Family
                    case 6:
                        {
                            switch (versionInfo.dwMinorVersion)
                            {
                                case 1:         // Windows 7
                                case 2:         // Windows 8
                                case 3:         // Windows 8.1
                                    break;
                                default:
                                    this.osVersion = false;
                                    break;
                            }
                            break;
                        }

                    // For Windows 10 Family
                    case 10:
                        {
                            switch (versionInfo.dwMinorVersion)
                            {
                                case 0:             // Windows 10
                                case 1:             // Windows 10
                                case 2:             // Windows 10
                                    break;
                                default:
                                    this.osVersion = false;
                                    break;
                            }
                            break;

                        }
                    default:
                        {
                            this.osVersion = false;
                            break;
                        }
                }
            }

            LogOutput("OS Version : " + versionInfo.dwMajorVersion + "." + versionInfo.dwMinorVersion);

            // osVersion stays set on the form after this handler, but only this check reads it.
            if (this.osVersion)
            {
                textBox1.Text += " ...OK!" + "\r\n";
            }
            else
            {
                if (!silentFlag)
                {
                    textBox1.Text += " ...Fail." + "\r\n";
                    MessageBox.Show(Resources.String_MB_ErrorOsVersion, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    Environment.ExitCode = 1;
                    this.Close();
                }
                LogOutput("OS Check Error : Invalid OS version!!");
                return;
            }

            // The same value goes on to DoInstall, where MakeFiles takes the 32-bit files only for
            // 0 and the 64-bit files otherwise.
            switch (sysInfo.dwOemId)
            {
                case 0:
                    {
                        this.textBox1.Text += "  Processor: 32bit ...OK!" + "\r\n";
                    }
                    break;

                case 9:
                    {
                        this.textBox1.Text += "  Processor: 64bit ...OK!" + "\r\n";
                    }
                    break;

                default:
                    {
                        if (!silentFlag)
                        {
                            this.textBox1.Text += "  Processor: Unknown ...Fail" + "\r\n";
                            MessageBox.Show(Resources.String_MB_ErrorArchitecture, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            Environment.ExitCode = 1;
                            this.Close();
                        }
                        LogOutput("Architecture Check Error : Invalid processor architecture!!");
                        return;
                    }
            }

            this.textBox1.Text += "\r\n" + Resources.String_InstallationStart + "\r\n" + Resources.String_PleaseWait + "\r\n\r\n";

            // Clears any driver .sys left in the system drivers folder before DPInst copies a new
            // one; the result only decides whether the line is logged.
            if (DeleteSysFile())
            {
                LogOutput("Delete Sys File OK!!");
            }

            result = DoInstall(sysInfo.dwOemId, true);

            // int & 0x80000000 is evaluated as long, so a negative result such as DoInstall's own
            // -1 also counts as failure and prints as FFFFFFFF. Any code without the top bit,
            // non-zero ones included, is treated as success.
            if ((result & 0x80000000) != 0)
            {
                if (!silentFlag)
                {
                    this.textBox1.Text += Resources.String_InstallationFail + "\r\n";
                    this.textBox1.Text += "Error code: 0x" + result.ToString("X") + "\r\n";

                    MessageBox.Show(Resources.String_MB_ErrorInstallation, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    Environment.ExitCode = -1;
                    this.Close();
                }
                LogOutput("Installation Error!! Error code: 0x" + result.ToString("X"));
                return;
            }

            LogOutput("Install OK!! Error code: 0x" + result.ToString("X"));

            // Removes files, inf entries and service keys of earlier driver generations, only
            // after a successful install. A failing step just skips its log line and never stops
            // the install.
            if (DeleteOldSysFile())
            {
                LogOutput("Delete OldSys File OK!!");
            }
            if (DeleteInfFile())
            {
                LogOutput("Delete Old USBDriver InfFile OK!!");
            }
            if (DeleteOldRegistry())
            {
                LogOutput("Delete Old USBDriver Registry OK!!");
            }

            this.textBox1.Text += Resources.String_InstallationFinish + "\r\n";

            // The finish dialog is modal, so the form closes only after the user dismisses it.
            if (!silentFlag)
            {
                Cursor.Current = wCursor;
                Form_FinishInst finishForm = new Form_FinishInst();
                finishForm.ShowDialog();
                finishForm.Dispose();
            }

            // Success sets exit code 0 in both modes.
            Environment.ExitCode = 0;
            this.Close();
            LogOutput("Installation Finished!!");
        }

        // Uninstall button
        [STAThread]
        private void button2_Click(object sender, EventArgs e)
        {

            // Uninstall follows the install handler's pattern, with crimson progress text, but it
            // checks for the installed package before the architecture and runs no OS version
            // check.
            textBox1.ForeColor = System.Drawing.Color.Crimson;
            textBox1.Text = "";
            int result;
            Cursor wCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            LogOutput("Uninstallation started!!");

            if (!IsAdministrator())
            {
                if (!silentFlag)
                {
                    MessageBox.Show(Resources.String_InstallationAsAdministrator, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    Environment.ExitCode = 1;
                    this.Close();
                }
                LogOutput("Administrator Check NG!!");
                return;
            }
            LogOutput("Administrator Check OK!!");

            // To deal with no connection of the device
            if (!IsConnectDevice())
            {
                if (!silentFlag)
                {
                    MessageBox.Show(Resources.String_DisconnectCommunication, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    Environment.ExitCode = 1;
                    this.Close();
                }
                LogOutput("IsConnectDevice Check NG!!");
                return;
            }
            LogOutput("IsConnectDevice Check OK!!");

            textBox1.Text += Resources.String_InstalledCheck + "\r\n ";

            // With false nothing is uninstalled; the call only reports whether an entry at
            // INSTALL_VERSION exists. Uninstall therefore goes ahead only for that exact version,
            // and any other version or an unreadable Uninstall key counts as not installed.
            string chkFormerVersion = CheckAndUnInstallFormerVersion(false);

            if (chkFormerVersion == "s")
            {
                textBox1.Text += Resources.String_InstalledFound + "\r\n";
            }
            else
            {
                if (!silentFlag)
                {
                    this.textBox1.Text += Resources.String_InstalledNot + "\r\n";
                    MessageBox.Show(Resources.String_InstalledNot, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    Environment.ExitCode = 1;
                    this.Close();
                }
                LogOutput("Installed Check Error : Not installed!!");
                return;
            }

            textBox1.Text += "\r\n";
            // Only the heading is printed here; the architecture switch below is the only system
            // check on this path.
            this.textBox1.Text += Resources.String_OSVersionCheck + "\r\n";

            SYSTEM_INFO sysInfo = new SYSTEM_INFO();
            GetSystemInfo(ref sysInfo);

            // Extracts devcon and removes recorded device instances before DPInst runs, as on
            // install; the outcome only affects logging.
            if (DeleteConnectDeviceHistory(sysInfo.dwOemId))
            {
                LogOutput("Delete Connect Device History OK!!");
            }

            switch (sysInfo.dwOemId)
            {
                case 0:
                    {
                        this.textBox1.Text += "  Processor: 32bit ...OK!" + "\r\n";
                    }
                    break;

                case 9:
                    {
                        this.textBox1.Text += "  Processor: 64bit ...OK!" + "\r\n";
                    }
                    break;

                default:
                    {
                        if (!silentFlag)
                        {
                            this.textBox1.Text += "  Processor: Unknown ...Fail" + "\r\n";
                            MessageBox.Show(Resources.String_MB_ErrorArchitecture, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            Environment.ExitCode = 1;
                            this.Close();
                        }
                        LogOutput("Architecture Check Error : Invalid processor architecture!!");
                        return;
                    }
            }

            this.textBox1.Text += "\r\n" + Resources.String_UninstallationStart + "\r\n" + Resources.String_PleaseWait + "\r\n\r\n";

            // DoInstall extracts the driver files again so that DPInst can be handed the extracted
            // inf path with /u.
            result = DoInstall(sysInfo.dwOemId, false);
            if ((result & 0x80000000) != 0)
            {
                if (!silentFlag)
                {
                    this.textBox1.Text += Resources.String_UninstallationFail + "\r\n";
                    this.textBox1.Text += "Error code: 0x" + result.ToString("X") + "\r\n";

                    MessageBox.Show(Resources.String_MB_ErrorInstallation, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    Environment.ExitCode = -1;
                    this.Close();
                }
                LogOutput("Uninstallation Error!! Error code: 0x" + result.ToString("X"));
                return;
            }

            LogOutput("Uninstall OK!! Error code: 0x" + result.ToString("X"));

            // After DPInst has removed the package, the .sys file and the service key are also
            // deleted directly; if either is already gone, only the log line is skipped.
            if (DeleteSysFile())
            {
                LogOutput("Delete Sys File OK!!");
            }
            if (DeleteRegistry())
            {
                LogOutput("Delete USBDriver Registry OK!!");
            }

            if (!silentFlag)
            {
                this.textBox1.Text += Resources.String_UninstallationFinish + "\r\n";
                MessageBox.Show(Resources.String_RebootInformation, "For reinstallation", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // Exit code 0 is set below even when the success text and dialogs are skipped in
            // silent mode.
            if (!silentFlag)
            {
                Cursor.Current = wCursor;
                Form_FinishUninst finishForm = new Form_FinishUninst();
                finishForm.ShowDialog();
                finishForm.Dispose();
            }

            Environment.ExitCode = 0;
            this.Close();
            LogOutput("Uninstallation Finished!!");
        }

        // Move the focus to label in order to not SELECT function of textBox
        private void button1_Enter(object sender, EventArgs e)
        {
            this.label1.Focus();
            return;
        }

        // SELECT is invalidated in textBox when it receives focus
        private void textBox1_Enter(object sender, EventArgs e)
        {
            this.label1.Focus();
            return;
        }

        // Move the focus to label in order to not SELECT function of textBox
        private void button2_Enter(object sender, EventArgs e)
        {
            this.label1.Focus();
            return;
        }

        // Redraw the form when the progress text changes
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            // The click handlers run long work on the UI thread without yielding, so each text
            // change forces an immediate repaint of the form and the text box to show progress.
            this.Update();
            textBox1.Update();
        }
        #endregion

        #region -- Methods --
        /// <summary>
        /// Recreates root from scratch, then writes the five embedded driver files; arc 0 selects
        /// the 32-bit resources and any other value the 64-bit ones. The first failed write returns
        /// false and leaves the files written so far in place.
        /// </summary>
        private bool MakeFiles(uint arc)
        {
            // Wiping first matters because MakeFile refuses to overwrite, so a leftover file would
            // make the whole extraction fail.
            if (!DeleteDirectryFiles())
            {
                return false;
            }
            LogOutput("DeleteDirectryFiles OK befor MakeFiles!!");

            if (!this.InitializeDirectory())
            {
                return false;
            }
            LogOutput("InitializeDirectory OK!!");

            if (arc == 0)
            {
                if (!MakeFile(Resources.OptoPortinf32, Resources.OptoPortinf32.Length, OptoPortInf))
                {
                    return false;
                }
                if (!MakeFile(Resources.DPInst32, Resources.DPInst32.Length, DPInstExe))
                {
                    return false;
                }
                if (!MakeFile(Resources.optoportcat32, Resources.optoportcat32.Length, OptoPortCat))
                {
                    return false;
                }
                if (!MakeFile(Resources.WdfCoinstaller01011dll32, Resources.WdfCoinstaller01011dll32.Length, WdfCoInstDll))
                {
                    return false;
                }
                if (!MakeFile(Resources.OptoPortsys32, Resources.OptoPortsys32.Length, OptoPortSys))
                {
                    return false;
                }
            }
            else
            {
                if (!MakeFile(Resources.OptoPortinf64, Resources.OptoPortinf64.Length, OptoPortInf))
                {
                    return false;
                }
                if (!MakeFile(Resources.DPInst64, Resources.DPInst64.Length, DPInstExe))
                {
                    return false;
                }
                if (!MakeFile(Resources.optoportcat64, Resources.optoportcat64.Length, OptoPortCat))
                {
                    return false;
                }
                if (!MakeFile(Resources.WdfCoinstaller01011dll64, Resources.WdfCoinstaller01011dll64.Length, WdfCoInstDll))
                {
                    return false;
                }
                if (!MakeFile(Resources.OptoPortsys64, Resources.OptoPortsys64.Length, OptoPortSys))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the same scratch-folder cycle as MakeFiles but extracts only devcon, so the two
        /// cannot be used together: each wipes the other's files. DeleteConnectDeviceHistory is
        /// therefore finished with devcon before DoInstall runs.
        /// </summary>
        private bool MakeDevcon(uint arc)
        {
            if (!DeleteDirectryFiles())
            {
                return false;
            }
            LogOutput("DeleteDirectryFiles OK befor MakeDevcon!!");

            if (!this.InitializeDirectory())
            {
                return false;
            }
            LogOutput("InitializeDevconDirectory OK!!");

            if (arc == 0)
            {
                if (!MakeFile(Resources.devcon32, Resources.devcon32.Length, DevconExe))
                {
                    return false;
                }
            }
            else
            {
                if (!MakeFile(Resources.devcon64, Resources.devcon64.Length, DevconExe))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the first length bytes of resource to root plus path and returns true. An
        /// existing file returns false untouched; any exception is shown (unless silent), logged,
        /// and returned as false.
        /// </summary>
        private bool MakeFile(byte[] resource, int length, string path)
        {
            string fullPath = root + path;

            if (File.Exists(fullPath))
            {
                return false;
            }

            FileStream wFileStream = null;
            try
            {
                // The file is created empty and closed, then reopened with FileMode.Open for
                // writing; the sharing flags let other handles read, write or delete it in the
                // meantime.
                File.Create(fullPath).Close();
                wFileStream = new FileStream(fullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete | FileShare.Inheritable);
                BinaryWriter wBinaryWriter = new BinaryWriter(wFileStream);
                wBinaryWriter.Write(resource, 0, length);
                // Closing the BinaryWriter also closes wFileStream, so the following Close has
                // nothing left to do.
                wBinaryWriter.Close();
                wFileStream.Close();
                return true;
            }
            catch (Exception e)
            {
                if (wFileStream != null)
                {
                    wFileStream.Close();
                }
                if (!silentFlag)
                {
                    MessageBox.Show(e.ToString(), "Exception MakeFile", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                LogOutput("MakeFile Error =" + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Wipes root if present, then creates root with its i386 and amd64 subfolders;
        /// CreateDirectory also creates any missing parent folders. A failed wipe is not treated as
        /// an error here, while a failed create returns false.
        /// </summary>
        private bool InitializeDirectory()
        {
            if (Directory.Exists(root))
            {
                if (DeleteDirectryFiles())
                {
                    LogOutput("DeleteDirectryFiles OK befor InitializeDirectory!!");
                }
            }
            try
            {
                Directory.CreateDirectory(root);
                Directory.CreateDirectory(root + Folder32);
                Directory.CreateDirectory(root + Folder64);

                return true;
            }
            catch (Exception e)
            {
                if (!silentFlag && debugFlag)
                {
                    MessageBox.Show(e.ToString(), "Exception InitializeDirectory", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                LogOutput("InitializeDirectory Error =" + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Recursively deletes root, and a missing folder counts as success. It returns false when
        /// the delete throws, for example while a file inside is still open, which is why callers
        /// wait and retry after running a child process.
        /// </summary>
        private bool DeleteDirectryFiles()
        {
            try
            {
                if (Directory.Exists(root))
                {
                    Directory.Delete(root, true);
                }

                return true;
            }
            catch (Exception e)
            {
                if (!silentFlag && debugFlag)
                {
                    MessageBox.Show(e.ToString(), "Exception DeleteDirectryFiles", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                LogOutput("DeleteDirectryFiles Error = " + root + ":" + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Extracts the driver set for arc into root, runs DPInst from there and waits for it, then
        /// deletes root. Returns DPInst's exit code, or -1 when extraction or the process start
        /// fails.
        /// </summary>
        private int DoInstall(UInt32 arc, bool install)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = root + DPInstExe;
            // Install passes only switches; uninstall also passes /u with the quoted path of the
            // extracted inf.
            if (install)
            {
                startInfo.Arguments = " /lm /sw";
            }
            else
            {
                startInfo.Arguments = " /lm /sw /u \"" + root + OptoPortInf + "\"";
            }

            try
            {
                // The start info is built before the files exist, because only the path string is
                // needed until Process.Start.
                if (!MakeFiles(arc))
                {
                    return -1;
                }
                LogOutput("Make File OK!!");
            }
            catch (Exception e)
            {
                LogOutput(e.ToString());
                return -1;
            }

            Process process;
            int result;
            try
            {
                // WaitForExit blocks the UI thread until DPInst ends, which is why the progress
                // text is forced to repaint on each change.
                process = Process.Start(startInfo);
                process.WaitForExit();
                result = process.ExitCode;
                process.Dispose();
            }
            catch (Exception e)
            {
                if (!silentFlag)
                {
                    MessageBox.Show(e.ToString(), "Exception Install", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                if (DeleteDirectryFiles())
                {
                    LogOutput("DeleteDirectryFiles OK after DoInstall error!!");
                }
                LogOutput("DoInstall Error =" + e.ToString());
                return -1;
            }

            // Waits before removing the extracted files. If the first delete fails, it waits
            // another 500 ms and tries once more, and the exit code is returned whether or not the
            // folder was removed.
            System.Threading.Thread.Sleep(500);

            if (DeleteDirectryFiles())
            {
                LogOutput("DeleteDirectryFiles OK after DoInstall!!");
                return result;
            }
            else
            {
                System.Threading.Thread.Sleep(500);
                if (DeleteDirectryFiles())
                {
                    LogOutput("Re-DeleteDirectryFiles OK after DoInstall!!");
                }
            }
            return result;
        }

        /// <summary>
        /// Only a user-initiated close ends the whole application; other close reasons leave
        /// Application.Exit uncalled.
        /// </summary>
        private void Form_Branch_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Removes two older driver files from the system drivers folder when present. Missing
        /// files are not errors, and only an exception returns false.
        /// </summary>
        bool DeleteOldSysFile()
        {
            string sysDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\drivers";
            if (sysDirectory == null)
            {
                LogOutput("DeleteOldSysFile Error = No exist");
                return false;
            }
            try
            {
                if (File.Exists(sysDirectory + @"\optousb.sys"))
                {
                    File.Delete(sysDirectory + @"\optousb.sys");
                }
                if (File.Exists(sysDirectory + @"\optovcm.sys"))
                {
                    File.Delete(sysDirectory + @"\optovcm.sys");
                }
            }
            catch (Exception e)
            {
                LogOutput("DeleteOldSysFile Error =" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the current driver's .sys file from the system drivers folder if it exists, so
        /// callers can run it before install and after uninstall.
        /// </summary>
        bool DeleteSysFile()
        {
            string sysDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\drivers";

            if (sysDirectory == null)
            {
                LogOutput("DeleteSysFile Error = No exist");
                return false;
            }
            try
            {
                if (File.Exists(sysDirectory + OptoPortSys))
                {
                    File.Delete(sysDirectory + OptoPortSys);
                }
            }
            catch (Exception e)
            {
                LogOutput("DeleteSysFile Error =" + e.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Searches every .inf and .PNF file under the Windows inf folder and its subfolders for
        /// each of two hardware ID strings and deletes each hit. Matching is case-sensitive because
        /// ignoreCase is false.
        /// </summary>
        bool DeleteInfFile()
        {
            string targetDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "inf");

            try
            {
                // The .inf and .PNF files will be deleted.
                System.Collections.ObjectModel.ReadOnlyCollection<string> fileListFor1D = Microsoft.VisualBasic.FileIO.FileSystem.FindInFiles(
                    targetDirectory, @"usb\vid_065a&pid_0009", false, Microsoft.VisualBasic.FileIO.SearchOption.SearchAllSubDirectories, "*.inf", "*.PNF");

                // An exception on any file stops this loop and returns false, so later matches,
                // including the whole second search, are left in place.
                for (int i = 0; i < fileListFor1D.Count; i++)
                {
                    File.Delete(fileListFor1D[i]);
                }

                System.Collections.ObjectModel.ReadOnlyCollection<string> fileListFor2D = Microsoft.VisualBasic.FileIO.FileSystem.FindInFiles(
                    targetDirectory, @"usb\vid_065a&pid_a002", false, Microsoft.VisualBasic.FileIO.SearchOption.SearchAllSubDirectories, "*.inf", "*.PNF");

                for (int i = 0; i < fileListFor2D.Count; i++)
                {
                    File.Delete(fileListFor2D[i]);
                }
            }
            catch (Exception e)
            {
                LogOutput("DeleteInfFile Error =" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens ControlSet001\services rather than CurrentControlSet for writing, which needs the
        /// administrator rights checked earlier.
        /// </summary>
        bool DeleteOldRegistry()
        {
            RegistryKey localKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\ControlSet001\services", true);

            if (localKey == null)
            {
                LogOutput("Error er = No exist");
                return false;
            }
            try
            {
                // A missing optousb is skipped, so optovcm is still tried. DeleteSubKeyTree throws
                // when optovcm is missing, and the method returns false.
                localKey.DeleteSubKeyTree("optousb", false);
                localKey.DeleteSubKeyTree("optovcm");
            }
            catch (Exception e)
            {
                LogOutput("DeleteOldRegistry Error =" + e.Message);
                return false;
            }
            finally
            {
                localKey.Close();
            }
            return true;
        }

        /// <summary>
        /// Deletes the OptoPortService key with all its subkeys; a missing key throws, and the
        /// resulting false is only logged by the caller.
        /// </summary>
        bool DeleteRegistry()
        {
            RegistryKey localKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\ControlSet001\services", true);

            if (localKey == null)
            {
                LogOutput("Error er = No exist");
                return false;
            }
            try
            {
                localKey.DeleteSubKeyTree("OptoPortService");
            }
            catch (Exception e)
            {
                LogOutput("DeleteRegistry Error =" + e.Message);
                return false;
            }
            finally
            {
                localKey.Close();
            }

            return true;
        }

        /// <summary>
        /// Removes the named entry and its subkeys from the machine-wide Uninstall list. This only
        /// removes the listing and runs no uninstaller.
        /// </summary>
        bool DeleteUninstallRegistry(string subkeyName)
        {
            RegistryKey localKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", true);

            if (localKey == null)
            {
                LogOutput("Error er = No exist");
                return false;
            }
            try
            {
                localKey.DeleteSubKeyTree(subkeyName);
                LogOutput("DeleteUninstallRegistry OK!!");
            }
            catch (Exception e)
            {
                LogOutput("DeleteUninstallRegistry Error =" + e.Message);
                return false;
            }
            finally
            {
                localKey.Close();
            }

            return true;
        }

        /// <summary>
        /// Checks the token of the current process, so with UAC an unelevated run reports false
        /// even for an administrator account.
        /// </summary>
        static public bool IsAdministrator()
        {
            WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
            WindowsPrincipal currentPrincipal = new WindowsPrincipal(currentIdentity);
            return currentPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Appends one entry to USBDriverInstallLog.txt in an OptoInstaller folder under the
        /// roaming application-data folder, apart from root, so the log survives the scratch-folder
        /// wipes. Failures are swallowed, with dialogs only when debug is on and silent is off.
        /// </summary>
        public void LogOutput(string log)
        {
            string logDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\OptoInstaller";
            if (!Directory.Exists(logDirectory))
            {
                try
                {
                    Directory.CreateDirectory(logDirectory);
                }
                catch (Exception e)
                {
                    if (!silentFlag && debugFlag)
                    {
                        MessageBox.Show(e.ToString(), "Exception InitializeLogDirectory", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }

            try
            {
                // Opened in append mode with Shift_JIS encoding. The format string already ends in
                // a line break and WriteLine adds another, so entries are separated by a blank
                // line.
                StreamWriter sw = new StreamWriter(logDirectory + "\\USBDriverInstallLog.txt", true, System.Text.Encoding.GetEncoding("Shift_JIS"));
                DateTime dt = DateTime.Now;
                string str = String.Format("time = {0}, result = {1}\r\n", dt, log);
                //Writes the specified string value to the file.
                sw.WriteLine(str);

                //Close the current StreamWriter object and the underlying file.
                sw.Close();
            }
            catch (Exception e)
            {
                if (!silentFlag && debugFlag)
                {
                    MessageBox.Show(e.ToString(), "Please create as administrator.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        // Check the connecting status with a device
        public bool IsConnectDevice()
        {
            // Passes when no listed port name contains the fixed device-name text. For each match
            // the port is opened, held for 30 ms and closed, and the first port that fails to open
            // makes the check fail.
            string[] deviceNames = GetDeviceNames();
            if (deviceNames != null)
            {
                foreach (string deviceName in deviceNames)
                {
                    if (deviceName.IndexOf("Mivanix USB Code Reader") != -1)
                    {
                        // serialPort1 is reused for each match, so only its PortName changes. An
                        // exception thrown by GetComNumber happens outside the try and reaches the
                        // click handler.
                        serialPort1.PortName = GetComNumber(deviceName);
                        try
                        {
                            serialPort1.Open();
                            System.Threading.Thread.Sleep(30);
                            serialPort1.Close();
                        }
                        catch (Exception e)
                        {
                            LogOutput("IsConnectDevice Error =" + e.Message);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        // Get the com port name list
        public static string[] GetDeviceNames()
        {
            // Collects the names of all Plug and Play devices, found through WMI's Win32_PnPEntity
            // class, whose name mentions a COM port.
            ArrayList result = new ArrayList();
            // Matches COM followed by one to three digits with a non-zero first digit, anywhere in
            // the name: 'Device (COM12)' matches, while a name containing only COM0 does not.
            const string pattern = @"(COM[1-9][0-9]?[0-9]?)";
            Regex reg = new Regex(pattern);

            //Setting search condition class Win32_PnPEntity.
            ManagementClass mcPnPEntity = new ManagementClass("Win32_PnPEntity");

            ManagementObjectCollection manageObjCol = mcPnPEntity.GetInstances();


            //Acquisition of object from ManagementClass of Win32_PnPEntity
            foreach (ManagementObject manageObj in manageObjCol)
            {
                object nameValue = manageObj.GetPropertyValue("name");
                if (nameValue != null)
                {
                    String value = nameValue.ToString();
                    if (reg.IsMatch(value))
                    {
                        result.Add(value);
                    }
                }
            }

            // Returns null rather than an empty array when nothing matches, and IsConnectDevice
            // checks for that.
            if (result.Count > 0)
            {
                string[] names = new string[result.Count];
                int index = 0;
                foreach (object name in result)
                {
                    names[index++] = name.ToString();
                }
                return names;
            }
            return null;
        }

        // Get the com port number
        public string GetComNumber(string deviceName)
        {
            // Drops the first 28 characters and then every parenthesis, so a name whose text from
            // index 28 reads '(COM7)' gives 'COM7'. Any other text after index 28 is kept, and a
            // name shorter than 28 characters makes Substring throw.
            string portName = deviceName.Substring(28);
            char[] parentheses = { '(', ')' };
            foreach (char parenthesis in parentheses)
            {
                portName = portName.Replace(parenthesis.ToString(), "");
            }
            return portName;
        }

        private void Form_Branch_Load(object sender, EventArgs e)
        {
            // Scans every argument, including the program path at index 0, for /s, /d and /u in
            // either case and ignores the rest. Load runs before Shown, so the flags are in place
            // when Shown acts on them.
            String[] args = System.Environment.GetCommandLineArgs();
            foreach (string arg in args)
            {
                switch (arg)
                {
                    case "/s":
                    case "/S":
                        silentFlag = true;
                        LogOutput("Silent mode commmand input!!");
                        break;
                    case "/d":
                    case "/D":
                        debugFlag = true;
                        LogOutput("Debug mode commmand input!!");
                        break;
                    case "/u":
                    case "/U":
                        uninstallFlag = true;
                        LogOutput("Uninstall mode commmand input!!");
                        break;
                    default:
                        break;

                }
            }

        }

        /// <summary>
        /// In silent mode the chosen handler runs straight away and closes the form itself;
        /// otherwise the window is made visible and waits for a click.
        /// </summary>
        private void Form_Branch_Shown(object sender, EventArgs e)
        {
            if (silentFlag)
            {
                this.ShowInTaskbar = false;
                if (uninstallFlag)
                {
                    button2.PerformClick();
                }
                else
                {
                    button1.PerformClick();
                }
            }
            else
            {
                // Opacity is a fraction from 0 to 1 and larger values are treated as fully opaque,
                // so 100 shows the form normally. In silent mode it stays at the 0 set in
                // InitializeComponent and the window is never seen.
                this.Opacity = 100;
            }
        }

        /// <summary>
        /// Scans the machine-wide Uninstall list for entries with a matching publisher and returns
        /// s, e or n as described at the install caller. In install mode it also removes entries
        /// for other versions of the driver, by running their uninstaller or by deleting their
        /// listing.
        /// </summary>
        public string CheckAndUnInstallFormerVersion(bool installFlag)
        {
            string uninstallKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            string name, publisher, ver, uninst;

            RegistryKey localKey = Registry.LocalMachine.OpenSubKey(uninstallKeyName, false);
            if (localKey == null)
            {
                // No regedit
                return "e";
            }

            try
            {
                // Each entry is opened again by its full path and its values are cast to string,
                // so a value of another type throws; the catch below turns that into n for the
                // whole scan.
                foreach (string subkey in localKey.GetSubKeyNames())
                {
                    string regKey = uninstallKeyName + "\\" + subkey;
                    RegistryKey subkeyReg = Registry.LocalMachine.OpenSubKey(regKey, false);
                    if (subkeyReg != null)
                    {
                        publisher = (string)subkeyReg.GetValue("Publisher");
                        name = (string)subkeyReg.GetValue("DisplayName");
                        ver = (string)subkeyReg.GetValue("DisplayVersion");
                        uninst = (string)subkeyReg.GetValue("UninstallString");
                        subkeyReg.Close();

                        // Only entries whose Publisher equals one of three fixed spellings are
                        // considered; all others are skipped.
                        if (publisher == "DORVAVIK" || publisher == "DORVAVIK CO.,LTD" || publisher == "DORVAVIK CO.,LTD.")
                        {
                            Console.WriteLine(string.Format("{0}\r\n - {1}\r\n - {2}\r\n - {3}", subkey, publisher, name, ver));
                            // The first driver entry at INSTALL_VERSION ends the scan with s, even
                            // in install mode after earlier entries have already been uninstalled.
                            if (!CheckDriverVersion(publisher, name, ver))
                            {
                                // Same version
                                return "s";
                            }

                            // Without a usable uninstall command inside the driver store, only the
                            // entry's registry key is removed. The publisher's other products stay.
                            if (installFlag && name != null && (name.IndexOf("OptoPort") >= 0 || name.IndexOf("optousb") >= 0))
                            {
                                // To delete the different version driver
                                if (CheckUninstallCondition(publisher, name, ver, uninst))
                                {
                                    // The return value is not checked; the outcome is only logged.
                                    ExecuteDpinstUninstall(publisher, name, ver, uninst);
                                }
                                else
                                {
                                    // Not success uninstall and delete an uninstall registory.
                                    DeleteUninstallRegistry(subkey);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                // Do nothing
            }
            finally
            {
                localKey.Close();
            }
            return "n";
        }

        public bool CheckDriverVersion(string pub, string name, string ver)
        {
            if (pub != null && name != null && ver != null)
            {
                if (name.IndexOf("OptoPort") >= 0 || name.IndexOf("optousb") >= 0)
                {
                    string splitVer = ver.Substring(ver.IndexOf(" ") + 1);
                    if (splitVer != null)
                    {
                        if (splitVer == INSTALL_VERSION)
                        {
                            // Same version
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts an UninstallString only if it points into the system DriverStore FileRepository,
        /// contains .exe, and both the executable and the file named after it exist.
        /// </summary>
        public bool CheckUninstallCondition(string pub, string name, string ver, string uninst)
        {
            if (uninst == null)
            {
                return false;
            }
            int index = uninst.IndexOf(@"\System32\DriverStore\FileRepository");
            if (index < 0)
            {
                return false;
            }

            int index2 = uninst.IndexOf(@".exe");
            if (index2 < 0)
            {
                return false;
            }

            // Example: for '...\FileRepository\x\dpinst.exe /u C:\a\b.inf', path1 ends at '.exe'
            // and path2 skips the four characters ' /u ' to give 'C:\a\b.inf'. The '.exe' search
            // is case-sensitive, so '.EXE' is rejected.
            string path1 = uninst.Substring(0, index2 + 4);
            // When uninst ends within 4 characters after ".exe", there is no argument file.
            if (uninst.Length < index2 + 8)
            {
                return false;
            }
            string path2 = uninst.Substring(index2 + 8);

            if (path1 != null && path2 != null && File.Exists(path1) && File.Exists(path2))
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Splits UninstallString at the first '.exe', runs the left part with the remainder plus '
        /// /S' as arguments and waits for it. Example: '...\dpinst.exe /u C:\a\b.inf' runs
        /// dpinst.exe with ' /u C:\a\b.inf /S'. It returns false when no .exe is found or the start
        /// fails.
        /// </summary>
        public bool ExecuteDpinstUninstall(string pub, string name, string ver, string uninst)
        {
            int index = uninst.IndexOf(@".exe");
            if (index < 0)
            {
                return false;
            }

            ProcessStartInfo startInfo = new ProcessStartInfo();
            try
            {
                startInfo.FileName = uninst.Substring(0, index + 4);
                startInfo.Arguments = uninst.Substring(index + 4) + " /S";
                Process process = Process.Start(startInfo);
                process.WaitForExit();
                LogOutput("UninstallDifferentVersion OK!! ExitCode = " + process.ExitCode);
                process.Dispose();
            }
            catch (Exception e)
            {
                LogOutput("UninstallDifferentVersion Error =" + e.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Extracts devcon for arc, asks it to remove each recorded instance under two USB
        /// enumeration keys, then deletes root with one retry. It returns false only when devcon
        /// cannot be extracted; failed removals and a failed cleanup are just logged.
        /// </summary>
        public bool DeleteConnectDeviceHistory(UInt32 arc)
        {
            try
            {
                if (!MakeDevcon(arc))
                {
                    return false;
                }
                LogOutput("Make Devcon OK!!");
            }
            catch (Exception e)
            {
                LogOutput("DeleteConnectDeviceHistory =" + e.Message);
                return false;
            }

            // Each key is handled on its own, so a device that was never connected, and therefore
            // has no key, does not stop the other.
            string regKey = @"SYSTEM\CurrentControlSet\Enum\USB\VID_065A&PID_0009";
            if (DeleteUsbRegistry(regKey))
            {
                LogOutput("Delete 1D Device OK!!");
            }
            regKey = @"SYSTEM\CurrentControlSet\Enum\USB\VID_065A&PID_A002";
            if (DeleteUsbRegistry(regKey))
            {
                LogOutput("Delete 2D Device OK!!");
            }

            // Gives the devcon processes time to release their files before the folder is deleted,
            // with one further wait and retry.
            System.Threading.Thread.Sleep(500);

            if (DeleteDirectryFiles())
            {
                LogOutput("DeleteDirectryFiles OK after DeleteConnectDeviceHistory!!");
            }
            else
            {
                System.Threading.Thread.Sleep(500);
                if (DeleteDirectryFiles())
                {
                    LogOutput("Re-DeleteDirectryFiles OK after DeleteConnectDeviceHistory!!");
                }
            }

            return true;
        }

        /// <summary>
        /// Runs devcon remove once for each subkey of regKey, passing '@' plus the device ID plus
        /// the subkey name: for example, subkey ABC gives remove @"USB\VID_065A&amp;PID_0009\ABC".
        /// </summary>
        public bool DeleteUsbRegistry(string regKey)
        {
            var psStartInfo = new ProcessStartInfo();
            psStartInfo.FileName = root + DevconExe;
            psStartInfo.CreateNoWindow = true;
            psStartInfo.UseShellExecute = false;

            RegistryKey localKey = Registry.LocalMachine.OpenSubKey(regKey, false);
            // regKey must contain this text, or IndexOf's -1 makes Substring throw before the null
            // check; both callers pass keys that contain it.
            int ind = regKey.IndexOf("USB\\VID_065A");
            string deviceId = regKey.Substring(ind);

            // A missing key returns false, and the caller only skips its log line.
            if (localKey == null)
            {
                LogOutput("Error er = DeleteUsbRegistry No exist");
                return false;
            }

            try
            {
                // Each subkey is one recorded instance of the device. devcon is waited on for each
                // instance, and its exit code is not checked.
                string[] subKeys = localKey.GetSubKeyNames();
                if (subKeys != null)
                {

                    foreach (var subkey in subKeys)
                    {
                        psStartInfo.Arguments = "remove @\"" + deviceId + @"\" + subkey + "\"";
                        var process = System.Diagnostics.Process.Start(psStartInfo);
                        process.WaitForExit();
                        process.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                if (!silentFlag && debugFlag)
                {
                    MessageBox.Show(ex.ToString(), "Exception DeleteUsbRegistry", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                LogOutput("DeleteUsbRegistry Error =" + ex.Message);
                return false;
            }
            finally
            {
                localKey.Close();
            }

            return true;
        }

        #endregion
    }
}
