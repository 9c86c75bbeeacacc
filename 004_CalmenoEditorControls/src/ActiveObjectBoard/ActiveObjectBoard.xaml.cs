/*
 * Hosts the timeline board and keeps its view model, the ruler's frame selection and the timeline
 * scale in step with the current project and its selected video. The constructor links the
 * ScenarioBoard and the tool buttons, then subscribes to project changes and runs that handler
 * once. A project change rebinds the selected-video handler, which rebinds the ruler's
 * SelectedRange and recomputes the scale. UpdateTimeline derives FrameWidth, VirtualWidth and the
 * scroll range from the zoom, the video length and the ruler width, then has ScenarioBoard redraw
 * its thumbs. The selected active object is mirrored both ways between the project and the list.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Calmeno.Api;
using Calmeno.Editor.Commands;
using Calmeno.Editor.Controls.ActiveObjectBoard.Tools;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Controls.ActiveObjectBoard
{
    /// <summary>
    /// Timeline board: a row per active object (ActiveObjectElement and its markup strip), the
    /// frame ruler, the start scenario's strip and the tools that add scenario commands.
    /// The DataContext is an ActiveObjectBoardVm of the current project.
    /// </summary>
    public partial class ActiveObjectBoard : UserControl
    {
        /// <summary>
        /// Shared by every board, like the commands of ActiveObjectElement.
        /// </summary>
        public static readonly DeleteActiveObject DeleteCommand = new DeleteActiveObject();
        internal static readonly DeleteStartScenarioCommand _deleteStartScenarioCommand = new DeleteStartScenarioCommand();

        /// <summary>
        /// Kept so the selection handlers can be removed from the old project when the current
        /// project changes.
        /// </summary>
        private AvsProject _project;
        /// <summary>
        /// The video whose PropertyChanged is subscribed; kept for the same reason as _project.
        /// </summary>
        private VideoFile _video;

        /// <summary>
        /// 0 fits the whole video into the visible width; each step doubles the frame width.
        /// </summary>
        public int Zoom
        {
            // The slider value is truncated to an int, so a fractional position falls to the lower
            // zoom step.
            get { return (int)ZoomSlider.Value; }
        }

        public ActiveObjectBoard()
        {
            InitializeComponent();

            // ScenarioBoard reads the Ruler through this reference and draws nothing while it is
            // null, so this must come before any update reaches it.
            ScenarioBoard._board = this;
            // The board's Toolbar makes a pressed button's tool the project's current tool and
            // releases the buttons when another tool (or none) becomes current.
            LinkToolButton.Tool = new LinkTool();
            PauseToolButton.Tool = new PauseTool();
            CycleToolButton.Tool = new CycleTool();
            // A wider or narrower ruler changes the fit width, so the frame width and scroll range
            // are recomputed.
            Ruler.SizeChanged += (sender, e) => UpdateTimeline();

            AvsProject.CurrentProjectChanged += AvsProject_CurrentProjectChanged;
            // Run once for the project that is already current; the event only reports later
            // changes.
            AvsProject_CurrentProjectChanged(null, EventArgs.Empty);
        }

        private void ActiveObjectBoard_Loaded(object sender, RoutedEventArgs e)
        {
            ImageLinkTool.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/ActiveObjectBoard/LinkStart.png", "Calmeno.Editor.Controls"));
            ImagePauseTool.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/ActiveObjectBoard/Pause.png", "Calmeno.Editor.Controls"));
            ImageCycleTool.Source = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/ActiveObjectBoard/CycleStart.png", "Calmeno.Editor.Controls"));
        }

        private void AvsProject_CurrentProjectChanged(object sender, EventArgs e)
        {
            if (_project != null)
            {
                // Unsubscribes from the old project first, so its selection changes no longer
                // reach this board.
                _project.Videos.SelectedItemChanged -= Videos_SelectedItemChanged;
                _project.ActiveObjects.SelectedItemChanged -= ActiveObjects_SelectedItemChanged;
            }
            _project = AvsProject.CurrentProject;
            DataContext = _project != null ? new ActiveObjectBoardVm(_project) : null;
            if (_project != null)
            {
                _project.Videos.SelectedItemChanged += Videos_SelectedItemChanged;
                _project.ActiveObjects.SelectedItemChanged += ActiveObjects_SelectedItemChanged;
            }
            // Called even when there is no project, so the old video is released and the ruler's
            // binding is cleared.
            Videos_SelectedItemChanged(null, EventArgs.Empty);
        }

        private void Videos_SelectedItemChanged(object sender, EventArgs e)
        {
            // Stops listening to the previously selected video before switching.
            if (_video != null)
                _video.PropertyChanged -= Video_PropertyChanged;
            _video = _project != null ? _project.Videos.SelectedItem : null;
            if (_video != null)
            {
                _video.PropertyChanged += Video_PropertyChanged;
                // The ruler's drag selects the video's frames, which the video view, the players
                // and the markup commands read.
                Ruler.SetBinding(Ruler.SelectedRangeProperty, new Binding("SelectedRange") { Source = _video, Mode = BindingMode.TwoWay });
            }
            else
            {
                // With no video selected the ruler is unbound, so a drag no longer writes into the
                // previous video.
                BindingOperations.ClearBinding(Ruler, Ruler.SelectedRangeProperty);
            }
            UpdateTimeline();
        }

        private void Video_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the video's length affects the scale; its other property changes are ignored.
            if (e.PropertyName == "DurationFrames")
                UpdateTimeline();
        }

        private void ActiveObjects_SelectedItemChanged(object sender, EventArgs e)
        {
            ActiveObjectBoardVm vm = DataContext as ActiveObjectBoardVm;
            if (vm != null && vm.MarkupStrips != null)
                ActiveObjectList.SelectedItem = vm.MarkupStrips.FirstOrDefault(strip => strip.ActiveObject == _project.ActiveObjects.SelectedItem);
        }

        private void ActiveObjectList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MarkupStripVm strip = ActiveObjectList.SelectedItem as MarkupStripVm;
            // The inequality check stops the two selection handlers from setting each other in a
            // loop.
            if (strip != null && _project.ActiveObjects.SelectedItem != strip.ActiveObject)
                _project.ActiveObjects.SelectedItem = strip.ActiveObject;
        }

        private void MarkupStrip_Loaded(object sender, RoutedEventArgs e)
        {
            ActiveObjectMarkupStrip strip = (ActiveObjectMarkupStrip)sender;
            // Binding every strip to the ruler makes all rows share one frame width, scroll offset
            // and width.
            strip.ActiveObjectBoard = this;
            strip.SetBinding(ActiveObjectMarkupStrip.FrameWidthProperty, new Binding("FrameWidth") { Source = Ruler });
            strip.SetBinding(ActiveObjectMarkupStrip.CurrentScrollValueProperty, new Binding("ScrollValue") { Source = Ruler });
            strip.SetBinding(ActiveObjectMarkupStrip.VirtualWidthProperty, new Binding("VirtualWidth") { Source = Ruler });
            strip.SetBinding(ActiveObjectMarkupStrip.VisibleWidthProperty, new Binding("ActualWidth") { Source = Ruler });
        }

        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateTimeline();
        }

        private void TimelineScroll_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Setting ScrollValue redraws the ruler through its property callback, but thumb
            // positions are fixed when built, so the scenario board is rebuilt too.
            Ruler.ScrollValue = TimelineScroll.Value;
            ScenarioBoard.UpdateBoard();
        }

        /// <summary>
        /// Sets the frame width from the zoom and the video's length, and the scroll range from
        /// the timeline's width.
        /// </summary>
        private void UpdateTimeline()
        {
            // Slider or ruler events can fire while InitializeComponent is still connecting named
            // elements, when these fields are still null.
            if (Ruler == null || TimelineScroll == null)
                return;
            double frames = _video != null ? _video.DurationFrames : 0;
            // Example: a ruler 800 px wide and 400 frames give a fit width of 2; at zoom 1
            // FrameWidth is 4, VirtualWidth 1600 and the scroll maximum 800. With no video or zero
            // width the fit width is 1.
            double fitWidth = frames > 0 && Ruler.ActualWidth > 0 ? Ruler.ActualWidth / frames : 1;
            Ruler.FrameWidth = fitWidth * Math.Pow(2, Zoom);
            Ruler.VirtualWidth = frames * Ruler.FrameWidth;
            // Clamped at 0 when the whole timeline fits in view, so the scrollbar has no range.
            TimelineScroll.Maximum = Math.Max(0, Ruler.VirtualWidth - Ruler.ActualWidth);
            TimelineScroll.ViewportSize = Ruler.ActualWidth;
            TimelineScroll.LargeChange = Ruler.ActualWidth;
            // Thumb positions depend on FrameWidth, so the scenario strip is rebuilt after every
            // scale change.
            ScenarioBoard.UpdateBoard();
        }
    }
}
