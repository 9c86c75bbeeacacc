/*
 * Lets the user drag a pivot at the selection's center so a rectangle moves over the markup matrix
 * while the video advances. Inside the rectangle it paints, fills or erases the selected active
 * object. Mouse-down snapshots the canvas, records the start frame and starts a timer. Each tick
 * grows VirtualEndFrame by the tracking step and advances the video, while mouse moves shift the
 * rectangle and log it per frame offset. Mouse-up, or reaching the last frame, calls
 * StopVirtualMarking, which submits the encoded matrix for each logged rectangle's frame range and
 * resets the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeno.Markup;
using System.Windows.Input;
using Calmeno.Editor.ViewModel;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Threading;
using Calmeno.Editor.Controls.Resources;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    public class ManualMarkingTool : MarkupSelectionTool
    {
        /// <summary>
        /// Drag handle shown at the selection's center. It is hosted by the current marking
        /// control, and its mouse events drive the whole session.
        /// </summary>
        protected Pivot Center;
        private ManualTrackingType _manualTrackingType;
        public DispatcherTimer Timer { get; private set; }
        /// <summary>
        /// Canvas cells and markers as they were when the drag began. Every redraw restores the
        /// canvas from it before applying the rectangle.
        /// </summary>
        private MarkupMatrix _originalMatrix = null;
        /// <summary>
        /// Set from mouse-down until the session is committed or disabled. CenterMouseUp commits
        /// only while it is set.
        /// </summary>
        private bool _isManualMarking = false;
        /// <summary>
        /// Rectangles keyed by frame offset from VirtualStartFrame. The list is sorted, so Last()
        /// is the newest entry and StopVirtualMarking walks the entries in frame order.
        /// </summary>
        private readonly SortedList<uint, RectT<int>> _frameRects = new SortedList<uint, RectT<int>>();
        /// <summary>
        /// Time of the last frame jump applied by UpdateFrame.
        /// </summary>
        private DateTime _lastDt = DateTime.Now;

        public ManualTrackingType ManualTrackingType
        {
            get { return _manualTrackingType; }
            set
            {
                _manualTrackingType = value;
                OnPropertyChanged("ManualTrackingType");
            }
        }

        private double _trackingSpeed;
        public double TrackingSpeed
        {
            get { return _trackingSpeed; }
            set
            {
                _trackingSpeed = value;
                OnPropertyChanged("TrackingSpeed");
            }
        }
        private EventHandler _videoPlay;
        public event EventHandler VideoPlay
        {
            add { _videoPlay += value; }
            remove { _videoPlay -= value; }
        }

        private EventHandler _videoStop;
        public event EventHandler VideoStop
        {
            add { _videoStop += value; }
            remove { _videoStop -= value; }
        }
        /// <summary>
        /// Raises VideoPlay only when a handler is attached.
        /// </summary>
        public void OnVideoPlay(object sender, EventArgs args)
        {
            if (_videoPlay != null)
                _videoPlay(sender, args);
        }
        public void OnVideoStop(object sender, EventArgs args)
        {
            if (_videoStop != null)
                _videoStop(sender, args);
        }
        /// <summary>
        /// Frames gathered by UpdateFrame that have not yet been applied to the video.
        /// </summary>
        private uint _delta;
        /// <summary>
        /// Absolute video frame where the drag started. VirtualEndFrame is an offset from it.
        /// </summary>
        public uint VirtualStartFrame { get; set; }
        public uint VirtualEndFrame { get; set; }
        private RectT<int> _lastRect;
        public ManualMarkingTool()
        {
            // The 1 ms interval lasts only until TrackingSpeed is first set, because the
            // property-changed handler then recomputes it.
            Timer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(1) };
            Timer.Tick += TimerTick;
            PropertyChanged += ManualMarkingToolPropertyChanged;
            Center = new Pivot(GrabType.ManualTracking, new PivotCenterPresenter());
            Center.MouseLeftButtonDown += CenterMouseDown;
            Center.MouseMove += CenterMouseMove;
            Center.MouseLeftButtonUp += CenterMouseUp;
            Center.MouseEnter += CenterMouseEnter;
            Center.MouseLeave += CenterMouseLeave;
            Center.HorizontalAlignment = HorizontalAlignment.Left;
            Center.VerticalAlignment = VerticalAlignment.Top;
        }

        private void CenterMouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartPointMatrix = GetMatrixPosition(e);
            // The snapshot is taken before anything is drawn, so every redraw during the drag
            // starts from the pre-drag canvas.
            CopyOriginalMatrix(_originalMatrix);
            e.Handled = true;
            _prevSelectedRect = SelectionRect;
            _markingControl.CursorImage.Source = _cursors[SelectionCursorType.HandDrag];
            _isManualMarking = true;
            _markingControl.CurrentState = VideoState.ManualTracking;
            // Setting the property raises PropertyChanged, which retunes the timer interval before
            // Timer.Start.
            TrackingSpeed = _markingControl.TrackingSpeed;
            CaptureMouse(Center);
            Timer.Start();
            // Offsets are relative to the new start frame, so entries from an earlier session must
            // not survive.
            _frameRects.Clear();
            VirtualStartFrame = AvsProject.CurrentProject.Videos.SelectedItem.CurrentVideoFrame ;
            VirtualEndFrame = 0;
        }

        private void CenterMouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseCaptureControl == Center)
            {
                Point delta;
                PointT<int> curMouseMatrixPoint = GetMatrixPosition(e);
                // The delta is in matrix cells and is measured from the previous move, since
                // _dragStartPointMatrix is updated on every move.
                delta = new Point(curMouseMatrixPoint.X - _dragStartPointMatrix.X, curMouseMatrixPoint.Y - _dragStartPointMatrix.Y);
                // Clamping before the shift keeps the rectangle inside the matrix.
                CheckLocation(ref delta);
                _dragStartPointMatrix = curMouseMatrixPoint;
                SelectionRect = new RectT<int>(_selectionRect.X + (int)delta.X, _selectionRect.Y + (int)delta.Y, _selectionRect.Width, _selectionRect.Height);
                _markingControl.CursorImage.Source = _cursors[SelectionCursorType.HandDrag];

                _markingControl.CursorImageOffset.X = -12;
                _markingControl.CursorImageOffset.Y = -7;
            }
            if (_markingControl.SelectedActiveObject == null)
                return;
            if (_mouseCaptureControl == Center)
            {
                DrawManualMarkup();
            }
            // A rectangle is stored only if it differs from the last one stored. Example: last
            // (10,10,20,20), now (12,10,20,20) at VirtualEndFrame 6 adds key 6. A later move still
            // at offset 6 is dropped by ContainsKey, so the first position reached in a frame
            // wins.
            bool isChanged = true;
            if (_frameRects.Count != 0)
            {
                RectT<int> lastRect = _frameRects.Last().Value;
                isChanged = lastRect.X != SelectionRect.X || lastRect.Y != SelectionRect.Y || lastRect.Width != SelectionRect.Width || lastRect.Height != SelectionRect.Height;
            }
            if (isChanged)
                if (!_frameRects.ContainsKey(VirtualEndFrame))
                    _frameRects.Add(VirtualEndFrame, SelectionRect);
        }

        /// <summary>
        /// Shrinks the shift so the rectangle stays within the canvas matrix. Example: width 100, X
        /// 85, Width 10, shift.X 10 gives 95 &gt; 90, so shift.X becomes 100 - 10 - 85 = 5.
        /// </summary>
        private void CheckLocation(ref Point shift)
        {
            int w = MarkingControl.CanvasMarkup.Matrix.Width;
            int h = MarkingControl.CanvasMarkup.Matrix.Height;
            if (_selectionRect.X + shift.X < 0)
                shift.X = -_selectionRect.X;
            if (_selectionRect.Y + shift.Y < 0)
                shift.Y = -_selectionRect.Y;
            if (w - _selectionRect.Width < _selectionRect.X + shift.X)
                shift.X = w - _selectionRect.Width - _selectionRect.X;
            if (h - _selectionRect.Height < _selectionRect.Y + shift.Y)
                shift.Y = h - _selectionRect.Height - _selectionRect.Y;
        }

        private void CenterMouseUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseMouse();
            _markingControl.CursorImage.Source = null;
            _markingControl.CursorImageOffset.X = -12;
            _markingControl.CursorImageOffset.Y = -1;
            e.Handled = true;
            _markingControl.CurrentState = VideoState.Paused;
            Timer.Stop();
            // DisableMarkupTool, called inside StopVirtualMarking, clears the flag. A session the
            // timer already ended is therefore not submitted again.
            if (_isManualMarking)
                StopVirtualMarking();
            _isManualMarking = false;
            // Refreshes _bufferBackground from the canvas as it stands after the commit.
            FillBackgroundBuffer();
        }

        private void CenterMouseEnter(object sender, MouseEventArgs e)
        {
            _markingControl.CursorImage.Source = _cursors[SelectionCursorType.HandFree];
            _markingControl.CursorImageOffset.X = -12;
            _markingControl.CursorImageOffset.Y = -1;

            // The hand cursor is shown only while the selection rectangle is visible.
            if (_rectangle.Visibility == Visibility.Visible)
            {
                this.MarkingControl.UpdateCursorPosition(e);
                this.MarkingControl.ShowCursorImage();
            }
        }


        private void CenterMouseLeave(object sender, MouseEventArgs e)
        {
            // The cursor image is kept while the pivot holds capture, because a drag can carry the
            // pointer off it.
            if (_mouseCaptureControl != sender && this.MarkingControl != null)
            {
                this.MarkingControl.HideCursorImage();
            }
        }
        
        private void TimerTick(object sender, EventArgs e)
        {
            VideoFile vf = AvsProject.CurrentProject.Videos.SelectedItem;
            // Reaching the last frame ends the session as if the mouse were released.
            if (vf.CurrentVideoFrame >= vf.DurationFrames - 1)
            {
                Timer.Stop();
                StopVirtualMarking();
                return;
            }
            _isMarkupChanging = true;
            StartVirtualMarking();
            _isMarkupChanging = false;
        }

        /// <summary>
        /// Applies accumulated frames to the video at most once every 500 ms. Example: a call of 1
        /// every 100 ms leaves the frame alone until more than 500 ms have passed since the last
        /// jump. It then advances the frame by the 6 gathered and restarts the count.
        /// </summary>
        public void UpdateFrame(uint val)
        {
            _delta += val;
            DateTime dt = DateTime.Now;
            if ((dt - _lastDt).TotalMilliseconds > 500)
            {
                AvsProject.CurrentProject.Videos.SelectedItem.CurrentVideoFrame += _delta;
                _lastDt = dt;
                _delta = 0;
            }
        }
        /// <summary>
        /// Остановить отслеживание при ручном перемещении
        /// </summary>
        public void StopVirtualMarking()
        {
            // With no logged rectangles, the current canvas covers start through start +
            // VirtualEndFrame. Otherwise each rectangle covers the range from the previous entry's
            // frame to its own, and the last extends to VirtualStartFrame + VirtualEndFrame.
            // Example: start 100, keys 0, 4, 9 and offset 12 give the ranges 100-100, 100-104 and
            // 104-112.
            VideoFile vf = AvsProject.CurrentProject.Videos.SelectedItem;
            _isMarkupChanging = true;
            uint lastFrame = VirtualStartFrame;
            uint start = VirtualStartFrame;
            if (_frameRects.Count == 0)
            {
                _processMarkup.ExecuteExt2(_markingControl.CanvasMarkup.Matrix.Encode(), start, start + VirtualEndFrame);
                lastFrame = start + VirtualEndFrame;
            }
            else
            {
                // i counts the iterations. The first entry keeps start at VirtualStartFrame, and
                // later entries begin where the previous range ended.
                double i = 0;
                int count = _frameRects.Count;
                foreach (var rect in _frameRects)
                {
                    if (i == count - 1)
                    {
                        if (count != 1 && i != 0)
                            start = lastFrame;
                        lastFrame = VirtualEndFrame + VirtualStartFrame;
                    }
                    else
                    {
                        if (count != 1 && i != 0)
                            start = lastFrame;
                        lastFrame = VirtualStartFrame + rect.Key;
                    }
                    // A range reaching the last video frame is drawn but not submitted, and it
                    // ends the loop.
                    if (lastFrame < vf.DurationFrames - 1)
                    {
                        // The canvas is rebuilt from the snapshot with just this rectangle, so
                        // Encode captures only this position.
                        SelectionRect = rect.Value;
                        DrawManualMarkup();
                        _processMarkup.ExecuteExt2(_markingControl.CanvasMarkup.Matrix.Encode(), start, lastFrame);
                    }
                    else
                    {
                        SelectionRect = rect.Value;
                        DrawManualMarkup();
                        break;
                    }
                    start = VirtualStartFrame + rect.Key;
                    i++;
                }
            }
           

            DisableMarkupTool();

            // Leaves the video on the frame the session reached.
            vf.CurrentVideoFrame = VirtualEndFrame + VirtualStartFrame;
            _frameRects.Clear();
            _isMarkupChanging = false;
            VirtualStartFrame = 0;
            VirtualEndFrame = 0;
            vf.OnEndChangeVirtualMarkup(this, null);
        }

        /// <summary>
        /// Ends the drag without submitting markup. It leaves the hand cursor showing and clears
        /// _isManualMarking.
        /// </summary>
        public void DisableMarkupTool()
        {
            ReleaseMouse();
            _markingControl.CursorImage.Source = _cursors[SelectionCursorType.HandFree];
            _markingControl.CursorImageOffset.X = -12;
            _markingControl.CursorImageOffset.Y = -1;
            _markingControl.CurrentState = VideoState.Paused;
            Timer.Stop();
            _isManualMarking = false;
            FillBackgroundBuffer();
        }
        /// <summary>
        /// Продолжыть отслеживание при ручном перемещении
        /// </summary>
        public void StartVirtualMarking()
        {
           
            VideoFile vf = AvsProject.CurrentProject.Videos.SelectedItem;
            if (_markingControl.SelectedActiveObject == null)
                return;
            // The step per tick is TrackingSpeed truncated to whole frames, with a minimum of 1.
            // For example, 0.5 gives 1 and 2.7 gives 2.
            uint ts = (uint)TrackingSpeed;
            if (ts == 0)
                ts = 1;
            VirtualEndFrame += ts;
            
            // Reports the range so far and the selected object's ID before the frame moves.
            vf.OnChangeVirtualMarkup(VirtualStartFrame, VirtualEndFrame, _markingControl.SelectedActiveObject.ID);
            vf.CurrentVideoFrame += ts;
        }

        private void ManualMarkingToolPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TrackingSpeed")
            {
                // The timer ticks 50 times per second at speed 1. The formula 1000 / (50 * speed)
                // gives 20 ms at speed 1, 10 ms at 2 and 40 ms at 0.5. A speed of 0 or below falls
                // back to 20 ms.
                double millisec;
                if (TrackingSpeed > 0)
                {
                    millisec = 1000 / (50 * TrackingSpeed);
                }
                else
                    millisec = 20;
                Timer.Interval = TimeSpan.FromMilliseconds(millisec);
            }
        }

        private void FillBackgroundBuffer()
        {
            
            _bufferBackground.Clear();
            CopyOriginalMatrix(_bufferBackground);
        }
        
        /// <summary>
        /// While a drag is active, the canvas is re-snapshotted and redrawn so the preview follows
        /// the changed map.
        /// </summary>
        protected override void CurrentObjectMapListChanged(object sender, EventArgs e)
        {
            base.CurrentObjectMapListChanged(sender, e);

            if (_isManualMarking)
            {
                CopyOriginalMatrix(_originalMatrix);
                DrawManualMarkup();
            }
        }

        /// <summary>
        /// The canvas is restored from the snapshot before the rectangle is applied with the
        /// current mode, so only the newest rectangle appears.
        /// </summary>
        private void DrawManualMarkup()
        {
            MarkupMatrix matrix = _markingControl.CanvasMarkup.Matrix;
            matrix.Clear();
            for (int j = 0; j < matrix.Height; j++)
            {
                for (int i = 0; i < matrix.Width; i++)
                {
                    matrix[i, j] = _originalMatrix[i, j];
                }
            }
            matrix.Markers.AddRange(_originalMatrix.Markers);

            // Clips the rectangle to the matrix. Example: X -5 and Width 20 give left 0 and right
            // 15, which is exclusive.
            int left = SelectionRect.X;
            if (left < 0) { left = 0; }
            int right = SelectionRect.X + SelectionRect.Width;
            if (right > _markingControl.CanvasMarkup.Matrix.Width)
            {
                right = _markingControl.CanvasMarkup.Matrix.Width;
            }
            int top = SelectionRect.Y;
            if (top < 0) { top = 0; }
            int bottom = SelectionRect.Y + SelectionRect.Height;
            if (bottom > _markingControl.CanvasMarkup.Matrix.Height)
            {
                bottom = _markingControl.CanvasMarkup.Matrix.Height;
            }

            switch (this.ManualTrackingType)
            {
            // Calls SetNearestNeighbor for each cell, then SetMarkers.
            case ManualTrackingType.Current:
                for (int y = top; y < bottom; y++)
                {
                    for (int x = left; x < right; x++)
                    {
                        SetNearestNeighbor(x, y);
                    }
                }
                SetMarkers();
                break;
            case ManualTrackingType.Fill:
                for (int y = top; y < bottom; y++)
                {
                    for (int x = left; x < right; x++)
                    {
                        // Fill overwrites every cell in the rectangle with the selected object's
                        // ID.
                        _markingControl.CanvasMarkup.Matrix[x, y] = _markingControl.SelectedActiveObject.ID;
                    }
                }
                break;
            case ManualTrackingType.Erase:
                for (int y = top; y < bottom; y++)
                {
                    for (int x = left; x < right; x++)
                    {
                        // Only cells owned by the selected object are cleared, so other objects
                        // stay intact.
                        if (_markingControl.CanvasMarkup.Matrix[x, y] == _markingControl.SelectedActiveObject.ID)
                        {
                            _markingControl.CanvasMarkup.Matrix[x, y] = 0;
                        }
                    }
                }

                // Matching markers are first collected into a list, so removing them does not
                // change the collection being enumerated.
                var markers = _markingControl.CanvasMarkup.Matrix.Markers.Where(marker =>
                     Math.Abs(marker.IdActiveObject) == _markingControl.SelectedActiveObject.ID &&
                     marker.X >= left && marker.X < right &&
                     marker.Y >= top && marker.Y < bottom).ToList();
                foreach (Marker marker in markers)
                {
                    _markingControl.CanvasMarkup.Matrix.Markers.Remove(marker);
                }
                break;
            }

            _markingControl.CanvasMarkup.DrawMarkup();
        }

        /// <summary>
        /// Loops over the target's size while reading the canvas at the same indexes, so both are
        /// expected to share a size. Markers are replaced, not appended.
        /// </summary>
        private void CopyOriginalMatrix(MarkupMatrix matrixCopy)
        {
            for (int j = 0; j < matrixCopy.Height; j++)
            {
                for (int i = 0; i < matrixCopy.Width; i++)
                {
                    matrixCopy[i, j] = _markingControl.CanvasMarkup.Matrix[i, j];
                }
            }
            matrixCopy.Markers.Clear();
            matrixCopy.Markers.AddRange(_markingControl.CanvasMarkup.Matrix.Markers);
        }

        protected override void UpdateMarkingControl()
        {
            base.UpdateMarkingControl();
            // Moves the pivot from the old control to the new one so that only one control hosts
            // it.
            if (_prevMarkingControlValue != null)
            {
                if (_prevMarkingControlValue.Children.Contains(Center))
                {
                    _prevMarkingControlValue.Children.Remove(Center);
                }
            }
            if (_markingControl != null)
            {
                _markingControl.Children.Add(Center);

                // Reallocates the snapshot when it is missing or differently sized, keeping it the
                // same size as the canvas for the cell loops.
                if (_originalMatrix == null ||
                    _originalMatrix.Width != _markingControl.CanvasMarkup.Matrix.Width ||
                    _originalMatrix.Height != _markingControl.CanvasMarkup.Matrix.Height)
                {
                    _originalMatrix = new MarkupMatrix(_markingControl.CanvasMarkup.Matrix.Width,
                        _markingControl.CanvasMarkup.Matrix.Height);
                }
            }
        }

        protected override void ShowSelectionRect()
        {
            base.ShowSelectionRect();
            // Pivot visibility follows the selection rectangle.
            Center.Visibility = Visibility.Visible;
        }

        protected override void HideSelectionRect()
        {
            base.HideSelectionRect();
            Center.Visibility = Visibility.Collapsed;
        }

        protected override void UpdateSelectionRect()
        {
            base.UpdateSelectionRect();
            Rect rect = TransformMatrixRectToScreen(_selectionRect);
            // Places the pivot at the screen-space center. For example, a rectangle at (100, 50)
            // sized 40 by 20 puts it at (120, 60).
            Center.Location = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }
    }
}
