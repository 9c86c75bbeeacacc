/*
 * Binds three toolbar buttons to the sidebar, popup and picture tools of the shared EditorTools
 * instance. Once the control is loaded, it sets their icon images from assembly resources.
 */
namespace Calmeno.Editor.Controls.MarkingControl.Toolbar
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using Calmeno.Api;
    using Calmeno.Editor.Controls.Toolbar;

    public partial class ToolPanelVisualObjectTools : UserControl
    {
        public ToolPanelVisualObjectTools()
        {
            this.InitializeComponent();
            // The named buttons exist only after InitializeComponent has run, so the tool
            // assignments must follow it.
            this.ButtonSidebar.Tool = EditorTools.Instance.SidebarTool;
            this.ButtonPopup.Tool = EditorTools.Instance.PopupTool;
            this.ButtonPicture.Tool = EditorTools.Instance.PictureTool;
            // WPF can raise Loaded again when the control is removed and re-added to the tree, and
            // each time the three bitmaps are rebuilt.
            this.Loaded += ToolPanelVisualObjectTools_Loaded;
        }

        void ToolPanelVisualObjectTools_Loaded(object sender, RoutedEventArgs e)
        {
            // Paths resolve inside the Calmeno.Editor.Controls assembly, so moving the PNGs or
            // renaming that assembly breaks the icons.
            this.ImageSidebar.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Toolbars/Sidebar.png", "Calmeno.Editor.Controls"));
            this.ImagePopup.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Toolbars/Popup.png", "Calmeno.Editor.Controls"));
            this.ImagePicture.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Toolbars/Picture.png", "Calmeno.Editor.Controls"));
        }
    }
}
