/*
 * Login panel that copies the typed login and password into the current service data and the
 * project settings. It keeps the save-password checkbox enabled while either field has text, and
 * starts a login through a GetUserInfo command built from both fields. The password is written to
 * settings only while SavePwd is true; otherwise the stored value is cleared to an empty string.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calmeno.Log;
using Calmeno.Editor.Controls.Wpf;
using System.Diagnostics;
using Calmeno.Editor.Commands.Service;
using Calmeno.Editor.ViewModel.Service;
using Calmeno.Editor.Commands;
using System.ComponentModel;
using System.Globalization;

namespace Calmeno.Editor.Controls.Wpf.Service
{
	public partial class LoginControl : UserControl
	{
        public LoginControl()
		{
			this.InitializeComponent();
            // If this raises the Checked handler, the value already equals SavePwd, so that
            // handler neither changes nor saves the settings.
            CheckBoxSavePass.IsChecked = SettingsProject.Instance.SavePwd;
            _currentServiceData = null;

            this.Loaded += new RoutedEventHandler(LoginControl_Loaded);
		}

        ServiceData _currentServiceData;

        /// <summary>
        /// Assigning Password raises PasswordChanged, which writes the same value back into
        /// CurrentServiceData and refreshes LastUserPwd.
        /// </summary>
        public void SetPass()
        {
            TextBoxPasword.Password = ServiceData.CurrentServiceData.Password;
        }

        private void TextBoxPasword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ServiceData.CurrentServiceData.Password = TextBoxPasword.Password;
            // The checkbox is disabled only when both fields are empty; for example, login "a"
            // with an empty password keeps it enabled.
            if ((TextBoxLogin.Text == "") && (ServiceData.CurrentServiceData.Password == ""))
            {
                CheckBoxSavePass.IsEnabled = false;
            }
            else if (CheckBoxSavePass.IsEnabled == false)
            {
                CheckBoxSavePass.IsEnabled = true;
            }

            // Runs on every password change, so with SavePwd false the stored password is reset to
            // an empty string each time.
            SettingsProject.Instance.LastUserPwd = SettingsProject.Instance.SavePwd ? TextBoxPasword.Password : "";
        }

        private void TextBoxLogin_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((TextBoxLogin.Text == "") && (ServiceData.CurrentServiceData.Password == ""))
            {
                CheckBoxSavePass.IsEnabled = false;
            }
            else if (CheckBoxSavePass.IsEnabled == false)
            {
                CheckBoxSavePass.IsEnabled = true;
            }

            SettingsProject.Instance.LastUserName = TextBoxLogin.Text;
        }

        private void LoginControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The password box is filled only when current service data exists at load time.
            if (ServiceData.CurrentServiceData != null)
                SetPass();
        }

        public void AutoPassLoad()
        {
            // Runs whatever command is attached to the Connect button, with a null parameter,
            // instead of calling DoLogin directly.
            this.ButtonConnect.Command.Execute(null);
        }

        public PasswordBox PasswordTextBox
        {
            get
            {
                return TextBoxPasword;
            }
        }

        private void Run_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the exact culture name "ru-RU" gets the Russian registration page; every other
            // culture gets the English one.
            if (CultureInfo.CurrentCulture.Name == "ru-RU")
            {
                Process.Start("http://registration.example/register.php?&lang=ru");
            }
            else
            {
                Process.Start("http://registration.example/register.php?&lang=en");
            }
        }

        private void CheckBoxSavePass_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable for three-state checkboxes, so a null state is ignored.
            // Settings are written and saved only when the value actually differs from SavePwd.
            if (CheckBoxSavePass.IsChecked != null)
            {
                if (SettingsProject.Instance.SavePwd != CheckBoxSavePass.IsChecked.Value)
                {
                    SettingsProject.Instance.SavePwd = CheckBoxSavePass.IsChecked.Value;
                    SettingsProject.Instance.LastUserPwd = SettingsProject.Instance.SavePwd ? TextBoxPasword.Password : "";
                    SettingsProject.Save();
                }
            }
        }

        public void DoLogin()
        {
            // A new command is built on each call, and the login and password are read from the
            // controls at that moment.
            GetUserInfo command = new GetUserInfo();
            command.ServiceData.Login = TextBoxLogin.Text;
            command.ServiceData.Password = TextBoxPasword.Password;
            command.Execute(null);
        }

        private void ButtonConnect_Click(object sender, RoutedEventArgs e)
        {
            DoLogin();
        }
    }
}
