/*
 * A WPF control that switches between a login panel and a services panel, driven by a ServiceData
 * view model, and keeps the last credentials in the SettingsProject singleton. The constructor
 * sets up the API dialog helper, creates the view model, makes it the DataContext, subscribes to
 * its PropertyChanged events and then restores the saved login. Changes to credential properties
 * are written back to settings, while IsOpenService and IsNeedGetServiceList run static commands
 * on ServiceControlContent. The exit button clears the view model and refills it from settings.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Calmeno.Api;
using Calmeno.Editor.ViewModel.Service;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.Commands;
using Calmeno.Editor.Controls.Service;
using Calmeno.Log;

namespace Calmeno.Editor.Controls.Wpf.Service
{
    /// <summary>
    /// Interaction logic for ServicesControl.xaml
    /// </summary>
    public partial class ServicesControl : UserControl
    {
        #region members
        /// <summary>
        /// Gates only the HashPassword branch of the change handler; LoadPass sets it to false.
        /// </summary>
        private bool _isChangeHashPassword = true;

        private ServiceData _serviceData;

        public ServiceData CurrentServiceData
        {
            get
            { return _serviceData; }
        }

        /// <summary>
        /// Return name, that is logged
        /// </summary>
        public string UserName
        {
            get
            {
                if (_serviceData != null)
                {
                    return _serviceData.UserName;
                }
                
                // Returned whenever _serviceData is null, which is the case in design mode because
                // the constructor returns before creating it.
                return "no";
            }
        }

        private bool firstLoad = true;

        #endregion
        #region constructor
        public ServicesControl()
        {
            InitializeComponent();
            // In the designer only the visual tree is built; the API helper, view model and
            // settings are not touched.
            if (System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime)
            {
                return;
            }
            ApiHelper.Initialize(new ShowServiceDialog());
            
            _serviceData = new ServiceData(Dispatcher);
            DataContext = _serviceData;
            _serviceData.PropertyChanged += _serviceData_PropertyChanged;

            // Runs last, after the DataContext and the change handler are in place.
            LoadPass();
        }

        void _serviceData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // HashPassword saves only when the flag allows it and the hash is non-empty, whereas
            // UserName, Login and Password save on every change.
            if (e.PropertyName == "HashPassword" && _isChangeHashPassword && this._serviceData.HashPassword != "")
            {
                SaveUserData();
            }

            if (e.PropertyName == "UserName" )
            {
                SaveUserData();
            }

            if (e.PropertyName == "Login")
            {
                SaveUserData();
            }

            if (e.PropertyName == "Password")
            {
                SaveUserData();
            }



            // Open shows the content and the exit button and hides login; closed does the reverse,
            // so only one panel is visible at a time.
            if (e.PropertyName == "IsOpenService")
            {
                if (this._serviceData.IsOpenService)
                {
                    this.servContent.Visibility = System.Windows.Visibility.Visible;
                    this.loginControl.Visibility = System.Windows.Visibility.Collapsed;
                    this.btnExit.Visibility = System.Windows.Visibility.Visible;
                    // Service types are requested each time the service becomes open, with a null
                    // command parameter.
                    ServiceControlContent._getServiceTypes.Execute(null);
                }
                else
                {
                    this.servContent.Visibility = System.Windows.Visibility.Collapsed;
                    this.loginControl.Visibility = System.Windows.Visibility.Visible;
                    this.btnExit.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            if (e.PropertyName == "IsNeedGetServiceList")
            {
                // A service list request is ignored while the service is closed.
                if (this._serviceData.IsOpenService)
                {
                    ServiceControlContent._getServices.Execute(null);
                }
            }
        }

        /// <summary>
        /// Each value is stored only when non-empty, so a blank field never overwrites a stored
        /// one; Save runs even if nothing was assigned.
        /// </summary>
        public void SaveUserData()
        {
            if (!String.IsNullOrEmpty(_serviceData.HashPassword))
            {
                Calmeno.Log.SettingsProject.Instance.LastUserPwdHash = _serviceData.HashPassword;
            }
            // The plain password is kept only when the SavePwd setting is on.
            if (!String.IsNullOrEmpty(_serviceData.Password) && Calmeno.Log.SettingsProject.Instance.SavePwd)
            {
                Calmeno.Log.SettingsProject.Instance.LastUserPwd = _serviceData.Password;
                
            }

            if (!string.IsNullOrEmpty(_serviceData.UserName))
            {
                Calmeno.Log.SettingsProject.Instance.LastUserName= _serviceData.UserName;
            }

            // Login also writes LastUserName and comes second, so with UserName "a" and Login "b"
            // the stored name is "b".
            if (!string.IsNullOrEmpty(_serviceData.Login))
            {
                Calmeno.Log.SettingsProject.Instance.LastUserName = _serviceData.Login;
            }
            Calmeno.Log.SettingsProject.Save();
        }

        /// <summary>
        /// Loads last password and login
        /// </summary>
        private void LoadPass()
        {
            _isChangeHashPassword = false;

            

            string login = SettingsProject.Instance.LastUserName;
            string passwd = SettingsProject.Instance.LastUserPwd;

            

            loginControl.TextBoxLogin.Text = login;

            // Without SavePwd only the login field is filled and no automatic login is attempted.
            if(SettingsProject.Instance.SavePwd)
            {
                loginControl.TextBoxPasword.Password = passwd;
                loginControl.DoLogin();
            }
            


        }


        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Read before Clear so the stored values can be put back afterwards.
            string login = SettingsProject.Instance.LastUserName;
            string passwd = SettingsProject.Instance.LastUserPwd;
            
            _serviceData.Clear(); 
            _serviceData.Password = passwd;
            _serviceData.Login = login;

            loginControl.TextBoxPasword.Password = passwd;
            loginControl.TextBoxLogin.Text = login;
   

        }

        /// <summary>
        /// firstLoad becomes false only on a Loaded event where both the hash and the login are
        /// non-empty.
        /// </summary>
        private void ServiceControlContent_Loaded(object sender, RoutedEventArgs e)
        {
            if (firstLoad)
            {
                if (this._serviceData != null)
                {
                    if (!String.IsNullOrEmpty(_serviceData.HashPassword) &&
                        !String.IsNullOrEmpty(_serviceData.Login))
                    {
                        this.firstLoad = false;
                    }
                }
            }
        }
    }
}
