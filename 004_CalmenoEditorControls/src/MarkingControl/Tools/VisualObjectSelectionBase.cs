/*
 * Acts as the base selection tool for visual objects on the marking canvas. It attaches to a
 * marking control, follows that control's selected active object and keeps pivot handles on the
 * visual-objects canvas. Dragging the manual-tracking pivot runs a manual-tracking session: the
 * left button starts a timer, and each tick records the location marker against a frame offset and
 * advances the video. Releasing the button, or reaching the video's end, stops the timer, and
 * StopVirtualMarking turns the recorded markers into markup over frame ranges and clears the
 * session. Subclasses keep _locationMarker current in UpdatePivots and apply it in
 * SetMarkersManual.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Calmeno.Editor.Commands;
using Calmeno.Editor.ViewModel;
using Calmeno.Markup;

namespace Calmeno.Editor.Controls.MarkingControl.Tools

{
    public abstract class VisualObjectSelectionBase : SelectionToolBase
    {
        #region Private vars

        /// <summary>
        /// Mirrors the marking control's selected active object while it is attached; its
        /// PropertyChanged is subscribed to SelectedObjectPropertyChanged and unsubscribed on
        /// detach or selection change.
        /// </summary>
        protected ActiveObject _selectedObject;
        protected ChangeActiveObjectProperties _changeActiveObjectProperties;
        /// <summary>
        /// Rebuilt on every attach, so it always pairs the current _processMarkup with the
        /// property-change command for the current object.
        /// </summary>
        protected BatchCommand _batchCommand;
        protected PathWrapper _pathWrapper;
        /// <summary>
        /// The selected object's location marker in the current frame, or null when there is none;
        /// tracking reads and records it on every tick.
        /// </summary>
        protected Marker _locationMarker;

        protected Pivot _manualTracking;

        /// <summary>
        /// The marker recorded last during tracking. Starting at (0,0) means a marker sitting at
        /// the origin is not recorded by the moved-check on the first tick.
        /// </summary>
        Marker _lastLocationMarker = new Marker(0, 0);

        #endregion

        #region Public Properties

        private VisualObjectToolMode _visualObjectToolMode;
        public VisualObjectToolMode VisualObjectToolMode
        {
            get { return _visualObjectToolMode; }
            set
            {
                _visualObjectToolMode = value;
                OnPropertyChanged("VisualObjectToolMode");
            }
        }

        /// <summary>
        /// Setting this raises PropertyChanged, and the class's own handler recomputes the timer
        /// interval from it.
        /// </summary>
        private double _trackingSpeed;
        public double TrackingSpeed
        {
            set
            {
                _trackingSpeed = value;
                OnPropertyChanged("TrackingSpeed");
            }
            get { return _trackingSpeed; }
        }

        private DispatcherTimer _timer;
        public DispatcherTimer Timer
        {
            get { return _timer; }
            private set { _timer = value; }
        }

        /// <summary>
        /// The video frame where the drag began. VirtualEndFrame and the FrameMarkers keys are
        /// offsets from it, added to it to give absolute frames.
        /// </summary>
        private uint _virtualStartFrame;
        public uint VirtualStartFrame
        {
            get { return _virtualStartFrame; }
            set { _virtualStartFrame = value; }
        }

        private uint _virtualEndFrame;
        public uint VirtualEndFrame
        {
            get { return _virtualEndFrame; }
            set { _virtualEndFrame = value; }
        }

        /// <summary>
        /// Keyed by frame offset, so StopVirtualMarking walks the markers in frame order. Adding a
        /// key that is already present throws.
        /// </summary>
        protected SortedList<uint, Marker> FrameMarkers = new SortedList<uint, Marker>();

        #endregion

        #region Constructor & Initialize

        /// <summary>
        /// Pivots inherited from the base get z-index 200 and start collapsed. The manual-tracking
        /// pivot is added after those loops, so it keeps its default visibility and sits at 199,
        /// below the other pivots where they overlap.
        /// </summary>
        protected VisualObjectSelectionBase()
        {
            _changeActiveObjectProperties = new ChangeActiveObjectProperties();

            // Initialize pivots
            foreach (Pivot pivot in _pivots.Values)
            {
                pivot.SetValue(Panel.ZIndexProperty, 200);
            }
            foreach (Pivot pivot in _pivots.Values)
            {
                pivot.Visibility = Visibility.Collapsed;
            }

            _manualTracking = new Pivot(GrabType.ManualTracking, new PivotCenterPresenter());
            _pivots.Add(GrabType.ManualTracking, _manualTracking);
            _manualTracking.MouseLeftButtonDown += ManualTrackingLeftButtonDown;
            _manualTracking.MouseMove += ManualTrackingMouseMove;
            _manualTracking.MouseLeftButtonUp += ManualTrackingMouseLeftButtonUp;
            _manualTracking.MouseEnter += ManualTrackingMouseEnter;
            _manualTracking.MouseLeave += ManualTrackingMouseLeave;
            _manualTracking.HorizontalAlignment = HorizontalAlignment.Left;
            _manualTracking.VerticalAlignment = VerticalAlignment.Top;
            _manualTracking.SetValue(Panel.ZIndexProperty, 199);

            // TrackingSpeed is still 0 here, so the interval resolves to 20 ms; later speeds come
            // through the PropertyChanged handler. Render priority ties ticks to the dispatcher's
            // render work.
            Timer = new DispatcherTimer(DispatcherPriority.Render);
            var interval = 200.0;
            if (TrackingSpeed > 0)
            {
                interval = 1000.0 / (50.0 * TrackingSpeed);
            }
            else
            {
                interval = 20.0;       // Fastest.
            }

            Timer.Interval = TimeSpan.FromMilliseconds(interval);
            Timer.Tick += TimerTick;
        
            PropertyChanged += VisualObjectSelectionBase_PropertyChanged;
        }

        /// <summary>
        /// Interval is 1000 / (50 × speed) ms: speed 1 gives 20 ms, speed 2 gives 10 ms, speed 0.5
        /// gives 40 ms. Zero or negative speed falls back to 20 ms.
        /// </summary>
        void VisualObjectSelectionBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TrackingSpeed")
            {
                var interval = 200.0;
                if (TrackingSpeed > 0)
                {
                    interval = 1000.0 / (50.0 * TrackingSpeed);
                }
                else
                {
                    interval = 20.0;       // Fastest.
                }
                Timer.Interval = TimeSpan.FromMilliseconds(interval);
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// On a new selection in the marking control, the tool stops being the current tool and
        /// drops its subscription to the old object. It does not point _selectedObject at the new
        /// one; that happens on the next attach.
        /// </summary>
        private void SelectedObjectChanged(object sender, EventArgs e)
        {
            if (_markingControl.CurrentMarkupTool == this)
                _markingControl.CurrentMarkupTool = null;
            if (_selectedObject != null)
                _selectedObject.PropertyChanged -= SelectedObjectPropertyChanged;

        }

        protected virtual void SelectedObjectPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        #endregion

        /// <summary>
        /// While tracking is running, a map-list change re-applies the manual marker and redraws
        /// both canvases so the drag stays visible. Pivots are refreshed in every case.
        /// </summary>
        private void CurrentObjectMapListChanged(object sender, EventArgs e)
        {
          
            if (Timer.IsEnabled)
            {
                SetMarkersManual();
                _markingControl.CanvasVisualObjects.DrawMarkup();
                _markingControl.CanvasMarkup.DrawMarkup();
            }
            
            UpdatePivots();
        }

        protected virtual void SetMarkersManual(){ }

        #region Private/Protected Methods

        /// <summary>
        /// Detach from the previous control first (events, selection, pivots), then attach to the
        /// new one, and only then call the base.
        /// </summary>
        protected override void UpdateMarkingControl()
        {
            if (_prevMarkingControlValue != null)
            {
                _prevMarkingControlValue.SelectedActiveObjectChanged -= SelectedObjectChanged;
                if (_selectedObject != null)
                    _selectedObject.PropertyChanged -= SelectedObjectPropertyChanged;
                _selectedObject = null;
                _changeActiveObjectProperties.ActiveObject = null;
                _prevMarkingControlValue.CurrentObjectMapListChanged -= CurrentObjectMapListChanged;

                // The LeftBottom pivot serves as the sign that this tool's pivots were added to
                // that canvas.
                if (_prevMarkingControlValue.CanvasVisualObjects.Children.Contains(_pivots[GrabType.LeftBottom]))
                {
                    foreach (Pivot pivot in _pivots.Values)
                    {
                        _prevMarkingControlValue.CanvasVisualObjects.Children.Remove(pivot);
                    }
                }
            }
            if (_markingControl != null)
            {
                if (_markingControl.SelectedActiveObject == null)
                {
                    // With no selection the last project object is picked, e.g. 3 objects give
                    // index 2. An empty list gives −1, and nothing is selected.
                    var index = AvsProject.CurrentProject.ActiveObjects.Count - 1;
                    if (index >= 0)
                        _markingControl.SelectedActiveObject = AvsProject.CurrentProject.ActiveObjects[index];
                }

                _markingControl.SelectedActiveObjectChanged += SelectedObjectChanged;
                _selectedObject = _markingControl.SelectedActiveObject;
                if (_selectedObject != null)
                    _selectedObject.PropertyChanged += SelectedObjectPropertyChanged;
                _changeActiveObjectProperties.ActiveObject = _selectedObject;

                _batchCommand = new BatchCommand(_processMarkup, _changeActiveObjectProperties);

                _markingControl.CurrentObjectMapListChanged += CurrentObjectMapListChanged;
                foreach (Pivot pivot in _pivots.Values)
                {
                    _markingControl.CanvasVisualObjects.Children.Add(pivot);
                }
                UpdatePivots();
            }
            base.UpdateMarkingControl();
        }

        /// <summary>
        /// After the base handling, the cursor image is swapped for the pivot-specific one and
        /// shown.
        /// </summary>
        protected override void PivotMouseEnter(object sender, MouseEventArgs e)
        {
            base.PivotMouseEnter(sender, e);

            UpdatePivotCursor((Pivot)sender);
            _markingControl.ShowCursorImage();
        }

        protected void HidePivots()
        {
            foreach (Pivot pivot in _pivots.Values)
            {
                pivot.Visibility = Visibility.Collapsed;
            }
        }

        protected abstract void UpdatePivots();

        /// <summary>
        /// Places the object's first markers in the current frame.
        /// </summary>
        public abstract void DrawDefault();

        /// <summary>
        /// A static object (behaviour Static) with no location marker in the current frame gets its
        /// first one, when a video is selected and the object is not locked. UpdatePivots has just
        /// looked for the marker.
        /// </summary>
        protected void DrawDefaultIfStaticWithoutMarker(EnableBehaviour behaviour)
        {
            // Only a Static object with no marker in this frame gets default markers, and only
            // when a video is selected and the object is not blocked.
            if (behaviour == EnableBehaviour.Static && _locationMarker == null &&
                _markingControl.SelectedVideo != null && _selectedObject.IsNotBlocked)
            {
                DrawDefault();
            }
        }

        #endregion

        internal override void UpdateSize()
        {
            UpdatePivots();
        }

        /// <summary>
        /// Clamps the point in place (it is passed by ref) to matrix cells [0, Width−1] × [0,
        /// Height−1] and then writes it into the marker by truncation. For example, with width 100,
        /// X = 120 becomes 99, and X = 3.7 is stored as 3. A null marker still gets the caller's
        /// point clamped.
        /// </summary>
        protected virtual void MoveMarker(ref Point location, Marker marker)
        {
            if (location.X < 0)
            {
                location.X = 0;
            }
            if (location.X > _markingControl.CanvasMarkup.Matrix.Width - 1)
            {
                location.X = _markingControl.CanvasMarkup.Matrix.Width - 1;
            }
            if (location.Y < 0)
            {
                location.Y = 0;
            }
            if (location.Y > _markingControl.CanvasMarkup.Matrix.Height - 1)
            {
                location.Y = _markingControl.CanvasMarkup.Matrix.Height - 1;
            }
            if (marker != null)
            {
                marker.X = (ushort) location.X;
                marker.Y = (ushort) location.Y;
            }
        }

        /// <summary>
        /// A blocked object aborts the press without marking it handled. A null selection does not
        /// stop tracking from starting.
        /// </summary>
        protected virtual void ManualTrackingLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_selectedObject != null)
                if (_selectedObject.IsNotBlocked==false) return;

            _dragStartPointMatrix = GetMatrixPosition(e);

            e.Handled = true;
            _markingControl.CursorImage.Source = _cursors[SelectionCursorType.HandDrag];
            _markingControl.CurrentState = VideoState.ManualTracking;
            // The speed is copied from the marking control at each press, which also resets the
            // timer interval through PropertyChanged.
            TrackingSpeed = _markingControl.TrackingSpeed;
            CaptureMouse(_manualTracking);

                VirtualMarkupInit();

            Timer.Start();
        }

        /// <summary>
        /// The offset starts at 1, so no recorded marker ever gets key 0.
        /// </summary>
        public void VirtualMarkupInit()
        {
            VirtualStartFrame = AvsProject.CurrentProject.Videos.SelectedItem.CurrentVideoFrame;
            VirtualEndFrame = 1;

            FrameMarkers.Clear();
        }


        protected virtual void ManualTrackingMouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// The timer is checked because TimerTick may already have stopped it at the video's end
        /// and committed the markup; committing only while it runs avoids a second
        /// StopVirtualMarking.
        /// </summary>
        protected virtual void ManualTrackingMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseMouse();

            _markingControl.CursorImage.Source = _cursors[SelectionCursorType.HandFree];
            _markingControl.CursorImageOffset.X = -12;
            _markingControl.CursorImageOffset.Y = -1;
            e.Handled = true;
            _markingControl.CurrentState = VideoState.Paused;
            if (Timer.IsEnabled)
            {
                Timer.Stop();
                StopVirtualMarking();
            }
        }

        protected virtual void ManualTrackingMouseEnter(object sender, MouseEventArgs e)
        {
            UpdatePivotCursor((Pivot)sender);
            _markingControl.ShowCursorImage();
        }
        /// <summary>
        /// While the pivot holds mouse capture, hiding the cursor is only flagged, so the drag
        /// cursor survives leaving the pivot's bounds.
        /// </summary>
        protected virtual void ManualTrackingMouseLeave(object sender, MouseEventArgs e)
        {
            if (_mouseCaptureControl == _manualTracking)
            {
                _isNeedHideCursorImage = true;
            }
            else
            {
                _markingControl.HideCursorImage();
            }
        }

        /// <summary>
        /// Tracking stops at the last frame, DurationFrames − 1: with 100 frames, it stops when
        /// frame 99 is reached.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            VideoFile video = AvsProject.CurrentProject.Videos.SelectedItem;
            if (video.CurrentVideoFrame >= video.DurationFrames - 1)
            {
                // Stop playing video and stop marking
                _timer.Stop();
                StopVirtualMarking();
            }
                // If CurrentVideoFrame == (uint)(-1), playing crashed with an overflow exception.
                // It happened if the video file start frame is 1.
            else if (video.CurrentVideoFrame > video.DurationFrames)
            {
                _timer.Stop();
                StopVirtualMarking();
            }
            else
            {
                StartVirtualMarking();           
            }
        }



        /// <summary>
        /// Records the marker only when its coordinates differ from the last recorded one. Then
        /// both the offset and the video frame advance by the speed truncated to uint, with a
        /// minimum of 1. Example: start frame 50 and speed 2. The first tick records at key 1, the
        /// offset moves to 3, the video reports (50, 3, object ID), and the frame moves to 52.
        /// </summary>
        public void StartVirtualMarking()
        {
            if ((_lastLocationMarker.X != _locationMarker.X) || (_lastLocationMarker.Y != _locationMarker.Y))
            {
                _lastLocationMarker = _locationMarker;

                if (VirtualEndFrame == 0)
                    VirtualEndFrame+=1;
                FrameMarkers.Add(VirtualEndFrame, _locationMarker);
            }

            // A Static object that has not moved yet still gets one marker at the current offset,
            // so StopVirtualMarking has something to apply.
            if ((_selectedObject.SidebarBehaviour == EnableBehaviour.Static) && (FrameMarkers.Count == 0))
            {
                FrameMarkers.Add(VirtualEndFrame, _locationMarker);
            }
            SetMarkersManual();

            ActiveObject ao = _markingControl.SelectedActiveObject;
            VideoFile video = AvsProject.CurrentProject.Videos.SelectedItem;

            uint speed = (uint)TrackingSpeed;
            if (speed == 0)
                speed = 1;
            
            VirtualEndFrame += speed;

            video.OnChangeVirtualMarkup(VirtualStartFrame, VirtualEndFrame, _markingControl.SelectedActiveObject.ID);
            video.CurrentVideoFrame += speed;
        }
        /// <summary>
        /// Replays the markers in key order. Each marker covers from the previous marker's frame up
        /// to its own key frame; the last marker covers up to the end of the virtual range.
        /// Example: start 50, keys {1:A, 5:B, 8:C}, offset 12. A marks 50–51, B marks 51–55, and C
        /// marks 55–62.
        /// </summary>
        public void StopVirtualMarking()
        {
            _manualTracking.ReleaseMouseCapture();
            
            VideoFile video = AvsProject.CurrentProject.Videos.SelectedItem;
            uint endFrame = VirtualEndFrame + VirtualStartFrame;
            video.CurrentVideoFrame = VirtualStartFrame;
            uint startFrame = VirtualStartFrame;
            // Counted before the fallback marker below is added. When only the fallback exists,
            // the count is 0, so the else branch runs, and its key equals VirtualEndFrame, giving
            // the same end frame.
            int index = FrameMarkers.Count;

            try
            {
                if (FrameMarkers.Count == 0)
                {
                    if (_locationMarker != null)
                    {
                        FrameMarkers.Add(VirtualEndFrame, _locationMarker);
                    }
                }
                
                double i = 0;
                foreach (var pair in FrameMarkers)
                {
                    if (i == index - 1)
                    { // last iter
                        if (index != 1 && i != 0)
                            startFrame = endFrame;
                        endFrame = VirtualEndFrame + VirtualStartFrame;
                    }
                    else
                    {
                        if (index != 1 && i != 0)
                            startFrame = endFrame;
                        endFrame = VirtualStartFrame + pair.Key;
                    }

                    // Ranges are clipped to the last video frame: with 100 frames, an end of 105
                    // becomes 99, and a start past it becomes 99 too.
                    if (endFrame > video.DurationFrames - 1)
                    {
                        if (startFrame > video.DurationFrames - 1)
                            startFrame = (uint)video.DurationFrames - 1;
                        endFrame = (uint)video.DurationFrames - 1;
                    }

                    video.CurrentVideoFrame = startFrame;

                    // Each range's marker is made current and pushed through SetMarkersManual
                    // before GetMarkersList reads it for the range.
                    _locationMarker = pair.Value;
                    SetMarkersManual();

                    // marking all between
                    _processMarkup.ExecuteExt2(null, startFrame, endFrame, GetMarkersList());
                    video.CurrentVideoFrame = endFrame;
                    startFrame = VirtualStartFrame + pair.Key;
                    i++;
                }
            }
            finally { }
            // This leaves the video on the last frame the session reached. The state is then reset
            // so the next press starts clean, and the video is told the virtual markup has ended.
            video.CurrentVideoFrame = VirtualEndFrame + VirtualStartFrame - 1;

            FrameMarkers.Clear();
            VirtualStartFrame = 0;
            VirtualEndFrame = 0;

            video.OnEndChangeVirtualMarkup(this, null);
        }

        /// <summary>
        /// Returns one marker built from the current location and the object ID cast to Int16;
        /// subclasses can override this to supply more markers per frame.
        /// </summary>
        protected virtual IList<Marker> GetMarkersList()
        {
            return new List<Marker>()
                {
                    new Marker() 
                    { 
                        IdActiveObject = (Int16)_selectedObject.ID, 
                        X = _locationMarker.X, 
                        Y = _locationMarker.Y 
                    }
                };
        }

        /// <summary>
        /// The hand cursor shows the drag image while this tool holds capture on the
        /// manual-tracking pivot and the free image otherwise; both use the same offset (−12, −1).
        /// </summary>
        protected override void UpdatePivotCursor(Pivot pivot)
        {
            base.UpdatePivotCursor(pivot);

            if (pivot.GrabType == GrabType.ManualTracking)
            {
                if (_mouseCaptureControl == _manualTracking)
                {                    
                    _markingControl.CursorImage.Source = _cursors[SelectionCursorType.HandDrag];
                }
                else
                {
                    _markingControl.CursorImage.Source = _cursors[SelectionCursorType.HandFree];
                }
                _markingControl.CursorImageOffset.X = -12;
                _markingControl.CursorImageOffset.Y = -1;
            }
        }

        /// <summary>
        /// Scales canvas coordinates to video pixels: with a 400-wide canvas and an 800-wide video,
        /// X = 100 becomes 200.
        /// </summary>
        internal Point GetVideoPosition(Point p)
        {
            return new Point(p.X / _markingControl.CanvasVisualObjects.ActualWidth * _markingControl.SelectedVideo.VideoWidth,
                             p.Y / _markingControl.CanvasVisualObjects.ActualHeight * _markingControl.SelectedVideo.VideoHeight);
        }

        /// <summary>
        /// Converts matrix cells to the object's video-side pixels, then to percents when the size
        /// type is Percent.
        /// </summary>
        protected Point ConvertPointFromMatrixToValue(Point matrixPoint, VisualObjectSizeType sizeType)
        {
            // Example: a 100-cell matrix and a 640-pixel video side map cell 25 to 160 pixels
            // before any percent conversion.
            var result = new Point(matrixPoint.X / _markingControl.CanvasMarkup.Matrix.Width * _selectedObject.GetVideoSideSize(Orientation.Horizontal),
                                   matrixPoint.Y / _markingControl.CanvasMarkup.Matrix.Height * _selectedObject.GetVideoSideSize(Orientation.Vertical));
            if (sizeType == VisualObjectSizeType.Percent)
            {
                result.X = _selectedObject.ConvertSizePixelsToPercents(result.X, Orientation.Horizontal);
                result.Y = _selectedObject.ConvertSizePixelsToPercents(result.Y, Orientation.Vertical);
            }
            return result;
        }

        /// <summary>
        /// This is the inverse of ConvertPointFromMatrixToValue: percents become pixels, pixels are
        /// scaled to matrix cells, and the result goes through CalculateIntPoint.
        /// </summary>
        protected Point ConvertPointFromValueToMatrix(Point valuePoint, VisualObjectSizeType sizeType)
        {
            var result = new Point(valuePoint.X, valuePoint.Y);
            if (sizeType == VisualObjectSizeType.Percent)
            {
                result.X = _selectedObject.ConvertSizePercentsToPixels(result.X, Orientation.Horizontal);
                result.Y = _selectedObject.ConvertSizePercentsToPixels(result.Y, Orientation.Vertical);
            }
            result.X *= _markingControl.CanvasMarkup.Matrix.Width / _selectedObject.GetVideoSideSize(Orientation.Horizontal);
            result.Y *= _markingControl.CanvasMarkup.Matrix.Height / _selectedObject.GetVideoSideSize(Orientation.Vertical);
            CalculateIntPoint(ref result);
            return result;
        }
    }
}
