/*
 * Collects an image URL: the text box gets focus on open, and the button copies its text into
 * ImageUrl and closes the window; if the window is closed another way, ImageUrl stays null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Calmeno.Editor.ViewModel;
using System.ComponentModel;

namespace Calmeno.Editor.Controls.Wpf.Html
{
	/// <summary>
	/// Interaction logic for ImageUrlDialog.xaml
	/// </summary>
	public partial class ImageUrlDialog : Window
	{
		public String ImageUrl;

		public ImageUrlDialog() {
			this.InitializeComponent();

			textBox.Focus();
		}

		private void Button_Click(object sender, RoutedEventArgs e) {
			ImageUrl = textBox.Text;
			this.Close();
		}
	}
}
