/*
 * A WPF user control whose code-behind loads its XAML and attaches a Loaded handler that does
 * nothing. A mouse press on ImagePlayButton replaces that image's source with a different toolbar
 * icon.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using Calmeno.Api;
using Calmeno.Editor.ViewModel;
using Calmeno.Editor.Controls.MarkingControl.Tools;
using Calmeno.Editor.Controls;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    public partial class PivotCenterPresenter : UserControl
    {
        public PivotCenterPresenter()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(PivotCenterPresenterLoaded);
        }

        void PivotCenterPresenterLoaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void ImagePlayButton_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The URI comes from ApiHelper.ResourceUri, built from a relative asset path and the
            // Calmeno.Editor.Controls name. A new BitmapImage is created on every press.
            ImagePlayButton.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Toolbars/icon_markuping_over.png", "Calmeno.Editor.Controls"));
        }
    }
}
