/*
 * Modal dialog whose OK and cancel buttons set DialogResult to true or false and then close, so
 * the caller of ShowDialog can tell which one was chosen.
 */
namespace Calmeno.Editor
{
    using System.Windows;

    /// <summary>
    /// Логика взаимодействия для AccountWindow.xaml
    /// </summary>
    public partial class AccountWindow : Window
    {

        public AccountWindow()
        {
            this.InitializeComponent();
        }

        // Выход
        private void BtnChancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void BtnOkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();  
        }
    }
}
