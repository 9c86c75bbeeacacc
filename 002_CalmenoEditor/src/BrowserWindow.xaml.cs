/*
 * Drives an embedded browser through signing in and uploading a video with a project file. Each
 * completed load is reduced to the user page or the add-video page and compared with
 * LastLoadedPage. A repeat load of the same page counts as the reply to a submit, and CheckResult
 * then decides between moving on and asking for credentials again. On the add-video page the
 * form's submit is intercepted to post both files and the title as multipart data. A timer then
 * polls until the upload appears finished and reveals the browser.
 */
using System;
using System.ComponentModel;
using mshtml;
using System.IO;
using System.Web;
using System.Security.Authentication;
using System.Windows.Threading;
using Calmeno.Editor.Controls;
using Calmeno.Editor.Controls.Wpf.Resources;
using System.Windows;

namespace Calmeno.Editor
{
  public partial class BrowserWindow
  {
    private const string userConst = "/user";
    private const string videoConst = "/node/add/video";
    /// <summary>
    /// Polls the add-video page after submitting until the uploaded file shows up.
    /// </summary>
    private DispatcherTimer _timer;
    public string UserLogin { get; set; }
    public string UserPwd { get; set; }
    public string PathAVCFile { get; set; }
    public string PathVideoFile { get; set; }
    public string ProjectName { get; set; }
    /// <summary>
    /// Normalized path of the previous load. It is empty after GoToAccountPage, so the next load is
    /// treated as a first visit.
    /// </summary>
    public string LastLoadedPage { get; set; }
    
    public BrowserWindow()
    {
      InitializeComponent();
      
      _timer = new DispatcherTimer();
      _timer.Tick += _timer_Tick;

      GoToAccountPage();
    }

    private void wbAddFiles_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
    {
      // Any path containing a marker collapses to it, so "/user/5" becomes "/user". The user
      // marker is tested first.
      string loadedString = wbAddFiles.Source.AbsolutePath;
      
      if (loadedString.IndexOf(userConst) != -1)
      {
        loadedString = userConst;
      }
      else if (loadedString.IndexOf(videoConst) != -1)
      {
        loadedString = videoConst;
      }

      // The same page loading twice means a submitted form came back to it.
      if (LastLoadedPage.Equals(loadedString))
      {
        if (CheckResult())
        {
          // A repeat add-video load that passes the check falls through and is parsed again.
          if (LastLoadedPage.Equals(userConst, StringComparison.InvariantCultureIgnoreCase))
          {
            GoToLoadFilesPage();
            return;
          }
        }
        else
        {
          // Otherwise new credentials are requested and the sequence restarts from the login page.
          ShowAutorizationForm();

          GoToAccountPage();

          return;
        }
      }

      // Recorded before dispatching so the next load can be compared with it.
      LastLoadedPage = loadedString;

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
      }
    }

    private void ShowAutorizationForm()
    {
      var accountWindow = new AccountWindow();
      var res = accountWindow.ShowDialog();
      // A null or false dialog result means the user cancelled.
      if (res == null || !res.Value)
      {
        MessageBox.Show(LocalizedStrings.MsgErrorUserLogin, "", MessageBoxButton.OK);
        Close();
      }
      else
      {
        UserLogin = accountWindow.txtLogin.Text;
        UserPwd = accountWindow.txtPwd.Password;
      }
    }

    /// <summary>
    /// Returns true when the page has no input named "name", which the window takes as signed in.
    /// </summary>
    public bool CheckResult()
    {
      HTMLDocument doc = wbAddFiles.Document as HTMLDocument;
      var element = doc.all.item("name", 0);
      var input = element as HTMLInputElement;
      return input == null;
    }

    /// <summary>
    /// Lets the handlers run synchronously on the browser's dispatcher.
    /// </summary>
    private delegate void PostDataHandler(HtmlEventProxy obj);

    private void EventMethod(object sender, EventArgs e)
    {
      wbAddFiles.Dispatcher.Invoke(new PostDataHandler(PostData), sender as HtmlEventProxy);
    }

    private void EventMethod2(object sender, EventArgs e)
    {
      wbAddFiles.Dispatcher.Invoke(new PostDataHandler(PostData2), sender as HtmlEventProxy);
    }

    private void PostData(HtmlEventProxy obj)
    {
      if (obj == null)
        return;

      var form = obj.HTMLElement as HTMLFormElement;
      if (form == null)
        return;

      var post = new FormToMultipartPostData(wbAddFiles, form);
      post.AddValue("name", UserLogin);
      post.AddValue("pass", UserPwd);
      post.Submit();

      // Detaching keeps the handler from firing on later submits.
      obj.Detach();
    }

    private void PostData2(HtmlEventProxy obj)
    {
      if (obj == null)
        return;
      
      var form = obj.HTMLElement as HTMLFormElement;
      if (form == null)
        return;
      var post = new FormToMultipartPostData(wbAddFiles, form);
      // The keys are the form's own file input names, so the server receives both files.
      post.AddFile("files[field_videofile_0]", PathVideoFile);
      post.AddFile("files[field_avsfile_0]", PathAVCFile);
      post.AddValue("title", ProjectName);

      post.Submit();

      obj.Detach();
    }

    public void ParseAccountPage()
    {
      // Already signed in, so the login form is skipped.
      if (CheckResult())
      {
        GoToLoadFilesPage();
        return;
      }
      
      HTMLDocument doc = wbAddFiles.Document as HTMLDocument;
      if (doc == null)
        return;

      var element = doc.all.item("user-login", 0);
      var form = element as HTMLFormElement;
      if (form == null)
        return;

      var ac = doc.getElementById("edit-name");
      var input = ac as HTMLInputElement;

      if (input != null)
        input.value = UserLogin;
      
      ac = doc.getElementById("edit-pass");
      input = ac as HTMLInputElement;
      
      if (input != null)
        input.value = UserPwd;

      // The resulting page load comes back through wbAddFiles_LoadCompleted.
      form.submit();
    }

    public void ParseAddFilesPage()
    {
      HTMLDocument doc = wbAddFiles.Document as HTMLDocument;
      if (doc == null)
        return;

      var element = doc.all.item("node-form", 0);
      var form = element as HTMLFormElement;

      if (form == null)
      {
        MessageBox.Show(LocalizedStrings.MsgErrorLoadForm, "", MessageBoxButton.OK);
        Close();
        return;
      }

      // Hooks onsubmit so that clicking edit-submit sends the files through PostData2.
      HtmlEventProxy.Create("onsubmit", form,
                            EventMethod2);

      var ac = doc.getElementById("edit-submit");
      var input = ac as HTMLInputElement;
      if (input != null) 
        input.click();

      // The wait grows with the size of the last post. Under 1,000,000 bytes it is 3 s, under
      // 10,000,000 it is 10 s, and above that 20 s. For example, 5,000,000 bytes gives 10 s.
      double sec = 20;
      if (FormToMultipartPostData.LastSendBytesCount < 1000000)
      {
        sec = 3;
      }
      else if (FormToMultipartPostData.LastSendBytesCount < 10000000)
      {
        sec = 10;
      }

      // The interval also sets the repeat, so polling continues until the tick stops it.
      _timer.Interval = TimeSpan.FromSeconds(sec);
      _timer.Start();
    }

    private void _timer_Tick(object sender, EventArgs e)
    {
      HTMLDocument doc = wbAddFiles.Document as HTMLDocument;
      var form = doc == null ? null : doc.all.item("node-form", 0) as HTMLFormElement;

      if (doc == null || form == null)
      {
        MessageBox.Show(LocalizedStrings.MsgErrorLoadForm, "", MessageBoxButton.OK);
        Close();
        return;
      }

      // The remove button for the video field marks a finished upload. Without it the tick returns
      // and waits for the next one.
      var ac = doc.getElementById("edit-field-videofile-0-filefield-remove");
      var input = ac as HTMLInputElement;
      if (input == null)
        return;


      // Turns the window into a visible tool window for the user to finish on the page.
      Left = 80;
      Top = 80;
      Width = 900;
      Height = 700;
      MinWidth = 640;
      MinHeight = 480;
      WindowStyle = WindowStyle.ToolWindow;

      prgWait.Visibility = Visibility.Collapsed;
      grdBrowser.Visibility = Visibility.Visible;

      _timer.Stop();

      wbAddFiles.Focus();
      wbAddFiles.UpdateLayout();
    }

    public void GoToAccountPage()
    {
      LastLoadedPage = string.Empty;

      wbAddFiles.Navigate(LocalizedStrings.UrlUserLoginForm);
    }

    public void GoToLoadFilesPage()
    {
      wbAddFiles.Navigate(LocalizedStrings.UrlAddVideoForm);
    }

    private void Window_Unloaded(object sender, RoutedEventArgs e)
    {
      _timer.Stop();
      // Releases the browser control when the window unloads.
      wbAddFiles.Dispose();
    }

    private void btnChancel_Click(object sender, RoutedEventArgs e)
    {
      // Asks for confirmation before abandoning the upload.
      var res = MessageBox.Show(LocalizedStrings.MsgYouAreFileLoadChancel, "", MessageBoxButton.YesNo);
      if (res == MessageBoxResult.No)
        return;
      
      Close();
    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }
  }
}
