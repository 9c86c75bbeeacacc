/*
 * A modal WPF window that edits one HTML string in two modes: a web browser control driven through
 * named script functions (Designer) and a plain text box (Html). On load it binds Html two-way to
 * PopupContent or SidebarContent of the DataContext, chosen by ContentType, and then navigates the
 * browser to an embedded script page. Once that page finishes loading, the current Html is pushed
 * into it and a snapshot of the browser's markup is kept in VisualHtml. Switching tabs moves
 * content between browser and text box, and browser markup is sanitized to XHTML only when it
 * differs from that snapshot. OK writes the result to Html, and both OK and Cancel close the
 * window.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Calmeno.Api;
using Calmeno.Editor.Controls.Wpf.Resources;
using Calmeno.Editor.ViewModel;
using Calmeno.Log;
using Ganss.Xss;

namespace Calmeno.Editor.Controls.Wpf.Html
{
    /// <summary>
    /// Interaction logic for HtmlDialog.xaml
    /// </summary>
    public partial class HtmlDialog : Window
    {
        #region Properties
        
        /// <summary>
        /// Read only in the Loaded handler, so it must be set before the window is shown; any value
        /// other than Popup or Sidebar leaves Html unbound.
        /// </summary>
        public ContentType ContentType { get; set; }

        private HtmlDesignerEditMode CurrentEditMode { get; set; }

        public string Html
        {
            get
            {
                return (string)GetValue(HtmlProperty);
            }
            set
            {
                SetValue(HtmlProperty, value);
            }
        }

        /// <summary>
        /// Browser markup captured right after content was pushed into the browser; a later read
        /// that differs from it means the user edited in Designer mode.
        /// </summary>
        private string VisualHtml { get; set; }
        #endregion

        #region Dependency properties

        /// <summary>
        /// Dependency property to describe document html
        /// </summary>
        public static readonly DependencyProperty HtmlProperty = DependencyProperty.Register("Html", typeof(string), typeof(HtmlDialog));

        #endregion

        #region Methods

        /// <summary>
        /// Blocks until the window closes; the edited markup is then in Html and, through the
        /// two-way binding, in the bound content property.
        /// </summary>
        public void ShowHtmlEditor()
        {
            ShowDialog();
        }
        #endregion

        #region .ctor

        public HtmlDialog()
        {
            InitializeComponent();
            Loaded += HtmlDialogLoaded;
            Closed += HtmlDialogClosed;
            // LoadCompleted fires after the NavigateToString call at the end of the Loaded
            // handler, when the script functions used by InvokeScript exist.
            browser.LoadCompleted += BrowserLoadCompleted;
            Title = LocalizedStrings.HTML_Editor;
        }

        #endregion

        #region Event handlers
        void HtmlDialogClosed(object sender, EventArgs e)
        {
            // Detaches the window from the edited object, which also leaves the Html binding
            // without a source.
            DataContext = null;
        }

        /// <summary>
        /// Pushes Html into the page through its setBody function; empty Html is skipped, and
        /// script errors are logged and swallowed so the dialog stays usable.
        /// </summary>
        private void SetHtmlToBrowser()
        {
            if (!string.IsNullOrEmpty(Html))
            {
                try
                {
                    browser.InvokeScript("setBody", new object[] { Html });
                }
                catch (Exception e)
                {
                    BugReporter.Log(e);
                }
            }
        }
        
        void HtmlDialogLoaded(object sender, RoutedEventArgs e)
        {
            // Used only as a null check: if the DataContext is not an ActiveObject, the binding is
            // still set but the text box is not filled.
            var activeObject = DataContext as ActiveObject;
            switch (ContentType)
            {
                case ContentType.Popup:
                    // The path resolves against the DataContext, and TwoWay means every assignment
                    // to Html writes back to PopupContent.
                    SetBinding(HtmlProperty, new System.Windows.Data.Binding("PopupContent") { Mode = System.Windows.Data.BindingMode.TwoWay });
                    if (activeObject != null)
                    {
                        if (string.IsNullOrEmpty(Html))
                        {
                            // An empty value becomes a minimal document, which is also written
                            // back to the source through the binding.
                            Html = "<html>\n<body>\n</body>\n</html>";
                        }
                        textBoxHtml.Text = Html;
                        // The script page has not been navigated yet at this point;
                        // BrowserLoadCompleted pushes Html again once it has loaded.
                        SetHtmlToBrowser();
                    }
                    break;

                case ContentType.Sidebar:
                    SetBinding(HtmlProperty, new System.Windows.Data.Binding("SidebarContent") { Mode = System.Windows.Data.BindingMode.TwoWay });
                    if (activeObject != null)
                    {
                        if (string.IsNullOrEmpty(Html))
                        {
                            Html = "<html>\n<body>\n</body>\n</html>";   
                        }
                        textBoxHtml.Text = Html;
                        SetHtmlToBrowser();
                    }
                    break;
            }
            // Replaces the browser content with the script page; its completion triggers
            // BrowserLoadCompleted.
            browser.NavigateToString(HtmlResources.MainScript);
        }

        /// <summary>
        /// Leaving Visual, the browser HTML is sanitized only if it differs from the VisualHtml
        /// snapshot, to XHTML, which the player's HtmlTextBlock parses as XML. Otherwise the text box
        /// keeps its text. Entering Visual from Code pushes the text box into the browser and
        /// re-takes the snapshot.
        /// </summary>
        void ChangeEditMode(HtmlDesignerEditMode editMode)
        {
            // Runs only when leaving Designer for another mode; selecting the Designer tab again
            // does not read the browser.
            if (CurrentEditMode == HtmlDesignerEditMode.Designer && editMode != CurrentEditMode)
            {
                var visualHtml = GetHtmlFromBrowser();
                if (visualHtml != VisualHtml)
                {
                    visualHtml = SanitizeToXhtml(visualHtml);
                    // The sanitized markup reaches the text box only when switching to Html mode;
                    // for any other target it is discarded.
                    if (editMode == HtmlDesignerEditMode.Html)
                    {
                        textBoxHtml.Text = visualHtml;
                    }
                }
            }

            // The text box is the source for the browser when entering Designer, so it must
            // already hold the latest markup at this point.
            var html = textBoxHtml.Text;
            if (string.IsNullOrEmpty(html))
            {
                html = "<html>\n<body>\n</body>\n</html>";
            }
            if (CurrentEditMode == HtmlDesignerEditMode.Html && editMode == HtmlDesignerEditMode.Designer)
            {
                // Paragraphs holding a single plain space are rewritten with a non-breaking space
                // entity before the markup goes to the browser.
                html = html.Replace("<p> </p>", "<p>&nbsp;</p>");
                try
                {
                    browser.InvokeScript("setBody", new object[] { html });
                }
                catch (Exception e)
                {
                    BugReporter.Log(e);
                }
                // Taking the snapshot again after the push makes an untouched Designer session
                // compare equal on the next switch or on OK.
                VisualHtml = GetHtmlFromBrowser();
            }
            // Updated last because every check above compares against the mode being left.
            CurrentEditMode = editMode;
            
        }

        /// <summary>
        /// Example: if Html is "&lt;html&gt;&lt;body&gt;Hi&lt;/body&gt;&lt;/html&gt;", the page
        /// receives it here, and VisualHtml becomes the browser's rewrapped copy, so switching tabs
        /// without edits keeps the text box unchanged.
        /// </summary>
        void BrowserLoadCompleted(object sender, NavigationEventArgs e)
        {
            SetHtmlToBrowser();
            VisualHtml = GetHtmlFromBrowser();
        }

        /// <summary>
        /// The Bold, Italic and Underline buttons call page script functions with no arguments, so
        /// they work only after the script page has loaded.
        /// </summary>
        void ButtonBoldClick(object sender, RoutedEventArgs e)
        {
            browser.InvokeScript("setBold");
        }

        void ButtonItalicClick(object sender, RoutedEventArgs e)
        {
            browser.InvokeScript("setItal");
        }

        void ButtonUnderlineClick(object sender, RoutedEventArgs e)
        {
            browser.InvokeScript("setUnder");
        }

        void ButtonImageClick(object sender, RoutedEventArgs e)
        {
            // ImageUrlDialog is used only to ask for a URL; a null or empty result, such as from
            // closing it, inserts nothing.
            var dlg = new ImageUrlDialog { Owner = this, Title = LocalizedStrings.HTML_AddImage_Title };
            dlg.ShowDialog();
            if (!string.IsNullOrEmpty(dlg.ImageUrl))
            {
                browser.InvokeScript("insertImage", new object[]{dlg.ImageUrl});
            }
        }

        void ButtonLinkClick(object sender, RoutedEventArgs e)
        {
            // The same URL dialog supplies the link target, passed to the page's createLink
            // function.
            var dlg = new ImageUrlDialog { Owner = this, Title = LocalizedStrings.HTML_AddLink_Title };
            dlg.ShowDialog();
            if (!string.IsNullOrEmpty(dlg.ImageUrl))
            {
                browser.InvokeScript("createLink", new object[] { dlg.ImageUrl });
            }
        }

        void ButtonTableClick(object sender, RoutedEventArgs e)
        {
            var dlg = new TableCreateDialog { Title = LocalizedStrings.HTML_AddTable_Title, Owner = this };
            dlg.ShowDialog();

            // Both counts must be positive; a zero or negative row or column count inserts
            // nothing.
            if (dlg.Row>0 && dlg.Col>0)
            {
                // Casting the first element makes this an object array, so both integers are boxed
                // as separate script arguments.
                browser.InvokeScript("createTable", new[]{(object)dlg.Row, dlg.Col});
            }
        }

        private void ComboBoxFontSizeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes that happen before the window has loaded are ignored, because the
            // browser page cannot take script calls yet.
            if (!IsLoaded)
            {
                return;
            }
            // The selected item's text is parsed as the size, so a non-numeric item throws
            // FormatException.
            browser.InvokeScript("setSize",
                                 new object[]
                                     {
                                         int.Parse(((ComboBoxItem) ComboBoxFontSize.SelectedItem).Content.ToString())
                                     });
        }

        private void ComboBoxFontColorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            var color = "#000000";
            // Depends on the combo items being in the same order as the enum values; an index with
            // no matching case, such as -1 for no selection, keeps black.
            var htmlColor = (HtmlDesignerColor) ComboBoxFontColor.SelectedIndex;
            switch (htmlColor)
            {
                case HtmlDesignerColor.Black:
                    color = "#000000";
                    break;
                case HtmlDesignerColor.Red:
                    color = "#FF0000";
                    break;
                case HtmlDesignerColor.Green:
                    color = "#00FF00";
                    break;
                case HtmlDesignerColor.Blue:
                    color = "#0000FF";
                    break;
                case HtmlDesignerColor.Yellow:
                    color = "#FFFF00";
                    break;
                case HtmlDesignerColor.Grey:
                    color = "#BEBEBE";
                    break;
            }
            browser.InvokeScript("setColor", new object[] {color});
           
        }

        private void TabItem1Selected(object sender, RoutedEventArgs e)
        {
            tabItem1.Focus();
            // Selecting a tab is what switches modes; ChangeEditMode moves the content across.
            ChangeEditMode(HtmlDesignerEditMode.Designer);
        }

        private void TabItem2Selected(object sender, RoutedEventArgs e)
        {
            tabItem2.Focus();
            ChangeEditMode(HtmlDesignerEditMode.Html);
        }

        /// <summary>
        /// Reads the body markup through the page's retriveHTML function and wraps it in html and
        /// body tags with CRLF line breaks; any script failure gives an empty string instead.
        /// </summary>
        private string GetHtmlFromBrowser()
        {
            StringBuilder sb;
            try
            {
                sb = new StringBuilder((string)browser.InvokeScript("retriveHTML"));
            }
            catch (Exception )
            {
                return string.Empty;
            }

            return "<html>\r\n<body>\r\n" + sb + "\r\n</body>\r\n</html>";
        }
        
        /// <summary>
        /// Edited visual HTML is sanitized to XHTML, which the player's HtmlTextBlock parses as XML.
        /// Besides http/https it keeps the player's own links (data::frame=N, data::id=N,
        /// data::project) and local images (file:///).
        /// </summary>
        private static string SanitizeToXhtml(string html)
        {
            var sanitizer = new HtmlSanitizer();
            sanitizer.AllowedSchemes.Add("data");
            sanitizer.AllowedSchemes.Add("file");
            // SanitizeDocument keeps the whole document structure, and the XHTML formatter writes
            // well-formed XML output.
            return sanitizer.SanitizeDocument(html, "", AngleSharp.Xhtml.XhtmlMarkupFormatter.Instance);
        }

        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            // In Designer mode the browser content is sanitized only if it changed since the
            // snapshot; otherwise the text box text is used, which still holds the loaded or last
            // typed markup.
            if (CurrentEditMode == HtmlDesignerEditMode.Designer)
            {
                var visualHtml = GetHtmlFromBrowser();
                Html = (visualHtml != VisualHtml) ? SanitizeToXhtml(visualHtml) : textBoxHtml.Text;
            }
            else
            {
                // In Html mode the typed text is stored exactly as entered.
                Html = textBoxHtml.Text;
            }
            Close();
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }
}
