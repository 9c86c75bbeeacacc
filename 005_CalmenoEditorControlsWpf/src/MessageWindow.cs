namespace Calmeno.Editor.Controls.Wpf
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Threading;

    /// <summary>
    /// A message with a link under it (where to get what is missing), shown modally on the
    /// dispatcher's thread; the link opens in the browser.
    /// </summary>
    public class MessageWindow : Window
    {
        public MessageWindow(string message, string link)
        {
            Title = "Calmeno";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            var hyperlink = new Hyperlink(new Run(link)) { NavigateUri = new Uri(link) };
            hyperlink.RequestNavigate += (s, e) => Process.Start(e.Uri.AbsoluteUri);
            var text = new TextBlock { Margin = new Thickness(12), MaxWidth = 400, TextWrapping = TextWrapping.Wrap };
            text.Inlines.Add(new Run(message));
            text.Inlines.Add(new LineBreak());
            text.Inlines.Add(hyperlink);

            // IsCancel closes the dialog.
            var buttonOk = new Button { Content = "OK", IsDefault = true, IsCancel = true, Width = 75, Margin = new Thickness(12), HorizontalAlignment = HorizontalAlignment.Right };
            var panel = new StackPanel();
            panel.Children.Add(text);
            panel.Children.Add(buttonOk);
            Content = panel;
        }

        /// <summary>
        /// Callable from any thread: the window is shown through the dispatcher and this returns
        /// once it is closed.
        /// </summary>
        public static void ShowDialog(Dispatcher dispatcher, string message, string link)
        {
            dispatcher.Invoke((Action)(() => new MessageWindow(message, link).ShowDialog()));
        }
    }
}
