/*
 * Drives an embedded web browser through logging in to a site and posting the project and video
 * files through its add-video form, showing a wait screen until the upload appears. Each page load
 * goes to WbAddFilesLoadCompleted, which reduces the URL path to a known key. It compares that key
 * with LastLoadedPage to choose between filling the login form, asking for credentials, moving on
 * to the upload page or restarting at the login page. LastLoadedPage and the logout flag carry
 * state between loads. After the form is submitted, a DispatcherTimer polls the page until the
 * uploaded file shows up.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using Calmeno.Editor.Controls.Wpf.Resources;
using Calmeno.Editor.Properties;
using Calmeno.Editor.ServerInteraction;
using Calmeno.Log;
using System.Text;
using HTMLDocument = mshtml.HTMLDocument;
using HTMLFormElementClass = mshtml.HTMLFormElement;
using HTMLInputElement = mshtml.HTMLInputElement;

namespace Calmeno.Editor.uploading
{
    /// <summary>
    /// Логика взаимодействия для BrowserWindow.xaml
    /// </summary>
    public partial class BrowserWindow : Window
    {
        /// <summary>
        /// Path fragments compared against the loaded page's path. /user and /node/add/video are
        /// matched as substrings; the rest match only as whole paths in the switch of
        /// WbAddFilesLoadCompleted.
        /// </summary>
        private const string userConst = "/user";
        private const string videoConst = "/node/add/video";
        private const string logoutEnConst = "/en/logout";
        private const string logoutRuConst = "/ru/logout";
        private const string logoutConst = "/logout";
        private const string baseEnConst = "/en";
        private const string baseRuConst = "/ru";
        /// <summary>
        /// Polls the upload page after the add-video form is submitted. ParseAddFilesPage starts
        /// it, and TimerTick or ClearBrowserWindow stops it.
        /// </summary>
        private readonly DispatcherTimer _timer;
        /// <summary>
        /// Set after the first logout, so an already signed-in session is logged out only once per
        /// window and the next signed-in account page leads straight to the upload page.
        /// </summary>
        private bool logout;

        public BrowserWindow()
        {
            InitializeComponent();
            _timer = new DispatcherTimer();
            _timer.Tick += TimerTick;
            // Navigation starts here; from then on, load-completed events drive the whole flow.
            GoToAccountPage();
        }

        public string UserLogin { get; set; }
        public string UserPwd { get; set; }
        public string UserPwdHash { get; set; }
        public string PathAVCFile { get; set; }
        public string PathVideoFile { get; set; }
        public string ProjectName { get; set; }

        /// <summary>
        /// Normalized path of the previous page load, or an empty string to make the next load
        /// count as new. Comparing it with the next path separates a repeat load of the same page,
        /// such as a login that returned to the login form, from a move to another page.
        /// </summary>
        public string LastLoadedPage { get; set; }

        public void SetBackGround(VisualBrush brush)
        {
            grdBrowser.Background = brush;
        }

        private void WbAddFilesLoadCompleted(object sender, NavigationEventArgs e)
        {
            // AbsolutePath drops the host and query. For example, a load of .../en/user/login?x=1
            // yields /en/user/login, which contains /user and is reduced to that key below. Paths
            // matching neither fragment are kept whole, so /en still matches baseEnConst.
            var path = wbAddFiles.Source.AbsolutePath;
            if (path.IndexOf(userConst) != -1)
            {
                path = userConst;
            }
            else if (path.IndexOf(videoConst) != -1)
            {
                path = videoConst;
            }
            var newPage = path;

            // Same page loaded again. If the login field is gone, the login succeeded and a repeat
            // of the account page moves on to the upload form. If it is still there, the login
            // failed and the user is asked for credentials, restarting at the account page only
            // when the dialog is accepted. A repeated upload page with no login field falls
            // through and is parsed again.
            if (LastLoadedPage.Equals(newPage))
            {
                if (CheckResult())
                {
                    if (LastLoadedPage.Equals(userConst, StringComparison.InvariantCultureIgnoreCase))
                    {
                        GoToLoadFilesPage();
                        return;
                    }
                }
                else
                {
                    if (ShowAutorizationForm())
                    {
                        GoToAccountPage();
                    }
                    return;
                }
            }

            // Unmatched paths only update LastLoadedPage and trigger nothing.
            LastLoadedPage = newPage;
            switch (LastLoadedPage)
            {
                case userConst:
                    {
                        ParseAccountPage();
                        break;
                    }
                case videoConst:
                    {
                        ParseAddFilesPage();
                        break;
                    }
                // The root, language roots and logout pages, where the site lands after LogOut,
                // send the browser back to the login page, which clears LastLoadedPage.
                case "/":
                case logoutConst:
                case logoutEnConst:
                case baseEnConst:
                case baseRuConst:
                case logoutRuConst:
                    {
                        GoToAccountPage();
                        break;
                    }
            }
        }

        /// <summary>
        ///  Проверка, что пользователю разрешено грузить проекты
        /// </summary>
        private bool CheckUserStatus()
        {
            // Without stored credentials no server check is made, and the caller goes on to submit
            // the form as it is.
            if (string.IsNullOrEmpty(UserLogin) || string.IsNullOrEmpty(UserPwd))
            {
                return true;
            }

            // The server is asked with the password hash, not the plain password; only Activated
            // and TrialPeriodPlus allow the upload.
            StatusUserResult result = ServerInteractionModule.Instance.BeginEnvokeGetUserStatus(UserLogin, UserPwdHash);
            switch (result)
            {
                case StatusUserResult.Activated:
                case StatusUserResult.TrialPeriodPlus:
                    return true;
            }
            switch (result)
            {
                case StatusUserResult.UnknownUser:
                    ErrorWindow.ShowStaticError(LocalizedStrings.MsgUnknownUser, Application.Current.MainWindow);
                    break;
                case StatusUserResult.WrongInfo:
                    ErrorWindow.ShowStaticError(LocalizedStrings.MsgWrongInfo, Application.Current.MainWindow);
                    break;
                case StatusUserResult.TimeoutExpired:
                    ErrorWindow.ShowStaticError(LocalizedStrings.MsgTimeout, Application.Current.MainWindow);
                    break;
                default:
                    ErrorWindow.ShowStaticError(LocalizedStrings.MsgNoActivatedUser, Application.Current.MainWindow);
                    break;
            }
            // RetryGoToAccountPage sets LastLoadedPage to /user. When the login page loads again
            // it therefore counts as a repeat with the login field present, and
            // WbAddFilesLoadCompleted opens the credentials dialog instead of refilling the form.
            RetryGoToAccountPage();

            wbAddFiles.Navigate(Settings.Default.UrlUserLoginForm,
                                "",
                                null,
                                "User-Agent:CalmenoEditor" + Environment.NewLine);
            // False tells ParseAccountPage not to fill and submit the login form.
            return false;
        }

        public void RetryGoToAccountPage()
        {
            try
            {
                LastLoadedPage = userConst;
                wbAddFiles.Navigate(Settings.Default.UrlUserLoginForm,
                                    "",
                                    null,
                                    "User-Agent:CalmenoEditor" + Environment.NewLine);
            }
            catch (Exception exception)
            {
                BugReporter.Log(exception);
            }
        }

        private bool ShowAutorizationForm()
        {
            // The close button and header are hidden while the modal dialog is open and restored
            // after it returns.
            btnClose.Visibility = Visibility.Hidden;
            txtHead.Visibility = Visibility.Hidden;

            var accountWindow = new AccountWindow();
            if (Owner != null)
            {
                accountWindow.Owner = Owner;
            }

            // The login is prefilled with the last saved user name; the password box starts empty.
            accountWindow.txtLogin.Text = SettingsProject.Instance.LastUserName;
            accountWindow.txtPwd.Password = string.Empty;
            bool? result = accountWindow.ShowDialog();
            btnClose.Visibility = Visibility.Visible;
            txtHead.Visibility = Visibility.Visible;

            // Cancelling or closing the dialog ends the whole upload: the browser is disposed and
            // the window closed.
            if (!result.HasValue || !result.Value)
            {
                ErrorWindow.ShowStaticMessage("Authorization error", this);
                ClearBrowserWindow();
                Close();
                return false;
            }
            UserLogin = accountWindow.txtLogin.Text;
            UserPwd = accountWindow.txtPwd.Password;
            // If the typed text equals the saved hash, it is taken as that hash and not hashed
            // again. Otherwise the UTF-8 bytes of the password are MD5-hashed. The resulting hash
            // is saved for next time.
            IsHashed = accountWindow.txtPwd.Password == SettingsProject.Instance.LastUserPwdHash;
            UserPwdHash = !IsHashed ? global::MD5Core.GetHashString(Encoding.GetEncoding("utf-8").GetBytes(accountWindow.txtPwd.Password)) : accountWindow.txtPwd.Password;

            if (UserLogin != null)
            {
                // A login containing '@' is stored as the last e-mail, any other as the last user
                // name.
                if (UserLogin.IndexOf('@') != -1)
                {
                    SettingsProject.Instance.LastUserMail = UserLogin;
                }
                else
                {
                    SettingsProject.Instance.LastUserName = UserLogin;
                }
            }
            SettingsProject.Instance.LastUserPwdHash = UserPwdHash;
            SettingsProject.Save();
            return true;
        }

        protected bool IsHashed { get; set; }

        /// <summary>
        /// Reports a successful login by the absence of the login field, an element named or with
        /// id name. Returns true only for an HTML document without that field, and false when no
        /// HTML document is loaded.
        /// </summary>
        public bool CheckResult()
        {
            if (wbAddFiles.Document is HTMLDocument)
            {
                var document = (HTMLDocument) wbAddFiles.Document;
                var element = document.all.item("name") as HTMLInputElement;
                return element == null;
            }
            return false;
        }

        private void LoginFormSubmit(object sender, EventArgs e)
        {
            // Invoke runs the post synchronously on the browser control's dispatcher. It passes
            // the proxy that raised the event, or null if the sender is something else.
            wbAddFiles.Dispatcher.Invoke(new PostDataHandler(PostLoginForm), sender as HtmlEventProxy);
        }

        private void AddVideoFormSubmit(object sender, EventArgs e)
        {
            wbAddFiles.Dispatcher.Invoke(new PostDataHandler(PostAddVideoForm), sender as HtmlEventProxy);
        }

        private void PostLoginForm(HtmlEventProxy obj)
        {
            if (obj == null)
            {
                return;
            }
            // A null proxy, or a target that is not a form, is ignored.
            var form = obj.HTMLElement as HTMLFormElementClass;
            if (form == null)
            {
                return;
            }

            // The form's fields are copied into a multipart post, and the credentials are added
            // before it is submitted through the browser. Detaching afterwards keeps the handler
            // from firing on later submits.
            var data = new FormToMultipartPostData(wbAddFiles, form);
            data.AddValue("name", UserLogin);
            data.AddValue("pass", UserPwd);
            data.Submit();
            obj.Detach();
        }

        private void PostAddVideoForm(HtmlEventProxy obj)
        {
            if (obj == null)
            {
                return;
            }
            var form = obj.HTMLElement as HTMLFormElementClass;
            if (form == null)
            {
                return;
            }

            var data = new FormToMultipartPostData(wbAddFiles, form);

            // The video and project files go under the form's upload field names, and the project
            // name fills the title.
            data.AddFile("files[field_videofile_0]", PathVideoFile);
            data.AddFile("files[field_avsfile_0]", PathAVCFile);
            data.AddValue("title", ProjectName);
            data.Submit();
            obj.Detach();
        }

        private void LogOut()
        {
            try
            {
                wbAddFiles.Navigate(Settings.Default.UrlLogout,
                                   "",
                                   null,
                                   "User-Agent: CalmenoEditor" + Environment.NewLine);
            }
            catch (Exception exception)
            {
                BugReporter.Log(exception);
            }
        }

        public void ParseAccountPage()
        {
            // The account page is already signed in. The first time, the session is logged out so
            // the login is redone with the given credentials; after that it goes on to the upload
            // page. LastLoadedPage is cleared so the next load is treated as new.
            if (CheckResult())
            {
                LastLoadedPage = string.Empty;
                if (!logout)
                {
                    LogOut();
                    logout = true;
                }
                else
                {
                    GoToLoadFilesPage();
                }
            }
            else
            {
                var doc = wbAddFiles.Document as HTMLDocument;
                if (doc != null)
                {
                    // The login form is present, so the user's status is checked first, then the
                    // name and password boxes are filled and the form submitted. The resulting
                    // page load reaches the repeat-page branch in WbAddFilesLoadCompleted.
                    var element = doc.all.item("user-login") as HTMLFormElementClass;
                    if (element != null)
                    {
                        if (!CheckUserStatus())
                        {
                            return;
                        }

                        var login = doc.getElementById("edit-name") as HTMLInputElement;
                        if (login != null)
                        {
                            login.value = UserLogin;
                        }
                        var pwd = doc.getElementById("edit-pass") as HTMLInputElement;
                        if (pwd != null)
                        {
                            pwd.value = UserPwd;
                        }
                        element.submit();
                    }
                }
            }
        }

        public void ParseAddFilesPage()
        {
            var doc = wbAddFiles.Document as HTMLDocument;
            if (doc == null)
            {
                return;
            }
            // Without the node-form form the upload cannot be posted, so only an error is shown
            // and the timer is not started.
            var element = doc.all.item("node-form") as HTMLFormElementClass;
            if (element == null)
            {
                ErrorWindow.ShowStaticError(LocalizedStrings.MsgErrorLoadForm, Application.Current.MainWindow);
                return;
            }
            panelProgress.Visibility = Visibility.Visible;
            // The onsubmit hook is attached before the click, so clicking the submit button routes
            // through AddVideoFormSubmit and posts the files.
            HtmlEventProxy.Create("onsubmit", element, AddVideoFormSubmit);
            var submit = doc.getElementById("edit-submit") as HTMLInputElement;
            if (submit != null)
            {
                submit.click();
            }
            // The wait before the first check grows with the size of the last multipart post:
            // under 1,000,000 bytes it is 3 seconds, under 10,000,000 bytes 10 seconds, otherwise
            // 20. For example, 4,500,000 bytes gives 10 seconds. The timer repeats at this
            // interval until TimerTick stops it.
            var waitSeconds = 20.0;
            if (FormToMultipartPostData.LastSendBytesCount < 1000000)
            {
                waitSeconds = 3;
            }
            else if (FormToMultipartPostData.LastSendBytesCount < 10000000)
            {
                waitSeconds = 10;
            }
            _timer.Interval = TimeSpan.FromSeconds(waitSeconds);
            _timer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            var doc = wbAddFiles.Document as HTMLDocument;
            if (doc != null)
            {
                // If the upload form has disappeared, the post is treated as failed: the error is
                // logged, a message is shown and the window is closed.
                var element = doc.all.item("node-form") as HTMLFormElementClass;
                if (element == null)
                {
                    var exception = new Exception("Error load file to web server");
                    BugReporter.Log(exception);
                    ErrorWindow.ShowStaticMessage("Error on file upload form", this);
                    ClearBrowserWindow();
                    Close();
                    return;
                }
            }

            if (doc != null)
            {
                // Until the video field's remove button appears, the tick returns and the timer
                // fires again.
                var element = doc.getElementById("edit-field-videofile-0-filefield-remove") as HTMLInputElement;
                if (element == null)
                {
                    return;
                }
            }

            // The upload is confirmed, or there is no HTML document to check. The browser is
            // revealed in place of the progress view and polling stops.
            grdBrowser.Background = Brushes.White;
            prgWait.Visibility = Visibility.Hidden;
            grdBrowser.Visibility = Visibility.Visible;
            _timer.Stop();
            wbAddFiles.Focus();
            wbAddFiles.UpdateLayout();
        }

        public void GoToAccountPage()
        {
            try
            {
                // Cleared so the login page's load is handled as a new page, and ParseAccountPage
                // fills and submits the form.
                LastLoadedPage = string.Empty;
                wbAddFiles.Navigate(Settings.Default.UrlUserLoginForm,
                                    "",
                                    null,
                                    "User-Agent:CalmenoEditor" + Environment.NewLine);
            }
            catch (Exception exception)
            {
                BugReporter.Log(exception);
            }
        }

        public void GoToLoadFilesPage()
        {
            try
            {
                wbAddFiles.Navigate(Settings.Default.UrlAddVideoForm,
                                    "",
                                    null,
                                    "User-Agent:CalmenoEditor" + Environment.NewLine);
            }
            catch (Exception exception)
            {
                BugReporter.Log(exception);
            }
        }

        /// <summary>
        /// Both unloading and ClearBrowserWindow stop the timer before disposing the browser, so no
        /// later tick reads the disposed control.
        /// </summary>
        private void WindowUnloaded(object sender, RoutedEventArgs e)
        {
            _timer.Stop();
            wbAddFiles.Dispose();
        }

        private void BtnChancelClick(object sender, RoutedEventArgs e)
        {
            // Closes only when the user confirms; a null or false answer keeps the upload running.
            bool? result = ErrorWindow.ShowStaticInfo(LocalizedStrings.MsgYouAreFileLoadChancel, Application.Current.MainWindow);
            if (!result.HasValue || !result.Value)
            {
                return;
            }
            ClearBrowserWindow();
            Close();
        }

        private void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            ClearBrowserWindow();
            Close();
        }

        private void ClearBrowserWindow()
        {
            _timer.Stop();
            wbAddFiles.Dispose();
        }

        /// <summary>
        /// Signature used to pass the event proxy through Dispatcher.Invoke.
        /// </summary>
        private delegate void PostDataHandler(HtmlEventProxy obj);


        private void WindowClosing(object sender, CancelEventArgs e)
        {
        }
    }
}
