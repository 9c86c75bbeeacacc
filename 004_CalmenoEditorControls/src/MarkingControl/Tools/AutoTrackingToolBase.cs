/*
 * Drives automatic object tracking in the marking control from a DispatcherTimer. StartTracking
 * runs the tracker once on the frame already shown, redraws, hands the encoded markup matrix to
 * the shared _processMarkup command and starts the timer. Each tick then moves the selected video
 * forward one frame and repeats those steps on it. The timer interval follows TrackingSpeed
 * through the class's own PropertyChanged handler. StartTracking and every tick use _tracker,
 * which this class never assigns.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using Calmeno.Api;
using Calmeno.AutoTracking;
using Calmeno.Editor.Commands;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    /// <summary>
    /// Advances the selected video one frame per timer tick and runs the tracker on each new frame,
    /// until the last frame, the tracker losing the object (IsNeedStop) or StopMarking.
    /// </summary>
    public abstract class AutoTrackingToolBase : MarkupSelectionTool
    {
        public DispatcherTimer Timer { get;private set; }
        public double TrackingSpeed
        {
            get { return _trackingSpeed; }
            set
            {
                _trackingSpeed = value;
                OnPropertyChanged("TrackingSpeed");
            }
        }
        protected AutoTrackerBase _tracker;
        
        public AutoTrackerBase Tracker
        {
            get { return _tracker; }
        }

        double _trackingSpeed; 

        protected AutoTrackingToolBase()
        {
            // StartTracking assigns TrackingSpeed before Timer.Start, and that setter always
            // raises PropertyChanged, so an interval is set before the first tick.
            Timer = new DispatcherTimer();
            Timer.Tick += Timer_Tick;
            PropertyChanged += AutoTrackingToolBase_PropertyChanged;

        }

        void AutoTrackingToolBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TrackingSpeed")
            {
                double interval = 200;
                if (TrackingSpeed > 0)
                {
                    // Assumes 25 frames per second: speed 1 gives 1000 / 25 = 40 ms per frame,
                    // speed 2 gives 20 ms and speed 0.5 gives 80 ms.
                    interval = 1000 / (25 * TrackingSpeed);
                }
                else
                {
                    // A zero or negative speed falls back to 40 ms, the same as speed 1.
                    interval = 40;
                }
                Timer.Interval = TimeSpan.FromMilliseconds(interval);
            }
        }

        public void StartTracking()
        {
            // If the tracker cannot mark, nothing happens: the state, the timer and the video all
            // stay as they were.
            if (_tracker.CanDoAutomarking)
            {
                _tracker.Begin();
                _markingControl.CurrentState = VideoState.AutoTracking;
                TrackingSpeed = _markingControl.TrackingSpeed;
                // This first Process call handles the current frame before any tick advances the
                // video.
                _tracker.Process(ApiHelper.VideoFrameCatcher.GetImage((int)AvsProject.CurrentProject.Videos.SelectedItem.VideoWidth, (int)AvsProject.CurrentProject.Videos.SelectedItem.VideoHeight), _markingControl.CanvasMarkup.Matrix, _markingControl.SelectedActiveObject.ID);
                _markingControl.CanvasMarkup.DrawMarkup();
                MarkupToolBase._processMarkup.Execute(_markingControl.CanvasMarkup.Matrix.Encode());
                Timer.Start();
            }
        }

        protected virtual void Timer_Tick(object sender, EventArgs e)
        {
            // Picks up speed changes made on the marking control while tracking runs.
            if (TrackingSpeed != _markingControl.TrackingSpeed)
            {
                TrackingSpeed = _markingControl.TrackingSpeed;
            }
            VideoFile Video = AvsProject.CurrentProject.Videos.SelectedItem;
     
            // Stops at the last frame index, DurationFrames - 1; with 250 frames, a tick at frame
            // 249 stops instead of advancing.
            if (Video.CurrentVideoFrame >= Video.DurationFrames - 1)
            {
                StopMarking();
                return;
            }
            
            AvsProject.CurrentProject.Videos.SelectedItem.CurrentVideoFrame = AvsProject.CurrentProject.Videos.SelectedItem.CurrentVideoFrame + 1;
           
            
            _tracker.Process(ApiHelper.VideoFrameCatcher.GetImage((int)AvsProject.CurrentProject.Videos.SelectedItem.VideoWidth, (int)AvsProject.CurrentProject.Videos.SelectedItem.VideoHeight), _markingControl.CanvasMarkup.Matrix, _markingControl.SelectedActiveObject.ID);
            // A tracker that lost the object marks nothing on this frame, and tracking ends here.
            if (_tracker.IsNeedStop)
            {
                StopMarking();
                return;
            }
            _markingControl.CanvasMarkup.DrawMarkup();
            MarkupToolBase._processMarkup.Execute(_markingControl.CanvasMarkup.Matrix.Encode());
        }

        public override void StopMarking()
        {
            // The control returns to Paused, the tracker is ended and the timer is stopped, so no
            // later tick calls Process.
            base.StopMarking();
            _markingControl.CurrentState = VideoState.Paused;
            _tracker.End();
            Timer.Stop();

        }
    }
}
