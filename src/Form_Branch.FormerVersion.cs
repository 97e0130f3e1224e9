/*
 * Provides a window that installs or removes a USB driver package by writing driver files embedded
 * in the program's resources to a folder under the user's application data, then running
 * DPInst.exe from there without its interface. The install button looks in the registry's
 * uninstall entries for a driver from the same publisher. It can remove a different version first,
 * then checks the Windows version and processor architecture, stages the files, runs the installer
 * and deletes the staged folder. The uninstall button goes only as far as the architecture check
 * and runs the same tool with the uninstall switch. Both handlers append progress to textBox1,
 * which repaints at once on every change.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using Microsoft.Win32;


namespace SynoFen
{
    /// <summary>
    /// Both click handlers do all their work on the UI thread, so the form does not respond to the
    /// user until the child processes they start have exited.
    /// </summary>
    public class Form_Branch : Form
    {
        /// <summary>
        /// Filled in by GetVersionEx; the caller must set dwOSVersionInfoSize before the call, and
        /// only the version numbers and wProductType are read afterwards.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            /// <summary>
            /// Because DllImport defaults to ANSI marshaling, these 128 characters take 128 bytes
            /// in the native layout, which the size constants below depend on.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public Int16 wServicePackMajor;
            public Int16 wServicePackMinor;
            public Int16 wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }


        /// <summary>
        /// Filled in by the native call declared as GetSystemInfo; the handlers read only dwOemId,
        /// as the processor architecture code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEM_INFO
        {
            public uint dwOemId;
            public uint dwPageSize;
            public UIntPtr lpMinimumApplicationAddress;
            public UIntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public uint wProcessorLevel;
            public uint wProcessorRevision;
        }

        /// <summary>
        /// Five 4-byte ints (20) plus 128 one-byte characters give 148; the three 2-byte fields and
        /// two 1-byte fields add 8 more, giving 156.
        /// </summary>
        public const Int16 OSVERSIONINFOEX_SIZE = 156;
        /// <summary>
        /// The smaller size covers only the fields up to szCSDVersion and is the fallback when the
        /// extended size is rejected.
        /// </summary>
        public const Int16 OSVERSIONINFO_SIZE = 148;


        public const byte VER_PLATFORM_WIN32s = 0;
        public const byte VER_PLATFORM_WIN32_WINDOWS = 1;
        public const byte VER_PLATFORM_WIN32_NT = 2;

        public const Int16 VER_SUITE_PERSONAL = 0x0200;
        public const Int16 VER_SUITE_DATACENTER = 0x0080;
        public const Int16 VER_SUITE_ENTERPRISE = 0x0002;
        public const Int16 VER_SUITE_BLADE = 0x0400;

        /// <summary>
        /// Only VER_NT_WORKSTATION and VER_NT_SERVER are compared in this file, to decide whether
        /// the version switch in the install handler runs.
        /// </summary>
        public const byte VER_NT_WORKSTATION = 1;
        public const byte VER_NT_DOMAIN_CONTROLLER = 2;
        public const byte VER_NT_SERVER = 3;

        public const uint PRODUCT_BUSINESS = 0x00000006;
        public const uint PRODUCT_ENTERPRISE = 0x00000004;
        public const uint PRODUCT_HOME_BASIC = 0x00000002;
        public const uint PRODUCT_HOME_PREMIUM = 0x00000003;
        public const uint PRODUCT_ULTIMATE = 0x00000001;
        public const uint PRODUCT_UNDEFINED = 0x00000000;

        /// <summary>
        /// Staging folder for the extracted driver files; DeleteFiles removes it recursively, so
        /// nothing else should be kept under it.
        /// </summary>
        private string root           = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ) + "\\DorvaVik\\UsbDriverInstaller";
        /// <summary>
        /// Each path fragment begins with a backslash so it can be appended straight onto root, for
        /// example root + Folder64 + OptoUsbSys.
        /// </summary>
        private const string Folder32 = "\\i386";
        private const string Folder64 = "\\amd64";
        private const string OptoUsbInf = "\\optousb.inf";
        private const string DPInstExe = "\\DPInst.exe";
        private const string OptoUsbCat = "\\optousb.cat";
        private const string OptoUsbSys = "\\optousb.sys";
        private const string OptoVcmSys = "\\optovcm.sys";
        private const string JpnRes = "\\ja-JP\\Installer.resources.dll";

        private System.ComponentModel.IContainer components = null;
        private PictureBox pictureBox1;
        private Label label1;
        private Button button1;
        private TextBox textBox1;
        private Button button2;
        private Label label2;

        //インポート
        [DllImport("kernel32.dll")]
        public static extern int GetVersionEx(ref OSVERSIONINFOEX o);

        /// <summary>
        /// Declared with the same four version numbers GetVersionEx reports, returning the product
        /// type through the out parameter.
        /// </summary>
        [DllImport("Kernel32.dll")]
        public static extern bool GetProductInfo(
          int dwOSMajorVersion,
          int dwOSMinorVersion,
          int dwSpMajorVersion,
          int dwSpMinorVersion,
          out uint pdwReturnedProductType);

        /// <summary>
        /// Binds to GetNativeSystemInfo, so a 32-bit process on 64-bit Windows still sees the
        /// native 64-bit architecture rather than the emulated one.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetNativeSystemInfo")]
        public static extern bool GetSystemInfo(ref SYSTEM_INFO sysInfo);






        /// <summary>
        /// Set by the install handler's version check; true means the reported major/minor pair was
        /// accepted.
        /// </summary>
        public bool osVersion;


        public Form_Branch()
        {
            InitializeComponent();

            // フォームの位置をデスクトップの中央にする．
            StartPosition = FormStartPosition.CenterScreen;

            // フォームビルダで操作がしづらいのでコードで記述。
            pictureBox1.Controls.Add( label2 );
            // コントロールをpicture boxの子とすると透過してくれるので記述。

            label2.Text = Properties.Resources.String_DriverVersionFull;
            // The information text is shown until a button press clears the box and replaces it
            // with progress messages.
            textBox1.Text = Properties.Resources.String_Information;

        }


        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }


        /// <summary>
        /// ApplyResources loads each control's localized layout and text from the form's resources,
        /// and the event handlers are wired here; label2 is added to the form at this point and
        /// moved into pictureBox1 by the constructor afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( Form_Branch ) );
            this.label1 = new Label();
            this.textBox1 = new TextBox();
            this.button2 = new Button();
            this.button1 = new Button();
            this.pictureBox1 = new PictureBox();
            this.label2 = new Label();
            ( (System.ComponentModel.ISupportInitialize)( this.pictureBox1 ) ).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources( this.label1, "label1" );
            this.label1.ForeColor = Color.Teal;
            this.label1.Name = "label1";
            // 
            // textBox1
            // 
            this.textBox1.BorderStyle = BorderStyle.None;
            this.textBox1.CausesValidation = false;
            this.textBox1.Cursor = Cursors.Default;
            resources.ApplyResources( this.textBox1, "textBox1" );
            this.textBox1.ForeColor = Color.Teal;
            this.textBox1.Name = "textBox1";
            this.textBox1.ShortcutsEnabled = false;
            this.textBox1.TabStop = false;
            this.textBox1.TextChanged += new EventHandler( this.textBox1_TextChanged );
            this.textBox1.Enter += new EventHandler( this.textBox1_Enter );
            // 
            // button2
            // 
            this.button2.BackColor = Color.Transparent;
            resources.ApplyResources( this.button2, "button2" );
            this.button2.Cursor = Cursors.Hand;
            this.button2.FlatAppearance.BorderColor = Color.White;
            this.button2.FlatAppearance.BorderSize = 0;
            this.button2.FlatAppearance.MouseDownBackColor = Color.White;
            this.button2.FlatAppearance.MouseOverBackColor = Color.White;
            this.button2.ForeColor = Color.FromArgb( 0, 192, 192 );
            this.button2.Name = "button2";
            this.button2.TabStop = false;
            this.button2.UseVisualStyleBackColor = false;
            this.button2.Click += new EventHandler( this.button2_Click );
            this.button2.Enter += new EventHandler( this.button2_Enter );
            // 
            // button1
            // 
            this.button1.BackColor = Color.Transparent;
            resources.ApplyResources( this.button1, "button1" );
            this.button1.Cursor = Cursors.Hand;
            this.button1.FlatAppearance.BorderColor = Color.White;
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatAppearance.MouseDownBackColor = Color.White;
            this.button1.FlatAppearance.MouseOverBackColor = Color.White;
            this.button1.ForeColor = Color.FromArgb( 0, 192, 192 );
            this.button1.Name = "button1";
            this.button1.TabStop = false;
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new EventHandler( this.button1_Click );
            this.button1.Enter += new EventHandler( this.button1_Enter );
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = Properties.Resources.Watermark;
            resources.ApplyResources( this.pictureBox1, "pictureBox1" );
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // label2
            // 
            this.label2.BackColor = Color.Transparent;
            this.label2.ForeColor = Color.Teal;
            resources.ApplyResources( this.label2, "label2" );
            this.label2.Name = "label2";
            // 
            // Form_Branch
            // 
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.button2 );
            this.Controls.Add( this.textBox1 );
            this.Controls.Add( this.button1 );
            this.Controls.Add( this.label1 );
            this.Controls.Add( this.pictureBox1 );
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_Branch";
            this.FormClosed += new FormClosedEventHandler( this.Form_Branch_FormClosed );
            ( (System.ComponentModel.ISupportInitialize)( this.pictureBox1 ) ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();
        }



        //[インストール]ボタン
        [STAThread]
        private void button1_Click( object sender, EventArgs e )
        {
            // Teal marks an install log, while the uninstall handler uses crimson.
            textBox1.ForeColor = Color.Teal;
            textBox1.Text = "";
            int returnValue;
            Cursor tempCursor = Cursor.Current;
            // The wait cursor stays until the success path puts the saved cursor back, just before
            // the finish dialog opens.
            Cursor.Current = Cursors.WaitCursor;

            //すでにインストール済みかチェックする
            this.textBox1.Text += Properties.Resources.String_InstalledCheck + "\r\n ";
            // The result is "n" for no match, "s" for the same version, or otherwise the full
            // registry key path of the installed entry, which is passed on for uninstalling.
            string reg = CheckFormerVersion();
            if ( reg == "n" )
            {
                this.textBox1.Text += Properties.Resources.String_InstalledCheckFinish + "\r\n";
            }
            else if ( reg == "s" )
            {
                //IDが同じとき
                this.textBox1.Text += Properties.Resources.String_InstalledSame + "\r\n";
                MessageBox.Show( Properties.Resources.String_MB_ErrorInstalledSame, "Information"
                                    , MessageBoxButtons.OK, MessageBoxIcon.Information );
                // Installing the same version again is refused and nothing on disk is touched.
                return;
            }
            else
            {
                //IDが異なるとき
                this.textBox1.Text += Properties.Resources.String_InstalledDiff + "\r\n";
                // A result of 0 means the user declined, 1 means the old uninstaller ran to
                // completion, and 2 means starting it threw; only 1 continues to the version
                // check.
                int uninstallResult = UninstallDifferentVersion( reg );
                if ( uninstallResult == 0 )
                {
                    this.textBox1.Text += Properties.Resources.String_Cancel + "\r\n";
                    return;
                }
                else if ( uninstallResult == 1 )
                {
                    this.textBox1.Text += Properties.Resources.String_UninstallationFinish + "\r\n";
                }
                else
                {
                    this.textBox1.Text += Properties.Resources.String_UninstallationFail + "\r\n";
                    return;
                }
            }
            textBox1.Text += "\r\n";


            //システムバージョンを確認する
            osVersion = true;
            this.textBox1.Text += Properties.Resources.String_OSVersionCheck + "\r\n";
            OSVERSIONINFOEX osv = new OSVERSIONINFOEX();
            int value;
            osv.dwOSVersionInfoSize = OSVERSIONINFOEX_SIZE;
            // A zero return means the call failed, which is taken as the extended size being
            // rejected, so the call is repeated with the shorter structure size.
            value = GetVersionEx( ref osv );
            if ( value == 0 )
            {
                osv.dwOSVersionInfoSize = OSVERSIONINFO_SIZE;
                GetVersionEx( ref osv );
            }

            this.textBox1.Text += "  Version: " + osv.dwMajorVersion + "." + osv.dwMinorVersion;
            // The version switch runs only for workstation or server product types; any other
            // value, such as VER_NT_DOMAIN_CONTROLLER, leaves osVersion true without checking
            // numbers.
            if ( osv.wProductType == VER_NT_WORKSTATION ||
                    osv.wProductType == VER_NT_SERVER )
            {
                // Accepted pairs are 5.0 to 5.2 and 6.0 to 6.2; for example 6.1 passes, while 6.3
                // and 10.0 both set osVersion to false.
                switch ( osv.dwMajorVersion )
                {
                    case 5:
                        {
                            switch ( osv.dwMinorVersion )
                            {
                                case 0:
                                    {
                                        break;
                                    }
                                case 1:
                                    {
                                        break;
                                    }
                                case 2:
                                    {
                                        break;
                                    }
                                default:
                                    {
                                        osVersion = false;
                                        break;
                                    }

                            }
                            break;
                        }
                    case 6:
                        {
                            switch ( osv.dwMinorVersion )
                            {
                                case 0:
                                    {
                                        break;
                                    }
                                case 1:
                                    {
                                        break;
                                    }
                                case 2:
                                    {
                                        break;
                                    }
                                default:
                                    {
                                        osVersion = false;
                                        break;
                                    }

                            }
                            break;
                        }
                    default:
                        {
                            osVersion = false;
                            break;
                        }
                }
            }

            if ( osVersion )
            {
                textBox1.Text += " ...OK!\r\n";
            }
            else
            {
                textBox1.Text += " ...Fail.\r\n";
                MessageBox.Show( Properties.Resources.String_MB_ErrorOsVersion, "Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Error );
                return;
            }


            SYSTEM_INFO si = new SYSTEM_INFO();
            GetSystemInfo( ref si );
            // 0 is treated as 32-bit and 9 as 64-bit; any other code stops before any file is
            // written.
            switch ( si.dwOemId )
            {
                case 0:
                    {
                        textBox1.Text += "  Processor: 32bit ...OK!\r\n";
                        break;
                    }
                case 9:
                    {
                        textBox1.Text += "  Processor: 64bit ...OK!\r\n";
                        break;
                    }
                default:
                    {
                        textBox1.Text += "  Processor: Unknown ...Fail\r\n";
                        MessageBox.Show( Properties.Resources.String_MB_ErrorArchitecture, "Error",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error );
                        return;
                    }
            }


            this.textBox1.Text += "\r\n" + Properties.Resources.String_InstallationStart + "\r\n";
            this.textBox1.Text += Properties.Resources.String_PleaseWait + "\r\n\r\n";
            // dwOemId is passed on unchanged, and MakeFiles picks the 32-bit files only when it is
            // 0, so 9 selects the 64-bit set.
            returnValue = DoInstall( si.dwOemId, true );
            // A set top bit marks failure: DoInstall's own -1 is 0xFFFFFFFF and has it set, while
            // an exit code such as 0x100 does not and counts as success.
            if ( ( returnValue & 0x80000000 ) != 0 )
            {
                this.textBox1.Text += Properties.Resources.String_InstallationFail + "\r\n";
                this.textBox1.Text += "Error code: 0x" + returnValue.ToString( "X" ) + "\r\n";
                MessageBox.Show( Properties.Resources.String_MB_ErrorInstallation, "Error"
                                    , MessageBoxButtons.OK, MessageBoxIcon.Error );
                return;
            }
            else
            {
                this.textBox1.Text += Properties.Resources.String_InstallationFinish + "\r\n";
                // The code is printed on success as well, because a nonzero value without the top
                // bit still counts as success.
                this.textBox1.Text += "Error code: 0x" + returnValue.ToString( "X" ) + "\r\n";
                Cursor.Current = tempCursor;

                //インストール終了を通知するフォームを表示してからメインフォームを閉じる。
                Form_FinishInst subForm = new Form_FinishInst();
                // ShowDialog blocks until the finish form is closed, and only then is this form
                // closed.
                subForm.ShowDialog();
                subForm.Dispose();

                this.Close();
            }

        }





        //[アンインストール]ボタン
        [STAThread]
        private void button2_Click( object sender, EventArgs e )
        {
            textBox1.ForeColor = Color.Crimson;
            textBox1.Text = "";
            int returnValue;
            Cursor tempCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            //すでにインストール済みかチェックする
            this.textBox1.Text += Properties.Resources.String_InstalledCheck + "\r\n ";
            // Only an exact version match allows uninstalling; a different installed version is
            // reported the same way as none.
            string reg = CheckFormerVersion();
            if ( reg == "s" )
            {
                this.textBox1.Text += Properties.Resources.String_InstalledFound + "\r\n";
            }
            else
            {
                this.textBox1.Text += Properties.Resources.String_InstalledNot + "\r\n";
                MessageBox.Show( Properties.Resources.String_InstalledNot, "Information"
                                    , MessageBoxButtons.OK, MessageBoxIcon.Information );
                return;
            }
            textBox1.Text += "\r\n";


            //32bitか64bitかを確認する
            this.textBox1.Text += Properties.Resources.String_OSVersionCheck + "\r\n";
            // The uninstall path checks only the architecture, not the Windows version.
            SYSTEM_INFO si = new SYSTEM_INFO();
            GetSystemInfo( ref si );
            switch ( si.dwOemId )
            {
                case 0:
                    {
                        textBox1.Text += "  Processor: 32bit ...OK!\r\n";
                        break;
                    }
                case 9:
                    {
                        textBox1.Text += "  Processor: 64bit ...OK!\r\n";
                        break;
                    }
                default:
                    {
                        textBox1.Text += "  Processor: Unknown ...Fail\r\n";
                        MessageBox.Show( Properties.Resources.String_MB_ErrorArchitecture, "Error",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error );
                        return;
                    }
            }


            this.textBox1.Text += "\r\n" + Properties.Resources.String_UninstallationStart + "\r\n";
            this.textBox1.Text += Properties.Resources.String_PleaseWait + "\r\n\r\n";
            // Passing false makes DoInstall stage the same files and run DPInst with the uninstall
            // switch and the staged .inf path.
            returnValue = DoInstall( si.dwOemId, false );
            // The same top-bit test as in the install handler decides failure.
            if ( ( returnValue & 0x80000000 ) != 0 )
            {
                this.textBox1.Text += Properties.Resources.String_UninstallationFail + "\r\n";
                this.textBox1.Text += "Error code: 0x" + returnValue.ToString( "X" ) + "\r\n";
                MessageBox.Show( Properties.Resources.String_MB_ErrorInstallation, "Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Error );
                return;
            }
            else
            {
                this.textBox1.Text += Properties.Resources.String_UninstallationFinish + "\r\n";
                this.textBox1.Text += "Error code: 0x" + returnValue.ToString( "X" ) + "\r\n";
                Cursor.Current = tempCursor;

                //アンインストール終了を通知するフォームを表示してからメインフォームを閉じる。
                Form_FinishUninst subForm = new Form_FinishUninst();
                subForm.ShowDialog();
                subForm.Dispose();
                this.Close();
            }
        }

        //ボタンにターゲットがあたるとそのボタンにフォーカスされることを防ぐ。
        private void button1_Enter( object sender, EventArgs e )
        {
            // Handling Enter on the controls moves the focus away from them as soon as they
            // receive it.
            label1.Focus();
        }
        //TextBoxの文字がフォーカスされるのを防ぐ。
        private void textBox1_Enter( object sender, EventArgs e )
        {
            label1.Focus();
        }
        //ボタンにターゲットがあたるとそのボタンにフォーカスされるのを防ぐ。
        private void button2_Enter( object sender, EventArgs e )
        {
            label1.Focus();
        }









        /*******************************************************
         * 重複チェック 関数
         * 返値	既にインストールされている："s"
         *			 バージョンが異なる状態でインストールされている："Software\...***"（ＩＤ）
         *			 インストールされていない："n"
         *******************************************************/
        public string CheckFormerVersion()
        {
            // Each subkey under this HKLM key is one uninstall entry; the search stops at the
            // first entry that matches both publisher and display name.
            string keyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            RegistryKey rKeyParent = Registry.LocalMachine.OpenSubKey( keyName );
            // The names are copied before the parent key is closed, so the loop opens each child
            // again through an absolute path.
            string[] nameList = rKeyParent.GetSubKeyNames();
            rKeyParent.Close();
            foreach ( string rKeyChildString in nameList )
            {
                string rKeyChildPath = keyName + @"\" + rKeyChildString;
                RegistryKey rKeyChildKeys = Registry.LocalMachine.OpenSubKey( rKeyChildPath );

                string publisher = (string)rKeyChildKeys.GetValue( "Publisher" );
                // Entries with no Publisher value give null here and simply fail the comparison.
                if ( publisher == Properties.Resources.String_Manufacturer )
                {
                    string name = (string)rKeyChildKeys.GetValue( "DisplayName" );
                    string instVersion = (string)rKeyChildKeys.GetValue( "DisplayVersion" );
                    // The display name must contain "optousb". An entry without one is skipped.
                    if ( name != null && name.IndexOf( "optousb" ) >= 0 )
                    {	//ドライバであること
                        // Everything after the first space is taken as the version, so "Driver
                        // 1.2.0" gives "1.2.0"; with no space IndexOf returns -1, the start is 0,
                        // and the whole string is compared.
                        string version = instVersion.Substring( instVersion.IndexOf( " " ) + 1 );
                        if ( version == Properties.Resources.String_DriverVersion )
                        {	//インストーラのバージョンと比較して同じ時
                            rKeyChildKeys.Close();
                            // Returning "s" or "n" cannot be confused with a real result, because
                            // a key path always begins with the "SOFTWARE" prefix.
                            return "s";
                        }
                        rKeyChildKeys.Close();
                        // The path is relative to HKEY_LOCAL_MACHINE, which is where
                        // UninstallDifferentVersion opens it.
                        return rKeyChildPath;   // UsbDriverInstaller.XXXX.Driver.YYY.ZZZ
                    }
                }
                rKeyChildKeys.Close();
            }
            // Reached when no entry matched, including when the Uninstall key has no subkeys.
            return "n";
        }






        /*******************************************************
         * すでに異なるバージョンがインストールされているときの処理
         * args		regKeyName：自分用のレジストリキーの名前
         * 返値		0：処理が完了しなかった
         *			1：異なるバージョンがインストールされていてアンインストールに成功した
         *			2：アンインストールに失敗した
         *******************************************************/
        public int UninstallDifferentVersion( string regKeyName )
        {	//書式：e.g UsbDriverInstaller.Installer.Driver.1.0.0.0

            // regKeyName must be a path returned by CheckFormerVersion, since it is opened under
            // HKEY_LOCAL_MACHINE as given.
            RegistryKey rKey = Registry.LocalMachine.OpenSubKey( regKeyName );

            string uninstallString = (string)rKey.GetValue( "UninstallString" );
            rKey.Close();

            // 確認メッセージ
            DialogResult result = MessageBox.Show( Properties.Resources.String_Question, "Different version"
                                                    , MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 );
            // Only an explicit No stops here; Yes, the default button, goes on to run the
            // uninstaller.
            if ( result == DialogResult.No )
            {
                return 0;
            }

            // アンインストール処理
            try
            {
                ProcessStartInfo pi = new ProcessStartInfo();
                pi.FileName = uninstallString.Substring( 0, uninstallString.IndexOf( ".exe" ) + 4 );
                pi.Arguments = uninstallString.Substring( uninstallString.IndexOf( ".exe" ) + 4 ) + " /S";
                Process p = Process.Start( pi );
                // The exit code of the uninstaller is not read, so a return of 1 only means the
                // process started and then ended.
                p.WaitForExit();
                p.Dispose();
            }
            catch ( Exception exp )
            {
                MessageBox.Show( exp.ToString(), "Exception",
                                MessageBoxButtons.OK, MessageBoxIcon.Error );
                // Any exception from starting the process, or from parsing the command line, is
                // shown to the user and reported as 2.
                return 2;
            }
            return 1;
        }








        /*******************************************************
         * インストール作業のための関数
         * args		arc：32bitか64bitか
         * 返値		bool：作成できたらtrueを返す。
         *******************************************************/
        private bool MakeFiles( uint arc )
        {
            // Every file write refuses an existing file, so the old staging folder has to be
            // removed before anything is written.
            if ( DeleteFiles() == false )
            {
                return false;
            }
            if ( InitializeDirectory() == false )
            {
                return false;
            }
            // The .inf goes to the root of the staging folder for both architectures, which is
            // where DoInstall points the uninstall switch.
            if ( MakeFile( Properties.Resources.optousbinf, Properties.Resources.optousbinf.Length, OptoUsbInf ) == false )
            {
                return false;
            }

            // The catalog is written twice, once next to DPInst.exe and once in the architecture
            // subfolder beside the .sys files.
            if ( arc == 0 ) //32bit
            {
                if ( MakeFile( Properties.Resources.DPInst32, Properties.Resources.DPInst32.Length, DPInstExe ) == false )
                {
                    return false;
                }
                if ( MakeFile( Properties.Resources.optousbcat32, Properties.Resources.optousbcat32.Length, OptoUsbCat ) == false )
                {
                    return false;
                }
                if ( MakeFile( Properties.Resources.optousbcat32, Properties.Resources.optousbcat32.Length, Folder32 + OptoUsbCat ) == false )
                {
                    return false;
                }
                if ( MakeFile( Properties.Resources.optousbsys32, Properties.Resources.optousbsys32.Length, Folder32 + OptoUsbSys ) == false )
                {
                    return false;
                }
                if ( MakeFile( Properties.Resources.optovcm32, Properties.Resources.optovcm32.Length, Folder32 + OptoVcmSys ) == false )
                {
                    return false;
                }
            }
            else
            {
                if ( MakeFile( Properties.Resources.DPInst64, Properties.Resources.DPInst64.Length, DPInstExe ) == false )
                {
                    return false;
                }
                if ( MakeFile( Properties.Resources.optousbcat64, Properties.Resources.optousbcat64.Length, OptoUsbCat ) == false )
                {
                    return false;
                }
                if ( MakeFile( Properties.Resources.optousbcat64, Properties.Resources.optousbcat64.Length, Folder64 + OptoUsbCat ) == false )
                {
                    return false;
                }
                if ( MakeFile( Properties.Resources.optousbsys64, Properties.Resources.optousbsys64.Length, Folder64 + OptoUsbSys ) == false )
                {
                    return false;
                }
                if ( MakeFile( Properties.Resources.optovcm64, Properties.Resources.optovcm64.Length, Folder64 + OptoVcmSys ) == false )
                {
                    return false;
                }
            }
            // Reached only if every write succeeded; an earlier failure returns at once and leaves
            // any files already written in place until the next DeleteFiles call.
            return true;
        }






        /*******************************************************
         * ファイル作成及び初期化のための関数
         * args		resource：リソース　length：リソースの長さ	path：作成するファイル
         * 返値		bool：作成できたらtrueを返す。
         *******************************************************/
        private bool MakeFile( byte[] resource, int length, string path )
        {
            // path must begin with a backslash, as every constant in this class does, so that it
            // joins onto root.
            string fullPath = root + path;
            if ( File.Exists( fullPath ) )
            {
                // An existing file counts as a failure, not something to overwrite, so callers
                // must clear the folder first.
                return false;
            }

            //Dataを初期化
            try
            {
                // The empty file is created and closed first, then reopened to write the bytes.
                File.Create( fullPath ).Close();
                FileStream stream = new FileStream( fullPath
                                                    , FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete | FileShare.Inheritable );
                //FileShareの引数は、他のプロセスから共有を許す権限、無指定だとアクセスができない状態となり、ファイル作成ができない。
                BinaryWriter writer = new BinaryWriter( stream );
                // Each caller passes the full array length, so the whole resource is written.
                writer.Write( resource, 0, length );

                writer.Close();
                stream.Close();

                return true;
            }
            catch ( Exception exp )
            {
                MessageBox.Show( exp.ToString(), "Exception MakeFile",
                                MessageBoxButtons.OK, MessageBoxIcon.Error );
                return false;
            }
        }





        /*******************************************************
         * ディレクトリ作成及び初期化のための関数
         * 返値		bool：作成できたらtrueを返す。
         *******************************************************/
        private bool InitializeDirectory()
        {
            // ディレクトリが存在する場合
            if ( Directory.Exists( root ) )
            {
                // The result of this delete is ignored; if removal fails, the CreateDirectory
                // calls below still run on the folders that remain.
                DeleteFiles();
            }

            // ディレクトリ作成
            try
            {
                // CreateDirectory also creates missing parent folders and does nothing for a
                // folder that already exists; both architecture subfolders are created whatever
                // the processor is.
                Directory.CreateDirectory( root );
                Directory.CreateDirectory( root + Folder32 );
                Directory.CreateDirectory( root + Folder64 );
                return true;
            }
            catch ( Exception exp )
            {
                MessageBox.Show( exp.ToString(), "Exception InitializeDirectory",
                                MessageBoxButtons.OK, MessageBoxIcon.Error );
                return false;
            }
        }





        /*******************************************************
         * ディレクトリ・ファイルの削除のための関数
         * 返値		bool：削除できたらtrueを返す。
         *******************************************************/
        private bool DeleteFiles()
        {
            try
            {
                if ( Directory.Exists( root ) )
                {
                    // The recursive delete removes the staged executable, .inf and both subfolders
                    // at once.
                    Directory.Delete( root, true );
                }
                // A missing folder counts as success, so DeleteFiles can be called repeatedly.
                return true;
            }
            catch ( Exception exp )
            {
                MessageBox.Show( exp.ToString(), "Exception DeleteFile",
                                MessageBoxButtons.OK, MessageBoxIcon.Error );
                return false;
            }
        }




        /*******************************************************
         * インストール作業のための関数
         * args		arc：32bitか64bitか
         * 返値		int: DPIst.exeからの返値
         *******************************************************/
        private int DoInstall( uint arc, bool install )
        {
            int retValue;
            ProcessStartInfo pi = new ProcessStartInfo();
            // The executable path is set before staging, but it exists on disk only once MakeFiles
            // below has succeeded.
            pi.FileName = root + DPInstExe;
            if ( install == true )
            {
                pi.Arguments = " /S";
            }
            else
            {
                // The uninstall switch gets the quoted path of the staged .inf, which is why
                // uninstalling also needs the files staged first.
                pi.Arguments = " /S /U \"" + root + OptoUsbInf + "\"";
            }
            // Staging failures return -1, which the callers' top-bit test treats as failure.
            if ( MakeFiles( arc ) == false )
            {
                return (-1);
            }

            try
            {
                Process p = Process.Start( pi );
                p.WaitForExit();
                // The exit code is read before Dispose because the Process object cannot report it
                // once disposed.
                retValue = p.ExitCode;
                p.Dispose();
            }
            catch ( Exception exp )
            {
                MessageBox.Show( exp.ToString(), "Exception Install",
                                MessageBoxButtons.OK, MessageBoxIcon.Error );
                // A failed start still removes the staged files before returning.
                DeleteFiles();
                return (-1);
            }
            // Half a second passes after the installer exits before the staged folder is deleted.
            Thread.Sleep( 500 );

            // If cleanup fails, -1 is returned even though the installer finished, so the caller
            // reports failure instead of the real exit code.
            if ( DeleteFiles() == true )
            {
                return retValue;
            }
            return (-1);
        }






        //フォームを閉じた時の処理
        private void Form_Branch_FormClosed( object sender, FormClosedEventArgs e )
        {
            // Only a close the user starts ends the whole application; other close reasons leave
            // it running.
            if ( e.CloseReason == CloseReason.UserClosing )
            {
                //アプリケーション自体を終了する
                Application.Exit();
            }
        }



        //文章が書き換わった時に、強制的にアップデートする。
        private void textBox1_TextChanged( object sender, EventArgs e )
        {
            // Repainting at once makes each appended line visible while the click handler still
            // blocks the message loop, for example while waiting on DPInst.exe.
            this.Update();
            textBox1.Update();
        }

    }
}
