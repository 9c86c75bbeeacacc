/*
 * A WPF dialog that registers a new user by email address. The user types the address twice, and
 * the Register button is enabled only when both entries match and contain "@". On Register, the
 * window hides itself and calls the server module, which returns a RegisterUserResult that picks
 * the message shown. On success the window closes and the address is saved to the project
 * settings; on any other result an error is shown and the window reappears for another try.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Calmeno.Editor.Controls.Wpf.Resources;
using Calmeno.Log;

namespace Calmeno.Editor.ServerInteraction
{
    /// <summary>
    /// Interaction logic for AddUserWindow.xaml
    /// </summary>
    public partial class AddUserWindow : Window
    {
        public AddUserWindow()
        {
            InitializeComponent();

            Title = LocalizedStrings.Title_AddNewUser;
        }

        /// <summary>
        /// Hides the inherited Window.Language with a plain culture string that only the register
        /// handler reads.
        /// </summary>
        public new string Language { get; set; }

        private void btnChancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            string inputedMail = txtMail.Text;

            // "ru-RU" maps to "ru"; any other value, null included, maps to "en".
            var lang = Language == "ru-RU" ? "ru" : "en";

            if (string.IsNullOrEmpty(inputedMail))
            {
                ErrorWindow.ShowStaticError(LocalizedStrings.MsgEmptyRecord, Application.Current.MainWindow);
                return;
            }
            // Hidden while the call runs; every failure branch makes it visible again so the user
            // can correct the address.
            Visibility = Visibility.Hidden;

            var actionResult = ServerInteractionModule.Instance.BeginEnvokeRegisterUser(inputedMail, lang);
            switch (actionResult)
            {
                case RegisterUserResult.RegisterSuccess:
                    // The address is stored as LastUserMail and persisted only on this success
                    // path.
                    Close();
                    ErrorWindow.ShowStaticMessage(LocalizedStrings.MsgRegisterSuccess, Application.Current.MainWindow);
                    
                    SettingsProject.Instance.LastUserMail = inputedMail;
                    SettingsProject.Save();
                    break;
                case RegisterUserResult.ExistentName:
                    ErrorWindow.ShowStaticError(LocalizedStrings.MsgRegisterErrorExistName, Application.Current.MainWindow);
                    Visibility = Visibility.Visible;
                    break;
                case RegisterUserResult.ExistentMail:
                    ErrorWindow.ShowStaticError(LocalizedStrings.MsgRegisterErrorExistMail, Application.Current.MainWindow);
                    Visibility = Visibility.Visible;
                    break;

                case RegisterUserResult.TimeoutExpired:
                    ErrorWindow.ShowStaticError(LocalizedStrings.MsgTimeout, Application.Current.MainWindow);
                    Visibility = Visibility.Visible;
                    break;

                // Any result without its own case, such as a general failure, lands here with a
                // generic registration error.
                default:
                    ErrorWindow.ShowStaticError(LocalizedStrings.MsgRegisterError, Application.Current.MainWindow);
                    Visibility = Visibility.Visible;
                    break;
            }
        }

        private void txtMail_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtMail.Text))
            {
                btnRegister.IsEnabled = false;
            }
            else
            {
                btnRegister.IsEnabled = true;
            }



            // The enabled state set above is always replaced below. The button ends up enabled
            // only when the text contains "@" and exactly equals the second field, case included:
            // "a@b" twice turns both fields black, while "a@b" against "A@b" turns them red.
            bool containMailChar = txtMail.Text.IndexOf("@") != -1;
            if (txtMail.Text.Equals(txtMailSecond.Text))
            {
                if (containMailChar)
                {
                    txtMail.Foreground = Brushes.Black;
                    txtMailSecond.Foreground = Brushes.Black;

                    btnRegister.IsEnabled = true;

                    return;
                }
            }

            txtMail.Foreground = Brushes.Red;
            txtMailSecond.Foreground = Brushes.Red;
            btnRegister.IsEnabled = false;
        }
    }
}
