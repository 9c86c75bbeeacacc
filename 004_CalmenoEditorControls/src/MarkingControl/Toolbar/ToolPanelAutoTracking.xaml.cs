using System.Windows;
using System.Windows.Controls;
using Calmeno.Editor.Controls.MarkingControl.Tools;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Controls.MarkingControl.Toolbar
{
    /// <summary>
    /// Interaction logic for ToolPanelAutoTracking.xaml
    /// </summary>
    public partial class ToolPanelAutoTracking : UserControl
    {
        public ToolPanelAutoTracking()
        {
            InitializeComponent();
        }

        private void ButtonAutoMarkingStart_Click(object sender, RoutedEventArgs e)
        {
            MarkupToolBase DataContextAsMarkupToolBase = (MarkupToolBase)DataContext;
            MarkingControl markingControlAsMarkingControl = DataContextAsMarkupToolBase.MarkingControl;
            // Tracking starts on the marking control's current tool, not the DataContext tool.
            // Either cast throws InvalidCastException if the tool is of another type.
            AutoTrackingToolBase AutoTrackingToolBaseToBe = (AutoTrackingToolBase)markingControlAsMarkingControl.CurrentMarkupTool;

            AutoTrackingToolBaseToBe.StartTracking();
        }

        private void ButtonAutoMarkingStop_Click(object sender, RoutedEventArgs e)
        {
            MarkupToolBase DataContextAsMarkupToolBase = (MarkupToolBase)DataContext;
            MarkingControl markingControlAsMarkingControl = DataContextAsMarkupToolBase.MarkingControl;
            // This cast comes before the state change, so a tool of the wrong type throws before
            // the view is switched back to the still image.
            AutoTrackingToolBase AutoTrackingToolBaseToBe = (AutoTrackingToolBase)markingControlAsMarkingControl.CurrentMarkupTool;

            markingControlAsMarkingControl.CurrentState = VideoState.Paused;

            AutoTrackingToolBaseToBe.StopMarking();
        }
    }
}
