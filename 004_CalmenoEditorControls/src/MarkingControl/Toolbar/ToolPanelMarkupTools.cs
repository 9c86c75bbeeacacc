/*
 * Builds a markup toolbar of nine toggle buttons, each tied to one tool. The constructor assigns
 * the tools once InitializeComponent has created the named buttons, and the icons are assigned
 * when the control's Loaded event fires. Most tools come from the shared EditorTools.Instance, so
 * a button and any other holder of that instance act on the same object; the pen and marker
 * erasers get their own instances. The bool properties let outside code read or set each button's
 * checked state without touching the buttons directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Calmeno.Api;
using Calmeno.Editor.Controls.MarkingControl.Tools;
using Calmeno.Editor.Controls.Toolbar;

namespace Calmeno.Editor.Controls.MarkingControl.Toolbar
{
    /// <summary>
    /// Interaction logic for ToolPanelMarkupTools.xaml
    /// </summary>
    public partial class ToolPanelMarkupTools : UserControl
    {
        public ToolPanelMarkupTools()
        {
            // InitializeComponent must run first: it creates the named buttons from the XAML, and
            // they are null until it returns, so every tool assignment below depends on this
            // order.
            InitializeComponent();
            // The pen and the marker share one tool between drawing and erasing in EditorTools, so
            // the eraser buttons get their own instances: each button stands for one tool.
            ButtonPen.Tool = EditorTools.Instance.PenTool;
            ButtonEraser.Tool = new PenTool { IsEraser = true };
            ButtonFill.Tool = EditorTools.Instance.FillTool;
            ButtonRect.Tool = EditorTools.Instance.RectTool;
            ButtonEllipse.Tool = EditorTools.Instance.EllipseTool;
            ButtonPolyLine.Tool = EditorTools.Instance.PolyTool;
            ButtonMarker.Tool = EditorTools.Instance.MarkerTool;
            ButtonEraserMarker.Tool = new MarkerTool { IsEraser = true };
            ButtonEditRect.Tool = EditorTools.Instance.SelectionTool;
            // The handler stays subscribed, and WPF can raise Loaded again after the control is
            // unloaded and reloaded, so each new load builds all nine bitmaps again.
            Loaded += ToolPanelMarkupToolsLoaded;
        }

        /// <summary>
        /// Each Image named in the XAML gets its icon from the Assets/Toolbars folder of the
        /// Calmeno.Editor.Controls assembly.
        /// </summary>
        private void ToolPanelMarkupToolsLoaded(object sender, RoutedEventArgs e)
        {
            ImagePen.Source = new BitmapImage(
                ApiHelper.ResourceUri.GetUri("Assets/Toolbars/Pen1.png", "Calmeno.Editor.Controls"));
            ImageEraser.Source = new BitmapImage(
                ApiHelper.ResourceUri.GetUri("Assets/Toolbars/Eraser1.png", "Calmeno.Editor.Controls"));
            ImageFill.Source = new BitmapImage(
                ApiHelper.ResourceUri.GetUri("Assets/Toolbars/Fill1.png", "Calmeno.Editor.Controls"));
            ImageRect.Source = new BitmapImage(
                ApiHelper.ResourceUri.GetUri("Assets/Toolbars/DrawRect.png", "Calmeno.Editor.Controls"));
            ImageEllipse.Source = new BitmapImage(
                ApiHelper.ResourceUri.GetUri("Assets/Toolbars/DrawEllipse1.png", "Calmeno.Editor.Controls"));
            ImagePolyLine.Source = new BitmapImage(
                ApiHelper.ResourceUri.GetUri("Assets/Toolbars/DrawPolyLine1.png", "Calmeno.Editor.Controls"));
            ImageMarker.Source = new BitmapImage(
                ApiHelper.ResourceUri.GetUri("Assets/Toolbars/AddMarker1.png", "Calmeno.Editor.Controls"));
            ImageEraserMarker.Source = new BitmapImage(
                ApiHelper.ResourceUri.GetUri("Assets/Toolbars/DelMarker1.png", "Calmeno.Editor.Controls"));
            ImageEditRect.Source = new BitmapImage(
                ApiHelper.ResourceUri.GetUri("Assets/Toolbars/SelectRect1.png", "Calmeno.Editor.Controls"));
        }

        /// <summary>
        /// IsChecked is a bool? because a ToggleButton can be indeterminate, and that null state
        /// reads as false here: null gives false, true gives true. The setter stores only true or
        /// false, so these properties never make a button indeterminate. If the new value differs
        /// from the current one, WPF raises the button's Checked or Unchecked event, just as a
        /// click would. Every property below follows the same pattern.
        /// </summary>
        public bool ToggleButtonPen
        {
            get { return ButtonPen.IsChecked.HasValue ? ButtonPen.IsChecked.Value : false; }
            set { ButtonPen.IsChecked = value; }
        }

        /// <summary>
        /// Reads and sets the pen eraser button, which holds its own PenTool with IsEraser set
        /// rather than the shared pen.
        /// </summary>
        public bool ToggleButtonEraser
        {
            get { return ButtonEraser.IsChecked.HasValue ? ButtonEraser.IsChecked.Value : false; }
            set { ButtonEraser.IsChecked = value; }
        }

        public bool ToggleButtonFill
        {
            get { return ButtonFill.IsChecked.HasValue ? ButtonFill.IsChecked.Value : false; }
            set { ButtonFill.IsChecked = value; }
        }

        public bool ToggleButtonRect
        {
            get { return ButtonRect.IsChecked.HasValue ? ButtonRect.IsChecked.Value : false; }
            set { ButtonRect.IsChecked = value; }
        }

        public bool ToggleButtonEllipse
        {
            get { return ButtonEllipse.IsChecked.HasValue ? ButtonEllipse.IsChecked.Value : false; }
            set { ButtonEllipse.IsChecked = value; }
        }

        public bool ToggleButtonPolyLine
        {
            get { return ButtonPolyLine.IsChecked.HasValue ? ButtonPolyLine.IsChecked.Value : false; }
            set { ButtonPolyLine.IsChecked = value; }
        }

        public bool ToggleButtonMarker
        {
            get { return ButtonMarker.IsChecked.HasValue ? ButtonMarker.IsChecked.Value : false; }
            set { ButtonMarker.IsChecked = value; }
        }

        /// <summary>
        /// Reads and sets the marker eraser button, which holds its own MarkerTool with IsEraser
        /// set rather than the shared marker.
        /// </summary>
        public bool ToggleButtonEraserMarker
        {
            get { return ButtonEraserMarker.IsChecked.HasValue ? ButtonEraserMarker.IsChecked.Value : false; }
            set { ButtonEraserMarker.IsChecked = value; }
        }

        /// <summary>
        /// Despite the name, this reads and writes ButtonEditRect, the button that holds
        /// EditorTools.Instance.SelectionTool.
        /// </summary>
        public bool ToggleButtonSelection
        {
            get { return ButtonEditRect.IsChecked.HasValue ? ButtonEditRect.IsChecked.Value : false; }
            set { ButtonEditRect.IsChecked = value; }
        }
    }
}
