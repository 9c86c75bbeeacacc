/*
 * Code-behind for a tool panel that ties each tracking button to a tool object and shows the
 * checked tool's settings in GridSettings. The constructor gives the buttons their tools and
 * listens at LayoutRoot for checked and unchecked events bubbling up from them; the checked
 * handler builds a settings panel whose DataContext is the tool, and the unchecked handler takes
 * it away again. Button images are loaded once the control has loaded. The bool properties expose
 * the check state of these buttons and, by forwarding, of the nested ToolPanelMarkup, so callers
 * can read or set the active tool, and DeselectTools unchecks most of them at once.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using Calmeno.Editor.Controls.MarkingControl;
using Calmeno.Editor.Controls.MarkingControl.Toolbar;
using Calmeno.Editor.Controls.MarkingControl.Tools;
using Calmeno.Editor.Controls.Toolbar;
using Calmeno.Editor.Controls.Wpf.MarkingControl.Toolbar;
using Calmeno.Editor.Controls.Wpf.MarkingControl.Tools;
using Calmeno.Editor.ViewModel;
using Calmeno.Api;

namespace Calmeno.Editor.Controls.Wpf {
    /// <summary>
    ///     Interaction logic for ToolPanel.xaml
    /// </summary>
    public partial class ToolPanel{
        /// <summary>
        /// InitializeComponent must run first, since the named buttons and LayoutRoot it creates
        /// are used right after.
        /// </summary>
        public ToolPanel() {
            InitializeComponent();

            // Each button stands for one tool, as in ToolPanelMarkupTools; the toolbar makes the
            // checked one the project's current tool.
            ButtonManualTracking.Tool = EditorTools.Instance.ManualMarkTool;
            ButtonSidebarManual.Tool = EditorTools.Instance.SidebarManualTool;
            ButtonPopupManual.Tool = EditorTools.Instance.PopupManualTool;
            ButtonPictureManual.Tool = EditorTools.Instance.PictureManualTool;
            // Contour and point tracking get a fresh tool for each ToolPanel, while the other
            // buttons share the instances held by EditorTools.Instance.
            ButtonContourTracking.Tool = new ContourTrackingTool();
            ButtonPointTracking.Tool = new PointTrackingTool();
            ButtonColorOpenCVTracking.Tool = EditorTools.Instance.CAMShiftTool;
            // Handlers on LayoutRoot receive Checked and Unchecked as they bubble up from any
            // toggle button inside it, which is why both handlers filter on OriginalSource being a
            // ToolPresenter.
            LayoutRoot.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(ToolPresenterChecked));
            LayoutRoot.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(ToolPresenterUnchecked));

            // Images are set on Loaded rather than here, and the Loaded handler skips them in the
            // designer.
            Loaded += ToolPanel_Loaded;
        }

        /// <summary>
        /// GridSettings shows the settings of the checked tool, with the start and stop buttons
        /// for a tracking tool; the panels work on the tool as their DataContext.
        /// </summary>
        private void ToolPresenterChecked(object sender, RoutedEventArgs e) {
            ToolPresenter presenter = e.OriginalSource as ToolPresenter;
            // A source that is no presenter, or has no tool, leaves the settings already shown
            // untouched.
            if (presenter == null || presenter.Tool == null)
                return;

            // Clearing comes before the type tests, so a tool with no matching settings panel
            // leaves the grid empty when the method returns below.
            GridSettings.Children.Clear();
            ToolBase tool = presenter.Tool;
            UserControl settings = null;
            // The first matching test wins: a tool whose type passes several of these checks gets
            // the earlier panel, so order matters when adding a type.
            if (tool is PointTrackingTool)
                settings = new SettingsPanelPointTracking();
            else if (tool is ContourTrackingTool)
                settings = new SettingsPanelContourTracking();
            else if (tool is CAMShiftTrackingTool)
                settings = new SettingsPanelCAMShift();
            else if (tool is ManualMarkingTool)
                settings = new SettingsPanelManualTracking();
            else if (tool is PenTool)
                settings = new SettingsPanelPen();
            else if (tool is ShapeToolBase)
                settings = new SettingsPanelShape();
            if (settings == null)
                return;

            // Children inherit this DataContext, and ToolPresenterUnchecked compares the first
            // grid child's DataContext with the tool, so this StackPanel has to stay the grid's
            // only child.
            StackPanel panel = new StackPanel { DataContext = tool };
            // ToolPanelAutoTracking goes first, above the tool's own settings, and only for tools
            // derived from AutoTrackingToolBase.
            if (tool is AutoTrackingToolBase)
                panel.Children.Add(new ToolPanelAutoTracking());
            panel.Children.Add(settings);
            GridSettings.Children.Add(panel);
        }

        /// <summary>
        /// The settings of a tool go with its button: once the tool is released (its MarkingControl
        /// is null then), its panel is taken away.
        /// </summary>
        private void ToolPresenterUnchecked(object sender, RoutedEventArgs e) {
            ToolPresenter presenter = e.OriginalSource as ToolPresenter;
            // The grid is cleared only when it still shows this presenter's tool; if another
            // tool's panel is already there, it stays. The cast relies on the first child being
            // the StackPanel added by ToolPresenterChecked.
            if (presenter != null && GridSettings.Children.Count > 0 && ((FrameworkElement)GridSettings.Children[0]).DataContext == presenter.Tool)
                GridSettings.Children.Clear();
        }

        private void ToolPanel_Loaded(object sender, RoutedEventArgs e) {
            // In design mode no images are loaded and no resource URIs are resolved.
            if (!DesignerProperties.GetIsInDesignMode(this)) {
                // The four manual buttons share Manual1.png; each image is looked up by a path
                // under Assets/Toolbars with the assembly name Calmeno.Editor.Controls.
                ImageManualTracking.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Toolbars/Manual1.png", "Calmeno.Editor.Controls"));
                ImagePictureManual.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Toolbars/Manual1.png", "Calmeno.Editor.Controls"));
                ImageSidebarManual.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Toolbars/Manual1.png", "Calmeno.Editor.Controls"));
                ImagePopupManual.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Toolbars/Manual1.png", "Calmeno.Editor.Controls"));
                ImageContour.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Toolbars/AutoCounter1.png", "Calmeno.Editor.Controls"));
                ImagePointTracking.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Toolbars/AutoManual1.png", "Calmeno.Editor.Controls"));
                ImageColorOpenCVTracking.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Toolbars/AutoRectMarkup1.png", "Calmeno.Editor.Controls"));
            }
        }

        #region ToolPanelMarkup
        /// <summary>
        /// These properties only forward to the nested ToolPanelMarkup and keep no state of their
        /// own.
        /// </summary>
        public bool ToggleButtonPen {
            get { return ToolPanelMarkup.ToggleButtonPen; }
            set { ToolPanelMarkup.ToggleButtonPen = value; }
        }

        public bool ToggleButtonEraser {
            get { return ToolPanelMarkup.ToggleButtonEraser; }
            set { ToolPanelMarkup.ToggleButtonEraser = value; }
        }

        public bool ToggleButtonFill {
            get { return ToolPanelMarkup.ToggleButtonFill; }
            set { ToolPanelMarkup.ToggleButtonFill = value; }
        }

        public bool ToggleButtonRect {
            get { return ToolPanelMarkup.ToggleButtonRect; }
            set { ToolPanelMarkup.ToggleButtonRect = value; }
        }

        public bool ToggleButtonEllipse {
            get { return ToolPanelMarkup.ToggleButtonEllipse; }
            set { ToolPanelMarkup.ToggleButtonEllipse = value; }
        }

        public bool ToggleButtonPolyLine {
            get { return ToolPanelMarkup.ToggleButtonPolyLine; }
            set { ToolPanelMarkup.ToggleButtonPolyLine = value; }
        }

        public bool ToggleButtonMarker {
            get { return ToolPanelMarkup.ToggleButtonMarker; }
            set { ToolPanelMarkup.ToggleButtonMarker = value; }
        }

        #endregion

        #region ToolPanelTracking

        /// <summary>
        /// IsChecked is nullable for a three-state toggle, and the null state reads as false.
        /// Setting the property changes the check state, so the settings grid follows through the
        /// handlers added in the constructor.
        /// </summary>
        public bool ToggleButtonManualTracking {
            get
            {
                if (ButtonManualTracking.IsChecked != null)
                {
                    return ButtonManualTracking.IsChecked.Value;
                }
                return false;
            }
            set { ButtonManualTracking.IsChecked = value; }
        }

        public bool ToggleButtonColorOpenCVTracking {
            get
            {
                if (ButtonColorOpenCVTracking.IsChecked != null)
                {
                    return ButtonColorOpenCVTracking.IsChecked.Value;
                }
                return false;
            }
            set { ButtonColorOpenCVTracking.IsChecked = value; }
        }

        public bool ToggleButtonContourTracking {
            get
            {
                if (ButtonContourTracking.IsChecked != null)
                {
                    return ButtonContourTracking.IsChecked.Value;
                }
                return false;
            }
            set { ButtonContourTracking.IsChecked = value; }
        }

        public bool ToggleButtonPointTracking
        {
            get
            {
                if (ButtonPointTracking.IsChecked != null)
                {
                    return ButtonPointTracking.IsChecked.Value;
                }
                return false;
            }
            set { ButtonPointTracking.IsChecked = value; }
        }
        
        /// <summary>
        /// The visibility properties are read-only and report the button's current Visibility.
        /// </summary>
        public Visibility ToggleButtonManualTrackingVisibility 
        { 
            get { return ButtonManualTracking.Visibility; } 
        }

        /// <summary>
        /// Same pattern as ToggleButtonManualTracking: a null check state reads as false.
        /// </summary>
        public bool ToggleButtonSidebarManual {
            get
            {
                if (ButtonSidebarManual.IsChecked != null)
                {
                    return ButtonSidebarManual.IsChecked.Value;
                }
                return false;
            }
            set { ButtonSidebarManual.IsChecked = value; }
        }

        public Visibility ToggleButtonSidebarManualVisibility
        {
            get { return ButtonSidebarManual.Visibility; }
        }

        public bool ToggleButtonPopupManual
        {
            get
            {
                if (ButtonPopupManual.IsChecked != null)
                {
                    return ButtonPopupManual.IsChecked.Value;
                }
                return false;
            }
            set { ButtonPopupManual.IsChecked = value; }
        }

        public Visibility ToggleButtonPopupManualVisibility
        {
            get { return ButtonPopupManual.Visibility; }
        }

        public bool ToggleButtonPictureManual
        {
            get
            {
                if (ButtonPictureManual.IsChecked != null)
                {
                    return ButtonPictureManual.IsChecked.Value;
                }
                return false;
            }
            set { ButtonPictureManual.IsChecked = value; }
        }

        public bool ToggleButtonSelection
        {
            get { return ToolPanelMarkup.ToggleButtonSelection; }
            set { ToolPanelMarkup.ToggleButtonSelection = value; }
        }

        /// <summary>
        /// The name differs from what it forwards to: this reads and writes
        /// ToggleButtonEraserMarker on ToolPanelMarkup.
        /// </summary>
        public bool ToggleButtonMarkerDel
        {
            get { return ToolPanelMarkup.ToggleButtonEraserMarker; }
            set { ToolPanelMarkup.ToggleButtonEraserMarker = value; }
        }

        public Visibility ToggleButtonPictureManualVisibility
        {
            get { return ButtonPictureManual.Visibility; }
        }
        #endregion

        /// <summary>
        /// Unchecks the markup toggles and the manual, color OpenCV, contour and point tracking
        /// buttons by setting each to false; the sidebar, popup and picture manual buttons keep
        /// their state.
        /// </summary>
        public void DeselectTools() {
            ToggleButtonEllipse = false;
            ToggleButtonEraser = false;
            ToolPanelMarkup.ToggleButtonEraserMarker = false;
            ToggleButtonFill = false;
            ToggleButtonMarker = false;
            ToggleButtonPen = false;
            ToggleButtonPolyLine = false;
            ToggleButtonRect = false;
            ToggleButtonSelection = false;
            ToggleButtonManualTracking = false;
            ToggleButtonColorOpenCVTracking = false;
            ToggleButtonContourTracking = false;
            ToggleButtonPointTracking = false;
        }
    }
}
