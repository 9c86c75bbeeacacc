/*
 * Runs one tracking step on demand: the test button grabs a frame at the selected video's size,
 * passes it with the canvas matrix and the selected object's ID to the tracker of the tool bound
 * as DataContext, then redraws the markup.
 */
using System.Windows;
using System.Windows.Controls;
using Calmeno.Editor.Controls.MarkingControl.Tools;
using Calmeno.Editor.ViewModel;
using Calmeno.Api;

namespace Calmeno.Editor.Controls.MarkingControl.Toolbar
{
    public partial class SettingsPanelCAMShift : UserControl
    {
        public SettingsPanelCAMShift()
        {
            InitializeComponent();
        }

        private void ButtonTest_Click(object sender, RoutedEventArgs e)
        {
            // The direct cast throws if DataContext holds any other type.
            AutoTrackingToolBase toolBase = (AutoTrackingToolBase) DataContext;
            VideoFile file = AvsProject.CurrentProject.Videos.SelectedItem;

            toolBase.Tracker.Process(
                ApiHelper.VideoFrameCatcher.GetImage((int) file.VideoWidth, (int) file.VideoHeight),
                toolBase.MarkingControl.CanvasMarkup.Matrix,
                toolBase.MarkingControl.SelectedActiveObject.ID);

            // Redrawing after Process is what makes the tracker's result visible on the canvas.
            toolBase.MarkingControl.CanvasMarkup.DrawMarkup();
        }
    }
}
