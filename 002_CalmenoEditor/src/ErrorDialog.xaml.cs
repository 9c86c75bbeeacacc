/*
 * Shows an error message, and each time the window loads it appends that message with a timestamp
 * to Errors.txt in the user's Personal folder. A toggle button shows or hides the full error text
 * and resizes the window to fit.
 */
using System;
using System.ComponentModel;
using System.IO;

using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Editor
{
    /// <summary>
    /// Interaction logic for ErrorDialog.xaml
    /// </summary>
    public partial class ErrorDialog : Window
    {

        public ErrorDialog()
        {
            InitializeComponent();
            this.Loaded += ErrorDialog_Loaded;
        }


        private string path = "Errors.txt";
    
        void ErrorDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // TextBlockTextError must already hold the message when Loaded fires. File.AppendText
            // creates the log file if it does not exist.
            string fullPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\" + path;

            using (StreamWriter sw = File.AppendText(fullPath))
            {
                sw.WriteLine(" ");
                sw.WriteLine(" ");
                sw.WriteLine("{0}", DateTime.Now.ToString());
                sw.WriteLine(" ");
                sw.WriteLine(" ");
                sw.WriteLine(TextBlockTextError.Text);
                sw.WriteLine("=================================================================================");
            }  
        }

        private void ButtonDetals_Checked(object sender, RoutedEventArgs e)
        {
            TextBlockTextError.Visibility = Visibility.Visible;
            // The heights 370 and 78 are the expanded and collapsed window sizes.
            Height = 370;
        }

        private void ButtonDetals_Unchecked(object sender, RoutedEventArgs e)
        {
            TextBlockTextError.Visibility = Visibility.Collapsed;
            Height = 78;
        }
    }
}
