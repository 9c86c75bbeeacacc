/*
 * Code-behind for a user control that builds its content from XAML and subscribes to its own
 * Loaded event; the Loaded, expander-collapsed and size-changed handlers have empty bodies.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Editor.Controls.Wpf.Service
{
	public partial class ListServiceTypesControl : UserControl
	{
		public ListServiceTypesControl()
		{
			this.InitializeComponent();
			// Loaded is raised later, after the control enters the visual tree, not during this
			// constructor.
			base.Loaded += new RoutedEventHandler(this.ListServiceTypesControl_Loaded);
		}

		private void ListServiceTypesControl_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void Expander_Collapsed(object sender, RoutedEventArgs e)
		{
		}

		private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}
	}
}
