/*
 * A tab host that, once loaded outside the designer, resets to the first tab whenever the view
 * model's current project changes. On tab selection changes, it hides the object block while the
 * service control has an open service, and falls back to the service tab when the active-object
 * tab is collapsed.
 */
namespace Calmeno.Editor.Controls.Wpf
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class TabsControls : UserControl
    {
        public TabsControls()
        {
            this.InitializeComponent();
            // In design mode construction stops here, so no Loaded handler is attached and the
            // view model is never reached.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                return;
            }
            this.Loaded += new RoutedEventHandler(this.TabsControlsLoaded);
        }

        private void ActiveObjectsSelectedItemChanged(object sender, EventArgs e)
        {
        }

        private void AvsProjectCurrentProjectChanged(object sender, EventArgs e)
        {
            this.tabControls.SelectedIndex = 0;
            // Runs on each project change and attaches to the new project's active objects; the
            // attached handler has an empty body.
            ViewModel.AvsProject.CurrentProject.ActiveObjects.SelectedItemChanged += new EventHandler(this.ActiveObjectsSelectedItemChanged);
        }

        private void RectangleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.tabItemServiceControl.IsSelected = true;
        }

        private void TabControlsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                return;
            }
            if (this.srvControl.CurrentServiceData.IsOpenService)
            {
                this.grdObjectBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.grdObjectBlock.Visibility = Visibility.Visible;
            }
            // A collapsed active-object tab cannot stay selected, so selection moves to the
            // service tab.
            if (this.tabItemActiveObjectControl.Visibility == Visibility.Collapsed)
            {
                this.tabItemServiceControl.IsSelected = true;
            }
        }

        private void TabsControlsLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel.AvsProject.CurrentProjectChanged += new EventHandler(this.AvsProjectCurrentProjectChanged);
        }
    }
}
