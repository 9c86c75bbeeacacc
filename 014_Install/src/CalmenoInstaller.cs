namespace Install
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;

    /// <summary>
    /// Result of a MessageBox call
    /// </summary>
    public enum MessageBoxResult : uint
    {
        /// <summary>
        /// Ok
        /// </summary>
        Ok = 0x0001,

        /// <summary>
        /// Cancel
        /// </summary>
        Cancel = 0x0002,

        /// <summary>
        /// Abort
        /// </summary>
        Abort = 0x0003,

        /// <summary>
        /// Retry
        /// </summary>
        Retry = 0x0004,

        /// <summary>
        /// Ignore
        /// </summary>
        Ignore = 0x0005,

        /// <summary>
        /// Yes
        /// </summary>
        Yes = 0x0006,

        /// <summary>
        /// No
        /// </summary>
        No = 0x0007,

        /// <summary>
        /// Close
        /// </summary>
        Close = 0x0008,

        /// <summary>
        /// Help
        /// </summary>
        Help = 0x0009,

        /// <summary>
        /// TryAgain
        /// </summary>
        TryAgain = 0x000A,

        /// <summary>
        /// Continue
        /// </summary>
        Continue = 0x000B,

        /// <summary>
        /// Timeout
        /// </summary>
        Timeout = 32000
    }

    /// <summary>
    /// MessageBoxOptions
    /// </summary>
    [Flags]
    public enum MessageBoxOptions : uint
    {
        /// <summary>
        /// The message box contains one push button: OK. This is the default.
        /// </summary>
        Ok = 0x00000000,

        /// <summary>
        /// The message box contains two push buttons: OK and Cancel.
        /// </summary>
        OkCancel = 0x00000001,

        /// <summary>
        /// The message box contains three push buttons: Abort, Retry, and Ignore.
        /// </summary>
        AbortRetryIgnore = 0x00000002,

        /// <summary>
        /// The message box contains three push buttons: Yes, No, and Cancel.
        /// </summary>
        YesNoCancel = 0x00000003,

        /// <summary>
        /// The message box contains two push buttons: Yes and No.
        /// </summary>
        YesNo = 0x00000004,

        /// <summary>
        /// The message box contains two push buttons: Retry and Cancel.
        /// </summary>
        RetryCancel = 0x00000005,

        /// <summary>
        /// The message box contains three push buttons: Cancel, Try Again, and Continue.
        /// </summary>
        CancelTryContinue = 0x00000006,

        /// <summary>
        /// A stop-sign icon appears in the message box.
        /// </summary>
        IconHand = 0x00000010,

        /// <summary>
        /// A question-mark icon appears in the message box.
        /// </summary>
        IconQuestion = 0x00000020,

        /// <summary>
        /// An exclamation-point icon appears in the message box.
        /// </summary>
        IconExclamation = 0x00000030,

        /// <summary>
        /// An icon consisting of a lowercase letter i in a circle appears in the message box.
        /// </summary>
        IconAsterisk = 0x00000040,

        /// <summary>
        /// An application-defined icon appears in the message box.
        /// </summary>
        UserIcon = 0x00000080,

        /// <summary>
        /// An exclamation-point icon appears in the message box.
        /// </summary>
        IconWarning = 0x00000030,

        /// <summary>
        /// A stop-sign icon appears in the message box.
        /// </summary>
        IconError = 0x00000010,

        /// <summary>
        /// An icon consisting of a lowercase letter i in a circle appears in the message box.
        /// </summary>
        IconInformation = 0x00000040,

        /// <summary>
        /// A stop-sign icon appears in the message box.
        /// </summary>
        IconStop = 0x00000010,

        /// <summary>
        /// The first push button is the default button.
        /// </summary>
        DefButton1 = 0x00000000,

        /// <summary>
        /// The second push button is the default button.
        /// </summary>
        DefButton2 = 0x00000100,

        /// <summary>
        /// The third push button is the default button.
        /// </summary>
        DefButton3 = 0x00000200,

        /// <summary>
        /// The fourth push button is the default button.
        /// </summary>
        DefButton4 = 0x00000300,

        /// <summary>
        ///  The user must respond to the message box before continuing work in the window identified by the hWnd parameter. However, the user can move to the windows of other applications and work in those windows.
        /// </summary>
        ApplicationModal = 0x00000000,

        /// <summary>
        /// All top-level windows belonging to the current process are disabled. The user must respond to the message box before continuing work in any window of the current process. However, the user can move to the windows of other applications.
        /// </summary>
        SystemModal = 0x00001000,

        /// <summary>
        /// All top-level windows belonging to the current thread are disabled if the hWnd parameter is NULL.
        /// </summary>
        TaskModal = 0x00002000,

        /// <summary>
        /// Adds a Help button to the message box. Choosing the Help button or pressing F1 generates a Help event.
        /// </summary>
        Help = 0x00004000,

        /// <summary>
        /// No foreground window
        /// </summary>
        NoFocus = 0x00008000,

        /// <summary>
        /// The message box becomes the foreground window
        /// </summary>
        SetForeground = 0x00010000,

        /// <summary>
        /// The message box is shown on the default desktop only.
        /// </summary>
        DefaultDesktopOnly = 0x00020000,

        /// <summary>
        /// The message box is created with the WS_EX_TOPMOST window style.
        /// </summary>
        Topmost = 0x00040000,

        /// <summary>
        /// The text is right-justified.
        /// </summary>
        Right = 0x00080000,

        /// <summary>
        /// Displays message and caption text using right-to-left reading order on Hebrew and Arabic systems.
        /// </summary>
        RTLReading = 0x00100000,
    }

    /// <summary>
    /// CalmenoInstaller
    /// </summary>
    [RunInstaller(true)]
    public partial class CalmenoInstaller : Installer
    {
        /// <summary>
        /// MessageBox
        /// </summary>
        /// <param name="hWnd">hWnd</param>
        /// <param name="text">Text</param>
        /// <param name="caption">Caption</param>
        /// <param name="options">Options</param>
        /// <returns>Result</returns>
        [DllImport("user32.dll", EntryPoint = "MessageBox", CharSet = CharSet.Auto)]
        public static extern MessageBoxResult MessageBox(IntPtr hWnd, string text, string caption, int options);

        /// <summary>
        /// CalmenoInstaller
        /// </summary>
        public CalmenoInstaller()
        {
            InitializeComponent();
            // Committed is used for registration because the installed files exist by the commit
            // stage. BeforeUninstall runs while those files are still present for regsvr32 -u.
            this.Committed += new InstallEventHandler(this.CalmenoInstallerCommitted);
            this.BeforeUninstall += new InstallEventHandler(this.CalmenoInstaller_BeforeUninstall);
            this.AfterInstall += new InstallEventHandler(this.CalmenoInstaller_AfterInstall);
        }

        /// <summary>
        /// CalmenoInstaller_AfterInstall
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">InstallEventArgs</param>
        private void CalmenoInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            try
            {
                // This CLSID is used only as a check for whether the decoder is already installed;
                // it is looked up in the 32-bit view first and then in the native view.
                RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"software\Wow6432Node\Classes\CLSID\{04FE9017-F873-410E-871E-AB91661A4EF7}");
                if (reg == null)
                {
                    reg = Registry.LocalMachine.OpenSubKey(@"software\Classes\CLSID\{04FE9017-F873-410E-871E-AB91661A4EF7}");
                }

                if (reg == null)
                {
                    // SystemModal and Topmost keep the prompt in front of the installer window,
                    // because no owner window handle is available here.
                    MessageBoxResult result = MessageBox(IntPtr.Zero, "Не установлены кодеки.\nУстановить кодек FFDShow MPEG-4 Video Decoder 2010-05-31?", "Установка кодеков", (int)(MessageBoxOptions.Topmost | MessageBoxOptions.SystemModal | MessageBoxOptions.OkCancel));

                    if (result == MessageBoxResult.Ok)
                    {
                        Assembly curAssem = System.Reflection.Assembly.GetExecutingAssembly();
                        string path = Path.GetDirectoryName(curAssem.Location);
                        string ffdshowSetupPath = Path.Combine(path, "ffdshow.exe");
                        Process ffdshowSetup = new Process();
                        ffdshowSetup.StartInfo.FileName = ffdshowSetupPath;
                        ffdshowSetup.StartInfo.Arguments = "";
                        ffdshowSetup.Start();
                        // The install step waits until the decoder setup exits before it
                        // continues.
                        ffdshowSetup.WaitForExit();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown to the user and not rethrown, so a failure in this step
                // never rolls back the install.
                MessageBox(IntPtr.Zero, "CalmenoInstaller_AfterInstall: " + ex.ToString(), "Error", (int)(MessageBoxOptions.Topmost | MessageBoxOptions.SystemModal));
            }
        }

        /// <summary>
        /// CalmenoInstaller_Uninstall
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">InstallEventArgs</param>
        private void CalmenoInstaller_BeforeUninstall(object sender, InstallEventArgs e)
        {
            Assembly curAssem = System.Reflection.Assembly.GetExecutingAssembly();
            string path = Path.GetDirectoryName(curAssem.Location);
            // Unregistering reads paths from the assembly location, because the install context's
            // "target" parameter is read only during commit.
            string strRegSvr32 = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.System), "regsvr32.exe");
            string divxDecoderPath = Path.Combine(path, "DivXDecH264.ax");
            string flvSplitterPath = Path.Combine(path, "FLVSplitter.ax");

            // Only the first matching CLSID is checked. The filter is unregistered only when it
            // points at the copy in this package's directory, so a filter that another product
            // installed stays registered.
            List<string> regKeys = this.GetRegKeysCodec("MPC - FLV Source (Gabest)", "MPC - FLV Splitter (Gabest)");
            if (regKeys.Count > 0)
            {
                string codecFile = this.GetFilePath(regKeys[0]);
                // This is a plain case-sensitive string comparison, so the same file written with
                // different case or a different path form will not match and will not be
                // unregistered.
                if (codecFile == flvSplitterPath)
                {
                    this.UnInstalCodec(strRegSvr32, codecFile);
                }
            }

            regKeys = this.GetRegKeysCodec("DivX H.264 Decoder", "DivX H.264 Decoder About");
            if (regKeys.Count > 0)
            {
                string codecFile = this.GetFilePath(regKeys[0]);
                if (codecFile == divxDecoderPath)
                {
                    this.UnInstalCodec(strRegSvr32, codecFile);
                }
            }
        }

        /// <summary>
        /// CalmenoInstaller
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">InstallEventArgs</param>
        private void CalmenoInstallerCommitted(object sender, InstallEventArgs e)
        {
            try
            {
                string strRegSvr32 = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.System), "regsvr32.exe");
                // Context.Parameters["target"] must be passed in by the setup, for example as
                // /target="[TARGETDIR]\". If it is missing, Path.Combine throws and the catch
                // below reports the error.
                string divxDecoderPath = Path.Combine(Context.Parameters["target"], "DivXDecH264.ax");
                string flvSplitterPath = Path.Combine(Context.Parameters["target"], "FLVSplitter.ax");

                // Registration is skipped when the filter is already registered and its
                // InprocServer32 file still exists. A registration that points at a deleted file
                // is overwritten with the bundled copy.
                List<string> regKeys = this.GetRegKeysCodec("MPC - FLV Source (Gabest)", "MPC - FLV Splitter (Gabest)");
                if (regKeys.Count > 0)
                {
                    string codecFile = this.GetFilePath(regKeys[0]);
                    // A null or empty path makes File.Exists return false, so a CLSID entry
                    // without a server path also leads to registration.
                    if (!File.Exists(codecFile))
                    {
                        this.InstalCodec(strRegSvr32, flvSplitterPath);
                    }
                }
                else
                {
                    this.InstalCodec(strRegSvr32, flvSplitterPath);
                }

                regKeys = this.GetRegKeysCodec("DivX H.264 Decoder", "DivX H.264 Decoder About");
                if (regKeys.Count > 0)
                {
                    string codecFile = this.GetFilePath(regKeys[0]);
                    if (!File.Exists(codecFile))
                    {
                        this.InstalCodec(strRegSvr32, divxDecoderPath);
                    }
                }
                else
                {
                    this.InstalCodec(strRegSvr32, divxDecoderPath);
                }

                // The parent key is created first because OpenSubKey with write access returns
                // null for a missing key, and the CreateSubKey call below would then fail.
                Registry.CurrentUser.CreateSubKey(@"software\Microsoft\MediaPlayer\Player\Extensions");
                RegistryKey flvKey = Registry.CurrentUser.OpenSubKey(@"software\Microsoft\MediaPlayer\Player\Extensions\.flv");
                if (flvKey == null)
                {
                    RegistryKey extKey = Registry.CurrentUser.OpenSubKey(@"software\Microsoft\MediaPlayer\Player\Extensions", true);
                    RegistryKey flvKey2 = extKey.CreateSubKey(".flv");
                    // Both DWORD values are set to 1 only when the .flv key is new, so an existing
                    // user setting is left as it is.
                    flvKey2.SetValue("Permissions", 0x00000001, RegistryValueKind.DWord);
                    flvKey2.SetValue("Runtime", 0x00000001, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                // Errors are only shown to the user, so the commit always completes, even when
                // some of the codec registrations did not run.
                MessageBox(IntPtr.Zero, "CalmenoInstallerCommitted: " + ex.ToString(), "Error", (int)(MessageBoxOptions.Topmost | MessageBoxOptions.SystemModal));
            }
        }

        /// <summary>
        /// InstalCodec
        /// </summary>
        /// <param name="strRegSvr32">strRegSvr32</param>
        /// <param name="filePath">filePath</param>
        private void InstalCodec(string strRegSvr32, string filePath)
        {
            Process regSvr32 = new Process();
            regSvr32.StartInfo.FileName = strRegSvr32;
            // -s runs regsvr32 silently so that no dialog appears during setup. The quotes keep
            // paths with spaces as a single argument. The exit code is not checked.
            regSvr32.StartInfo.Arguments = "-s \"" + filePath + "\"";
            regSvr32.Start();
            regSvr32.WaitForExit();
        }

        /// <summary>
        /// UnInstalCodec
        /// </summary>
        /// <param name="strRegSvr32">strRegSvr32</param>
        /// <param name="filePath">FilePath</param>
        private void UnInstalCodec(string strRegSvr32, string filePath)
        {
            Process regSvr32 = new Process();
            regSvr32.StartInfo.FileName = strRegSvr32;
            // -u unregisters the DLL, and -s keeps regsvr32 silent.
            regSvr32.StartInfo.Arguments = "-s -u \"" + filePath + "\"";
            regSvr32.Start();
            regSvr32.WaitForExit();
        }

        /// <summary>
        /// GetRegKeysCodec
        /// </summary>
        /// <param name="friendlyName1">friendlyName1</param>
        /// <param name="friendlyName2">friendlyName2</param>
        /// <returns>List<string></returns>
        private List<string> GetRegKeysCodec(string friendlyName1, string friendlyName2)
        {
            List<string> result = new List<string>();

            // The 32-bit view under Wow6432Node is tried first because the bundled filters are
            // registered there on 64-bit Windows; on 32-bit systems that key does not exist and
            // the plain Classes\CLSID view is used instead.
            RegistryKey keysCLSID = Registry.LocalMachine.OpenSubKey(@"software\Wow6432Node\Classes\CLSID");
            if (keysCLSID == null)
            {
                keysCLSID = Registry.LocalMachine.OpenSubKey(@"software\Classes\CLSID");
            }

            if (keysCLSID != null)
            {
                // Only each CLSID subkey's default value is compared, so the two names must match
                // the filter's registered friendly name exactly; a subkey with no default value or
                // a non-string one never matches. Each subkey is opened twice and none of the
                // opened keys are closed.
                var names = keysCLSID.GetSubKeyNames().Where(x => (keysCLSID.OpenSubKey(x).GetValue("") as string) == friendlyName1 || (keysCLSID.OpenSubKey(x).GetValue("") as string) == friendlyName2);

                if (names != null)
                {
                    foreach (var name in names)
                    {
                        // Name is the full path starting with HKEY_LOCAL_MACHINE, which is the
                        // form Registry.GetValue in GetFilePath needs.
                        result.Add(keysCLSID.OpenSubKey(name).Name);                        
                    }
                }
            }

            // Empty when no CLSID view opens or no subkey matches; callers then treat the filter
            // as not registered.
            return result;
        }

        /// <summary>
        /// GetFilePath
        /// </summary>
        /// <param name="RegKey">RegKey</param>
        /// <returns>Path</returns>
        private string GetFilePath(string RegKey)
        {
            // Returns "" when the key exists without a default value, and null when the
            // InprocServer32 key is missing, so callers may receive either.
            return (string)Registry.GetValue(RegKey + "\\InprocServer32", "", "");
        }
    }
}
