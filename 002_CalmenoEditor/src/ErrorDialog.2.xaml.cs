/*
 * Error dialog that, once loaded, appends its error text to Errors.txt in the user's Personal
 * folder. A details toggle shows or hides that text by resizing the window.
 */
namespace Calmeno.Editor
{
    using System;
    using System.IO;
    using System.Windows;

    /// <summary>
    /// Логика взаимодействия для ErrorDialog.xaml
    /// </summary>
    public partial class ErrorDialog : Window
    {
        private string path = @"Errors.txt";
        public ErrorDialog()
        {
            this.InitializeComponent();
            this.Loaded += this.ErrorDialogLoaded;
        }

        /// <summary>
        /// Writing happens on Loaded, after the caller's object initializer has filled
        /// TextBlockTextError, so the full exception text is logged. Each entry is two blank lines,
        /// the local timestamp, two blank lines, the text and a separator line; AppendText creates
        /// the file if it is missing.
        /// </summary>
        private void ErrorDialogLoaded(object sender, RoutedEventArgs e)
        {
            var mydoc = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            var pathNew = mydoc + "\\" + this.path;

            using (var sw = File.AppendText(pathNew))
            {
                sw.WriteLine(" ");
                sw.WriteLine(" ");
                sw.WriteLine("{0}", DateTime.Now.ToString());
                sw.WriteLine(" ");
                sw.WriteLine(" ");
                sw.WriteLine(this.TextBlockTextError.Text);
                sw.WriteLine("=================================================================================");
            }
        }

        private void ButtonDetalsChecked(object sender, RoutedEventArgs e)
        {
                this.TextBlockTextError.Visibility = Visibility.Visible;
                // 370 is the expanded height with details shown; 78 below is the collapsed height.
                this.Height = 370;
        }

        private void ButtonDetalsUnchecked(object sender, RoutedEventArgs e)
        {
            this.TextBlockTextError.Visibility = Visibility.Collapsed;
            this.Height = 78;
        }
    }
}
