/*
 * Shows a startup window that offers up to four recent projects, an open-file dialog, sign-up,
 * help and web links, and reports which file the user picked. The constructor fills four text
 * block and image pairs from the shared project settings' file list through LoadLink, which stores
 * each full path in the text block's Tag. Clicking a recent entry or confirming the file dialog
 * sets DefaultAvs and closes the window. The close button, the close image and Escape close it
 * without setting DefaultAvs. ShowAgain reports the checkbox state.
 */
using System;
using System.Windows;
using Calmeno.Log;
using System.Windows.Input;
using System.Diagnostics;
using System.IO;
using Calmeno.Editor.ServerInteraction;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Calmeno.Editor
{
    public partial class IntroWindow : Window
    {
        #region Properties

        /// <summary>
        /// Path of the project or video the user picked. Only a recent-project click or the
        /// open-file dialog sets it, so it stays null when the window is closed any other way.
        /// </summary>
        public string DefaultAvs
        {
            get;
            set;
        }
        public bool ShowAgain
        {
            // Reads the checkbox each time it is asked, and an indeterminate (null) state counts
            // as false.
            get
            {
                if(chbShow.IsChecked != null)
                    return chbShow.IsChecked.Value;
                return false;
            }
        }
        #endregion

        #region Constructor
        public IntroWindow()
        {
            this.InitializeComponent();

            // Slots 0 to 3 map to the first four entries of the recent-project list. With a
            // two-entry list, slots 0 and 1 show file names and slots 2 and 3 are collapsed.
            this.LoadLink(fileLink, imgFile, 0);
            this.LoadLink(file2Link, imgFile2, 1);
            this.LoadLink(file3Link, imgFile3, 2);
            this.LoadLink(file4Link, imgFile4, 3);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Load a link on intro window
        /// </summary>
        /// <param name="txt">the textbox</param>
        /// <param name="img">the image</param>
        /// <param name="index">the index</param>
        private void LoadLink(TextBlock txt, Image img, int index)
        {
            // When the list itself is null, neither control is touched, so both keep whatever
            // visibility the XAML gives them.
            if (SettingsProject.Instance.ProjectFileList != null)
            {
                int count = SettingsProject.Instance.ProjectFileList.Count;
                if (count > index)
                {
                    string filePath = SettingsProject.Instance.ProjectFileList[index];
                    // An empty entry hides its slot rather than showing a blank name.
                    if (string.IsNullOrEmpty(filePath))
                    {
                        txt.Visibility = System.Windows.Visibility.Collapsed;
                        img.Visibility = System.Windows.Visibility.Collapsed;
                        return;
                    }
                    
                    // The full path goes in Tag so the click handler can return it, while only the
                    // file name is displayed, for example "intro.avs" from "C:\work\intro.avs".
                    txt.Tag = filePath;
                    txt.Text = System.IO.Path.GetFileName(filePath);

                    txt.Visibility = System.Windows.Visibility.Visible;
                    img.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txt.Visibility = System.Windows.Visibility.Collapsed;
                    img.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
        #endregion

        #region Events Onwer
        /// <summary>
        /// Event của button new
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Mở web calmeno
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgSite_MouseDown(object sender, MouseButtonEventArgs e)
        { 
            Process.Start("http://www.videotool.example/");
        }

        /// <summary>
        /// Đăng ký người dùng
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SignUpLink_Click(object sender, RoutedEventArgs e)
        {
            AddUserWindow frm = new AddUserWindow();
            frm.Owner = this;
            // Passes the current culture name, such as "en-US", to the sign-up window, which is
            // then shown modally with this window as its owner.
            frm.Language = System.Globalization.CultureInfo.CurrentCulture.Name;
            frm.ShowDialog();
        }

        /// <summary>
        /// Load a project from intro
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fileLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shared by all four recent-project text blocks. It returns the path that LoadLink
            // stored in Tag, so a slot without a Tag does nothing.
            TextBlock txt = sender as TextBlock;
            if (txt == null)
                return;

            if (txt.Tag == null)
                return;

            DefaultAvs = txt.Tag.ToString();
            this.Close();
        }

        /// <summary>
        /// Video hướng dẫn
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtVideo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://www.videotool.example/video-manual.html");     
        }

        /// <summary>
        /// Trợ giúp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtHelp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The help file is looked up in a help folder under the application's base directory,
            // and when the file is absent the click does nothing.
            string fileHelp = AppDomain.CurrentDomain.BaseDirectory + "help\\actiohelp.chm";
            if (!File.Exists(fileHelp))
                return;
            Process.Start(fileHelp);
        }

        /// <summary>
        /// Mở dự án từ file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtOpenFile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            // Two filter entries: AVS scripts, and WMV or ASF videos.
            dlg.Filter = "AVS files (*.avs)|*.avs|Video Files(*.wmv;*.asf)|*.wmv;*.asf";

            // Any result other than Cancel, OK included, is taken as a chosen file.
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
            {
                this.Close();
                DefaultAvs = dlg.FileName;
            }
        }

        /// <summary>
        /// Image close
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Window keydown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Other keys are ignored, and Escape closes the window the same way the close button
            // and close image do.
            if (e.Key == Key.Escape)
                this.Close();
        }
        #endregion
    }
}
