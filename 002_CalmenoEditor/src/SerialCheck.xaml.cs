/*
 * Decides at start-up whether the editor may run. It reads a file in the user's isolated storage:
 * the first line holds the first-start date and the second holds a signed serial. If no valid
 * serial is stored, it shows a registration dialog. IsRegistred and CheckSerial both read that
 * file, create it on a first run, and set the shared static _firstStartTime that the constructor
 * and ShowSerialWindow use to count remaining trial days. The dialog checks a typed serial through
 * SignHelper, registers it with a server, then rewrites the file; its DialogResult becomes
 * CheckSerial's return value.
 */
using System;
using System.IO;
using System.Reflection;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Calmeno.Api;
using Calmeno.Log;
using Calmeno.IO;

namespace Calmeno.Editor
{
    public partial class SerialCheck
    {
      /// <summary>
      /// Name of the file in this assembly's user store. Every reader and writer in this class uses
      /// it, so changing it makes existing installations look like a first start.
      /// </summary>
      public static string ParamsFileName = "abyrvalg";

        /// <summary>
        /// Reads use ParseExact with this same format, so a date stored in any other form falls
        /// back to the expired-trial date.
        /// </summary>
        private const string dateFormat = "dd.MM.yyyy";

        /// <summary>
        /// Built on first use by the SignHelper property and kept for the process.
        /// </summary>
        private static SignHelper _signHelper;
        /// <summary>
        /// Set by IsRegistred, CheckSerial or Register_Click. The constructor reads it, so it must
        /// be set before a SerialCheck is built; left at its default value, the trial counts as
        /// long expired.
        /// </summary>
        private static DateTime _firstStartTime;

        public SerialCheck()
        {
            InitializeComponent();
            Window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Remaining trial days, fractional: 14 minus the days since first start. A first start
            // 10.5 days ago gives 3.5; at 14 days or more the value is zero or negative and
            // Continue Trial is disabled.
            var daysCount = 14 - (DateTime.Now - _firstStartTime).TotalDays;
            btnContinueTrial.IsEnabled = daysCount > 0;

            txtMail.Text = SettingsProject.Instance.LastUserMail;
            txtFirsMail.Text = SettingsProject.Instance.LastUserMail;

            // Register starts enabled only if the serial box already holds text; later edits
            // re-evaluate it in DisableRegisterButton.
            if (string.IsNullOrEmpty(txtSerial.Text))
            {
                btnRegister.IsEnabled = false;
            }
            else
            {
                btnRegister.IsEnabled = true;
            }

            try
            {
                if (daysCount > 0)
                {
                    // The text of tbDayCount serves as a format string whose placeholder receives
                    // the remaining days; an empty text is left alone, and a format error is
                    // caught below and logged.
                    if (!string.IsNullOrEmpty(tbDayCount.Text))
                    {
                        tbDayCount.Text = string.Format(tbDayCount.Text, daysCount);
                        tbDayCount.Foreground = Brushes.Yellow;
                        tbDayCountLabel.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    tbDayCount.Text = "Your trial version has expired";
                    tbDayCount.Foreground = Brushes.Red;
                    tbDayCountLabel.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                BugReporter.Log(ex);
            }
        }

        private  static SignHelper SignHelper
        {
            get
            {
                // Later calls reuse the helper with the key already imported.
                if (_signHelper!=null)
                   {
                     return _signHelper;
                   }

                _signHelper = new SignHelper();
                // Without the key resource the helper has no key and refuses every serial.
                var keyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Calmeno.Editor.public_key.xml");
                if (keyStream != null)
                {
                    using (var sr = new StreamReader(keyStream))
                    {
                        _signHelper.ImportKey(sr);
                    }
                }

                return _signHelper;
            }
        }
        /// <summary>
        /// Returns true only if the file exists and its second line is at least 120 characters long
        /// and passes the signature check; it never shows the dialog. On a first run it creates the
        /// file with today's date and returns false. Read errors are logged and count as
        /// unregistered.
        /// </summary>
        public static bool IsRegistred()
        {
            using (var stf = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                if (!stf.FileExists(ParamsFileName))
                {
                   using (var fileStream = stf.CreateFile(ParamsFileName))
                    {
                        using (var sw = new StreamWriter(fileStream))
                        {
                            _firstStartTime = DateTime.Now;
                            sw.WriteLine(_firstStartTime.ToString(dateFormat));
                        }
                    }
                    return false;
                }

                var textRegs = string.Empty;
                try
                {
                    using (var fileStream = stf.OpenFile(ParamsFileName, FileMode.Open, FileAccess.Read))
                    {
                        using (var sr = new StreamReader(fileStream))
                        {
                            var dateStr = sr.ReadLine();
                            // Only the text before the first space is parsed as the date. An empty
                            // file makes ReadLine return null, so Split throws and the outer catch
                            // logs it.
                            dateStr = dateStr.Split(' ')[0];
                            try
                            {
                                _firstStartTime = DateTime.ParseExact(dateStr, dateFormat, null);
                            }
                            catch
                            {
                                // An unreadable date counts as a first start 14 days ago, so the
                                // trial is already over.
                                _firstStartTime = DateTime.Now.AddDays(-14);
                            }
                            // The second line is the serial that Register_Click stored with a
                            // trailing space.
                            textRegs = sr.ReadLine();
                            
                        }
                    }
                }
                catch (Exception ex)
                {
                    BugReporter.Log(ex);
                }

                    // Missing or short lines are rejected before the signature check, which runs
                    // only for lines of 120 characters or more.
                    if (string.IsNullOrEmpty(textRegs) || textRegs.Length < 120)
                    {
                        return false;
                    }

                    if (!SignHelper.CheckSignature(textRegs))
                    {
                        return false;
                    }
              
            }
            return true;
        }
        private static void ClearStore()
        {
            using (var stf = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                if (stf.FileExists(ParamsFileName))
                {
                    stf.DeleteFile(ParamsFileName);
                }
            }
        }
        /// <summary>
        /// The check at the start, before the main window is shown.
        /// </summary>
        public static bool CheckSerial()
        {
            // No owner means the dialog keeps its own size on the screen's centre, and false keeps
            // the trial controls visible.
            return CheckSerial(false, null);
        }

        /// <summary>
        /// With alwaysShow false it reads the store and opens the dialog only when no valid serial
        /// is found. With alwaysShow true it skips reading, so textRegs stays empty and the dialog
        /// always opens without trial controls. Returns true for a valid stored serial, otherwise
        /// the dialog's result.
        /// </summary>
        public static bool CheckSerial(bool alwaysShow, Window parentWin)
        {
            using (var stf = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                // On a first run the file is created with today's date, so the 14-day trial starts
                // now, and the dialog opens at once.
                if (!stf.FileExists(ParamsFileName) && !alwaysShow)
                {
                   using (var fileStream = stf.CreateFile(ParamsFileName))
                    {
                        using (var sw = new StreamWriter(fileStream))
                        {
                            _firstStartTime = DateTime.Now;
                            sw.WriteLine(_firstStartTime.ToString(dateFormat));
                        }
                    }
                    return ShowSerialWindow(alwaysShow, parentWin);
                }

                var textRegs = string.Empty;

                if (!alwaysShow)
                {
                    // Unlike in IsRegistred, this read has no try, so an I/O error or an empty
                    // file reaches the caller.
                    using (var fileStream = stf.OpenFile(ParamsFileName, FileMode.Open, FileAccess.Read))
                    {
                        using (var sr = new StreamReader(fileStream))
                        {
                            var dateStr = sr.ReadLine();
                            dateStr = dateStr.Split(' ')[0];
                            try
                            {
                                _firstStartTime = DateTime.ParseExact(dateStr, dateFormat, null);
                            }
                            catch
                            {
                                _firstStartTime = DateTime.Now.AddDays(-14);
                            }
                            textRegs = sr.ReadLine();
                            
                        }
                    }
                }

                // When alwaysShow is true, textRegs is still empty here, so this branch always
                // opens the dialog.
                if (string.IsNullOrEmpty(textRegs) || textRegs.Length < 120)
                {
                    return ShowSerialWindow(alwaysShow, parentWin);
                }

                if (!SignHelper.CheckSignature(textRegs))
                {
                    return ShowSerialWindow(alwaysShow, parentWin);
                }
            }

            return true;
        }
        /// <summary>
        /// Builds the dialog, sizes it to the owner if one is given, and shows it modally.
        /// </summary>
        private static bool ShowSerialWindow(bool show, Window parentWin)
        {
            var win = new SerialCheck();
            // At the start no window is shown yet to own the dialog: it keeps its own size, on
            // the screen's centre.
            if (parentWin != null)
            {
                win.Owner = parentWin;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.Width = parentWin.ActualWidth;
                win.Height = parentWin.ActualHeight;
            }

            double daysCount;

            // True means the dialog was opened on request, so the trial controls and rect are
            // hidden. Otherwise they are shown, and the days label depends on the time left.
            if (show)
            {
                win.btnContinueTrial.Visibility = Visibility.Hidden;
                win.tbDayCount.Visibility = Visibility.Hidden;
                win.tbDayCountLabel.Visibility = Visibility.Hidden;
                win.rect.Visibility = Visibility.Hidden;
            }
            else
            {
              
                win.btnContinueTrial.Visibility = Visibility.Visible;
                win.tbDayCount.Visibility = Visibility.Visible;
                // Same calculation as in the constructor, based on the _firstStartTime set just
                // before this call.
                daysCount = 14 - (DateTime.Now - _firstStartTime).TotalDays;
                if (daysCount > 0)
                {
                    win.tbDayCountLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    win.tbDayCountLabel.Visibility = Visibility.Collapsed;
                }
                win.rect.Visibility = Visibility.Visible;


            }


            var res = win.ShowDialog();
            // ShowDialog returns a nullable bool; null counts as false.
            return res != null && (bool) res;
        }
        private void RunAbout_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the about page in the default browser through the shell.
            System.Diagnostics.Process.Start("http://www.vendor.example/");
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            // Opens the purchase address kept on MainView.
            System.Diagnostics.Process.Start(Editor.Controls.Wpf.MainView.BuyUrl);
        }

        private void runBuy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(Editor.Controls.Wpf.MainView.BuyUrl);
        }

        private void Register_Click(object sender, RoutedEventArgs e)
        {
            var serial = txtSerial.Text;

            // The trailing space is kept in the stored serial, so the saved value matches the
            // string that CheckSignature accepted here.
            if (!serial.EndsWith(" "))
            {
                serial = serial + " ";
            }

            // The server is contacted only for serials that pass the local signature check.
            if (!SignHelper.CheckSignature(serial))
            {
                ErrorWindow.ShowStaticError(Editor.Controls.Wpf.Resources.LocalizedStrings.MsgErrorSerial, Application.Current.MainWindow);
                return;
            }

            // Any exception from the server step is logged and the dialog stays open without
            // saving.
            try
            {
                if (!RegisterKeyOnServer())
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                BugReporter.Log(ex);
                return;
                
            }

            // Overwrites the file: the date line restarts at now and the serial goes on the second
            // line, the layout that IsRegistred and CheckSerial read back.
            using (var stf = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                using (var fileStream = stf.CreateFile(ParamsFileName))
                {
                    using (var sw = new StreamWriter(fileStream))
                    {
                        _firstStartTime = DateTime.Now;
                        sw.WriteLine(_firstStartTime.ToString(dateFormat));
                        sw.WriteLine(serial);
                    }
                }
            }
            // A true DialogResult makes ShowSerialWindow, and so CheckSerial, return true.
            DialogResult = true;
            Close();
        }
        /// <summary>
        /// Returns true if the server accepts the key. If the server does not know the user, it
        /// registers the e-mail as a new user and sends the key once more. Each failure path shows
        /// an error window and returns false.
        /// </summary>
        private bool RegisterKeyOnServer()
        {
            var email = txtMail.Text;
            // Spaces are stripped only for the server; the serial that is checked and stored
            // locally keeps them.
            var key = txtSerial.Text.Replace(" ", "");
          
            // Only ru-RU maps to ru; every other culture is sent as en.
            var culture = System.Globalization.CultureInfo.CurrentCulture.Name;
            if (culture == "ru-RU")
                culture = "ru";
            else
                culture = "en";

            var resKey = ServerInteraction.ServerInteractionModule.Instance.BeginInvokeRegisterKeyOnServer(key, email);
            if (resKey == ServerInteraction.StatusRegisterKeyResult.RegisterSuccess)
            {
                return true;
            }
            if (resKey == ServerInteraction.StatusRegisterKeyResult.UnknownUser)
            {
                // The e-mail and language are the only user data sent.
                var resUser = ServerInteraction.ServerInteractionModule.Instance.BeginEnvokeRegisterUser(email, culture);
                switch (resUser)
                {
                    case ServerInteraction.RegisterUserResult.ExistentName:
                        ErrorWindow.ShowStaticError(Editor.Controls.Wpf.Resources.LocalizedStrings.MsgExistName, Application.Current.MainWindow);
                        break;
                    case ServerInteraction.RegisterUserResult.ExistentMail:
                        ErrorWindow.ShowStaticError(Editor.Controls.Wpf.Resources.LocalizedStrings.MsgExistMail, Application.Current.MainWindow);
                        break;
                    case ServerInteraction.RegisterUserResult.TimeoutExpired:
                        ErrorWindow.ShowStaticError(Editor.Controls.Wpf.Resources.LocalizedStrings.MsgTimeout, Application.Current.MainWindow);
                        break;
                            // Success shows no message; the key is sent again below.
                            case ServerInteraction.RegisterUserResult.RegisterSuccess:
                            break;
                        default:
                        ErrorWindow.ShowStaticError(Editor.Controls.Wpf.Resources.LocalizedStrings.MsgRegisterError, Application.Current.MainWindow);
                        break;
                }
             if (resUser == ServerInteraction.RegisterUserResult.RegisterSuccess)
                {
                    resKey = ServerInteraction.ServerInteractionModule.Instance.BeginInvokeRegisterKeyOnServer(key, email);
                if (resKey == ServerInteraction.StatusRegisterKeyResult.RegisterSuccess)
                {
                    // The e-mail is saved as both the last user name and the last mail, so the
                    // next dialog fills both mail boxes with it.
                    SettingsProject.Instance.LastUserName = email;
                    SettingsProject.Instance.LastUserMail = email;
                SettingsProject.Save();
                    return true;
                }
            }
        }

            // Reached for any key result except success. Results not listed, such as UnknownUser
            // after a failed user registration, add no message here.
            switch (resKey)
            {
                case ServerInteraction.StatusRegisterKeyResult.UnknownKey:
                    ErrorWindow.ShowStaticError(Editor.Controls.Wpf.Resources.LocalizedStrings.MsgUnknownKey, Application.Current.MainWindow);
                    break;
                case ServerInteraction.StatusRegisterKeyResult.ReservedKey:
                    ErrorWindow.ShowStaticError(Editor.Controls.Wpf.Resources.LocalizedStrings.MsgReservedKey, Application.Current.MainWindow);
                    break;
                case ServerInteraction.StatusRegisterKeyResult.ExhaustedKey:
                    ErrorWindow.ShowStaticError(Editor.Controls.Wpf.Resources.LocalizedStrings.MsgExhaustedKey, Application.Current.MainWindow);
                    break;
            }
            return false;
        }

        /// <summary>
        /// True lets the editor start in trial mode; the button is disabled once the trial has run
        /// out.
        /// </summary>
        private void ContinueTrial_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // False makes CheckSerial return false.
            DialogResult = false;
            Close();
        }

        private void txtSerial_TextChanged(object sender, TextChangedEventArgs e)
        {
            DisableRegisterButton();
        }

        /// <summary>
        /// Both disables and enables Register. The button is on only with a non-empty serial, a
        /// non-blank e-mail, and two e-mail boxes that are equal under a current-culture
        /// comparison.
        /// </summary>
        private void DisableRegisterButton()
        {
            var b = txtFirsMail.Text.Equals(txtMail.Text, StringComparison.CurrentCulture);

            // Mismatched e-mail boxes both turn red.
            if (!b)
            {
                txtFirsMail.Foreground = Brushes.Red;
                txtMail.Foreground = Brushes.Red;
            }
            else
            {
                txtFirsMail.Foreground = Brushes.Black;
                txtMail.Foreground = Brushes.Black;
            }

            // An empty serial hides the e-mail fields and shows Continue Trial; typing a serial
            // swaps them.
            if (string.IsNullOrEmpty(txtSerial.Text))
            {
                txtFirsMail.Visibility = Visibility.Collapsed;
                txtMail.Visibility = Visibility.Collapsed;
                lblFirstMail.Visibility = Visibility.Collapsed;
                lblMail.Visibility = Visibility.Collapsed;
                txtBottom.Visibility = Visibility.Collapsed;
                btnContinueTrial.Visibility = Visibility.Visible;
            }
            else
            {
                txtFirsMail.Visibility = Visibility.Visible;
                txtMail.Visibility = Visibility.Visible;
                lblFirstMail.Visibility = Visibility.Visible;
                lblMail.Visibility = Visibility.Visible;
                txtBottom.Visibility = Visibility.Visible;
                btnContinueTrial.Visibility = Visibility.Collapsed;
            }

            if ((string.IsNullOrEmpty(txtSerial.Text)) || (string.IsNullOrEmpty(txtMail.Text.Trim()))
                 || (!b))
            {
                btnRegister.IsEnabled = false;
            }
            else
            {
                btnRegister.IsEnabled = true;
            }
        }

        private void imgClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Closes without setting DialogResult, which ShowSerialWindow counts as false.
            Close();
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same purchase address as btnBuy_Click.
            System.Diagnostics.Process.Start(Editor.Controls.Wpf.MainView.BuyUrl);
        }
    }
}
