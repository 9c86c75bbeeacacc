/*
 * Starts the application and handles its errors. Startup creates the main window, stops the
 * application if the serial check fails, sets whether the buy button shows, and passes an optional
 * first command-line argument as the default script before showing the window. Any unhandled
 * dispatcher exception is shown in an error dialog, and the application then shuts down.
 */
namespace Calmeno.Editor
{
	using System;
	using System.Windows;
	using System.Windows.Threading;

	using Calmeno.Editor.Controls.Wpf.Resources;

	/// <summary>
	/// Логика взаимодействия для App.xaml
	/// </summary>
	public partial class App : Application
	{
        private string _defaultAvs;

        private void ApplicationDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var dialog = new ErrorDialog { TextBlockTextError = { Text = e.Exception.ToString() } };
            dialog.Title = LocalizedStrings.Title_Error_Dialog;
            dialog.ShowDialog();

            // Marking the exception handled stops WPF's default crash handling; Shutdown ends the
            // application once the modal dialog has closed.
            e.Handled = true;

            this.Shutdown();
        }

        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            this.MainWindow = new MainWindow();
            var mainWindow = (MainWindow)this.MainWindow;

		    if (!SerialCheck.CheckSerial())
			{
				this.Shutdown();
				return;
			}
		   
			mainWindow.mainView.ShowBuyButton(SerialCheck.IsRegistred());

            if (e.Args.Length > 0)
            {
                _defaultAvs = e.Args[0];
            }

            // A value is assigned only if it is non-empty and differs from the window's current
            // one.
            if (_defaultAvs != null && _defaultAvs != String.Empty && mainWindow.DefaultAvs != _defaultAvs)
            {
                mainWindow.DefaultAvs = _defaultAvs;
            }

            this.MainWindow.Show();
        }

        private void ApplicationActivated(object sender, EventArgs e)
        {
            
        }
	}
}
