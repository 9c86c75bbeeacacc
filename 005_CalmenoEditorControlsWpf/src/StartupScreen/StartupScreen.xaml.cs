/*
 * Startup window that passes an examples path and an extension to its view model and closes once
 * the view model reports a selected file, keeping that file's path.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calmeno.Editor.Controls.Wpf.StartupScreen
{
	public partial class StartupScreen : Window
	{
        public StartupScreen(string examplesPath,string extension)
        {
            StartupScreenVm vm = new StartupScreenVm(examplesPath, extension);
            vm.FileSelectedEvent += new EventHandler<PathEventArgs>(this.vm_FileSelectedEvent);
            // DataContext is set before InitializeComponent, so XAML bindings already find the
            // view model when the content is built.
            base.DataContext = vm;
            this.InitializeComponent();
        }

        private void vm_FileSelectedEvent(object sender, PathEventArgs e)
        {
            // Path is stored before Close, so a caller can read it once the window has closed.
            this.Path = e.Path;
            base.Close();
        }

        private void CommandBinding_CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// Stays null when the window closes through the close command.
        /// </summary>
        public string Path { get; private set; }

	}
}
