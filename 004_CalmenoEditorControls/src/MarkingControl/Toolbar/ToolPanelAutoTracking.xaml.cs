/*
 * Toolbar panel whose start and stop buttons drive auto-tracking. Each handler reaches the marking
 * control through the tool in DataContext, casts the control's current tool to
 * AutoTrackingToolBase and calls it.
 */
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
            // DataContext must hold a MarkupToolBase, and the current tool must be an
            // AutoTrackingToolBase; otherwise these casts throw InvalidCastException.
            MarkupToolBase contextTool = (MarkupToolBase)DataContext;
            MarkingControl markingControl = contextTool.MarkingControl;
            AutoTrackingToolBase trackingTool = (AutoTrackingToolBase)markingControl.CurrentMarkupTool;

            trackingTool.StartTracking();
        }

        private void ButtonAutoMarkingStop_Click(object sender, RoutedEventArgs e)
        {
            MarkupToolBase contextTool = (MarkupToolBase)DataContext;
            MarkingControl markingControl = contextTool.MarkingControl;
            AutoTrackingToolBase trackingTool = (AutoTrackingToolBase)markingControl.CurrentMarkupTool;

            // The video is set to paused first, then marking is stopped.
            markingControl.CurrentState = VideoState.Paused;

            trackingTool.StopMarking();
        }
    }
}
