/*
 * Code-behind for a window that builds its XAML content, sets a localized title, and lets callers
 * show an error text in its label.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Editor.Controls.Wpf.Service
{
	public partial class ServiceEditWindow : Window
	{
		public ServiceEditWindow()
		{
			this.InitializeComponent();
			base.Title = Calmeno.Editor.Controls.Resources.LocalizedStrings.Service_Eritor_Handle;
		}

		public void ShowErrorMessage(string errorMessage)
		{
			// Each call replaces the label's previous content.
			this.LabelError.Content = errorMessage;
		}
	}
}
