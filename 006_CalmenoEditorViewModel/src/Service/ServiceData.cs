using System;
using System.Net;
using System.Windows.Threading;
using Calmeno.Editor.ViewModel.Properties;

namespace Calmeno.Editor.ViewModel.Service
{
    /// <summary>
    /// The session with the online-services server: the login, the session cookie, the service types
    /// with the user's services, and the state of the request in progress. The services panel creates
    /// it with its Dispatcher, and it becomes CurrentServiceData, which the Service commands work on;
    /// their answers are applied on that Dispatcher.
    /// </summary>
    public class ServiceData : ModelBase
    {
        private static ServiceData _currentServiceData;

        public static event EventHandler CurrentServiceDataChanged;

        /// <summary>
        /// Raised by RefreshServiceData once the service lists have changed.
        /// </summary>
        public static event EventHandler RefreshServiceChanged;

        /// <summary>
        /// Raised with the edited Service as sender when its edit dialog closes.
        /// </summary>
        public static event EventHandler AfterCloseEditDialogService;

        public static ServiceData CurrentServiceData
        {
            get { return _currentServiceData; }
            private set
            {
                _currentServiceData = value;
                if (CurrentServiceDataChanged != null)
                    CurrentServiceDataChanged(value, EventArgs.Empty);
            }
        }

        public ServiceData(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
            ServiceTypes = new ServiceTypesList();
            Clear();
            CurrentServiceData = this;
        }

        public Dispatcher Dispatcher { get; private set; }

        public CookieContainer Cookie { get; set; }

        public ServiceTypesList ServiceTypes { get; private set; }

        /// <summary>
        /// The service whose form is open (filled by GetEditServiceForm, sent by EditService).
        /// </summary>
        public Service CurrentService { get; set; }

        /// <summary>
        /// Appended to the password before it is hashed for the server.
        /// </summary>
        public string PassConst
        {
            get { return "calmeno"; }
        }

        public string ServerUser { get { return Settings.Default.ServicesServer; } }
        public string ServerServices { get { return Settings.Default.ServicesServer; } }
        public string ServerDirectories { get { return Settings.Default.ServicesServer; } }
        public string ServerCreateService { get { return Settings.Default.ServicesServer; } }
        public string ServerCreateServiceForms { get { return Settings.Default.ServicesServer; } }
        public string ServerEditService { get { return Settings.Default.ServicesServer; } }
        public string ServerEditServiceForm { get { return Settings.Default.ServicesServer; } }

        private string _login;
        public string Login
        {
            get { return _login; }
            set
            {
                _login = value;
                OnPropertyChanged("Login");
            }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        private string _hashPassword;
        public string HashPassword
        {
            get { return _hashPassword; }
            set
            {
                _hashPassword = value;
                OnPropertyChanged("HashPassword");
            }
        }

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                OnPropertyChanged("UserName");
            }
        }

        public string Language { get; set; }

        private bool _isOpenService;
        public bool IsOpenService
        {
            get { return _isOpenService; }
            set
            {
                _isOpenService = value;
                OnPropertyChanged("IsOpenService");
            }
        }

        private bool _isNeedGetServiceList;
        /// <summary>
        /// Set once the service types have arrived; the services panel then asks for the services.
        /// </summary>
        public bool IsNeedGetServiceList
        {
            get { return _isNeedGetServiceList; }
            set
            {
                _isNeedGetServiceList = value;
                OnPropertyChanged("IsNeedGetServiceList");
            }
        }

        private bool _isRequestCompleted;
        public bool IsRequestCompleted
        {
            get { return _isRequestCompleted; }
            set
            {
                _isRequestCompleted = value;
                OnPropertyChanged("IsRequestCompleted");
            }
        }

        public bool IsShowFormService { get; set; }
        public bool IsCloseFormService { get; set; }

        private string _errorString;
        public string ErrorString
        {
            get { return _errorString; }
            set
            {
                _errorString = value;
                OnPropertyChanged("ErrorString");
            }
        }

        public void RefreshServiceData()
        {
            if (RefreshServiceChanged != null)
                RefreshServiceChanged(this, EventArgs.Empty);
        }

        public void SetEventCloseEditDialogService(Service service)
        {
            if (AfterCloseEditDialogService != null)
                AfterCloseEditDialogService(service, EventArgs.Empty);
        }

        /// <summary>
        /// Logs out: forgets the user, the session and the lists.
        /// </summary>
        public void Clear()
        {
            Cookie = new CookieContainer();
            ServiceTypes.Clear();
            CurrentService = null;
            Login = "";
            Password = "";
            HashPassword = "";
            UserName = "";
            ErrorString = "";
            IsRequestCompleted = true;
            IsOpenService = false;
            RefreshServiceData();
        }
    }
}
