/*
 * An auto-tracking marking tool that follows a point chosen by the user across video frames. The
 * selection rectangle, in matrix cells, is given to a SAS point tracker as user input, together
 * with its center in pixels, and an anchor pivot is drawn at the rectangle's screen center. Each
 * timer tick advances the selected video by one frame, runs the tracker on the captured image,
 * takes back the tracker's rectangle and writes it into the markup matrix according to
 * FillRectType. It then redraws the markup and passes the encoded matrix on for processing.
 * Tracking stops at the last frame or when the tracker reports it is no longer marking.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Calmeno.Api;
using Calmeno.AutoTracking.Wpf;
using Calmeno.Editor.Controls.MarkingControl;
using Calmeno.Editor.Controls.MarkingControl.Tools;
using Calmeno.Editor.ViewModel;
using Calmeno.Markup;

namespace Calmeno.Editor.Controls.Wpf.MarkingControl.Tools
{
    internal class PointTrackingTool : AutoTrackingToolBase
    {
        #region Properties

        /// <summary>
        /// Chooses how DrawManualMarkup writes the tracked rectangle into the matrix; the
        /// constructor sets it to Auto.
        /// </summary>
        private FillRectType _fillRectType;
        public FillRectType FillRectType
        {
            get { return _fillRectType; }
            set
            {
                _fillRectType = value;
                OnPropertyChanged("FillRectType");
            }
        }

        /// <summary>
        /// Registered under AnchorPoint in the base pivot table, so the base class draws and
        /// hit-tests it like the other pivots.
        /// </summary>
        private readonly Pivot _anchor;
        /// <summary>
        /// The same instance as the base _tracker, kept with its concrete type for SelectionRect,
        /// IsAutomarkig and SetUserInputParameters.
        /// </summary>
        private AutoTrackerBySAS _sasTracker;
        #endregion

        #region .ctor

        public PointTrackingTool()
        {
             _fillRectType = FillRectType.Auto;
            _anchor = new Pivot(GrabType.AnchorPoint, new PivotAnchorPresenter());
            _pivots.Add(GrabType.AnchorPoint, _anchor);

            _sasTracker = new AutoTrackerBySAS { TypeSAS = AutoTrackerType.TrackerByPoint };
            _tracker = _sasTracker;

            // The tool listens to its own property changes so that each new SelectionRect becomes
            // the tracker's user input.
            PropertyChanged += PointTrackingTool_PropertyChanged;
        }

        void PointTrackingTool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectionRect":
                    // During tracking, SelectionRect is set from the tracker on every tick; this
                    // check keeps those updates from being sent back as user input.
                    if (_markingControl.CurrentState != VideoState.AutoTracking)
                    {
                        var controlRect = new RectT<int>(SelectionRect.X, SelectionRect.Y, SelectionRect.Width, SelectionRect.Height);
                        // The center is converted from cells to pixels. For example, with a cell
                        // size of 4, X = 10 and Width = 5, it is 4*10 + 4*5*1.0/2.0 = 50, and the
                        // 1.0/2.0 keeps the half cell for odd widths.
                        var controlPoint = new Point(_markingControl.CanvasMarkup.Matrix.CellSize * SelectionRect.X + _markingControl.CanvasMarkup.Matrix.CellSize * SelectionRect.Width * 1.0 / 2.0,
                                                     _markingControl.CanvasMarkup.Matrix.CellSize * SelectionRect.Y + _markingControl.CanvasMarkup.Matrix.CellSize * SelectionRect.Height * 1.0 / 2.0);
                        _sasTracker.SetUserInputParameters(controlRect, controlPoint);
                    }                        
                    break;
            }
        }
        #endregion

        #region Methods

        protected override void UpdateSelectionRect()
        {
            base.UpdateSelectionRect();

            var controlRect = TransformMatrixRectToScreen(_selectionRect);
            // The anchor is placed at the center of the rectangle after the base class has
            // converted it to screen coordinates.
            _anchor.Location = new Point(controlRect.X + controlRect.Width / 2, controlRect.Y + controlRect.Height / 2);
        }

        protected override void Timer_Tick(object sender, EventArgs e)
        {
            // Picks up speed changes made on the marking control while the timer is already
            // running.
            if (TrackingSpeed != _markingControl.TrackingSpeed)
            {
                TrackingSpeed = _markingControl.TrackingSpeed;
            }

            var selectedVideo = AvsProject.CurrentProject.Videos.SelectedItem;
  
            // The check runs before the frame is advanced, so the frame never passes the last
            // index. For example, with 100 frames tracking stops when frame 99 is reached.
            if (selectedVideo.CurrentVideoFrame >= (selectedVideo.DurationFrames - 1))
            {
              StopMarking();
              return;
            }
            AvsProject.CurrentProject.Videos.SelectedItem.CurrentVideoFrame += 1;
        
            // The image is captured at the video's pixel size and tracked against the current
            // matrix for the selected object's ID.
            _tracker.Process(ApiHelper.VideoFrameCatcher.GetImage((int)AvsProject.CurrentProject.Videos.SelectedItem.VideoWidth, (int)AvsProject.CurrentProject.Videos.SelectedItem.VideoHeight),
                    _markingControl.CanvasMarkup.Matrix, _markingControl.SelectedActiveObject.ID);
            // This assignment goes through the PropertyChanged handler, which skips it because the
            // state is still AutoTracking.
            SelectionRect = _sasTracker.SelectionRect;
            DrawManualMarkup();
            _markingControl.CanvasMarkup.DrawMarkup();
            // The encoded matrix for the new frame is passed to the shared markup processing
            // command.
            MarkupToolBase._processMarkup.Execute(_markingControl.CanvasMarkup.Matrix.Encode());
            if (!_sasTracker.IsAutomarkig)
            {
                StopMarking();
            }
        }

        protected override void CurrentObjectMapListChanged(object sender, EventArgs e)
        {
            // While the tracker is marking, changes to the object map list are ignored; the base
            // handling runs only when it is idle.
            if (!_sasTracker.IsAutomarkig)
            {
                base.CurrentObjectMapListChanged(sender, e);
            }
        }

        public override void StopMarking()
        {
            // The state is set to Paused first. Then the SelectionRect assignment below passes
            // through the PropertyChanged handler and becomes the tracker's new user input.
            if (_markingControl != null)
                _markingControl.CurrentState = VideoState.Paused;

            // The tracker is ended and the timer stopped before the final rectangle is read, so no
            // further tick can overwrite it.
            _tracker.End();
            Timer.Stop();
            SelectionRect = _sasTracker.SelectionRect;
            ShowSelectionRect();
        }

        #region DrawManualMarkup
        /// <summary>
        /// Clips the selection to the matrix, with left and top at least 0 and right and bottom
        /// exclusive and at most Width and Height. For example, X = -2 and Width = 5 give columns 0
        /// to 2, and a rectangle wholly outside gives an empty loop. The outer loop walks rows and
        /// the matrix is indexed as [x, y].
        /// </summary>
        private void DrawManualMarkup()
        {
            int left = SelectionRect.X;
            if (left < 0) left = 0;
            int right = SelectionRect.X + SelectionRect.Width;
            if (right > _markingControl.CanvasMarkup.Matrix.Width) right = _markingControl.CanvasMarkup.Matrix.Width;

            int top = SelectionRect.Y;
            if (top < 0) top = 0;
            int bottom = SelectionRect.Y + SelectionRect.Height;
            if (bottom > _markingControl.CanvasMarkup.Matrix.Height) bottom = _markingControl.CanvasMarkup.Matrix.Height;

            switch (FillRectType)
            {
                // Each cell in the rectangle is resolved through SetNearestNeighbor, then the
                // markers are set again for the result.
                case FillRectType.Auto:
                    for (int i = top; i < bottom; i++)
                    {
                        for (int j = left; j < right; j++)
                        {                            
                            SetNearestNeighbor(j, i);
                        }
                    }
                    SetMarkers();
                    break;

                case FillRectType.Manual:

                    for (int i = top; i < bottom; i++)
                    {
                        for (int j = left; j < right; j++)
                        {
                            // Manual marks every cell in the rectangle with the selected object's
                            // ID, overwriting any other object's cells.
                            _markingControl.CanvasMarkup.Matrix[j, i] = _markingControl.SelectedActiveObject.ID;
                        }
                    }
                    break;

                case FillRectType.Remove:

                    for (int i = top; i < bottom; i++)
                    {
                        for (int j = left; j < right; j++)
                        {
                            // Remove clears only the cells owned by the selected object and leaves
                            // other objects' cells in place.
                            if (_markingControl.CanvasMarkup.Matrix[j, i] == _markingControl.SelectedActiveObject.ID)
                                _markingControl.CanvasMarkup.Matrix[j, i] = 0;
                        }
                    }
                    
                    var markers = _markingControl.CanvasMarkup.Matrix.Markers;
                    // Marker IDs are compared by absolute value, so markers with either sign of
                    // the object's ID inside the rectangle match. ToList copies the matches first,
                    // so removing them does not change the collection while it is being
                    // enumerated.
                    var filter = markers.Where(marker => (Math.Abs(marker.IdActiveObject) == _markingControl.SelectedActiveObject.ID) && marker.X >= left && marker.X < right && marker.Y >= top && marker.Y < bottom).ToList();
                    for (int i = 0; i < filter.Count; i++)
                    {
                        _markingControl.CanvasMarkup.Matrix.Markers.Remove(filter[i]);
                    }
                    break;
                case FillRectType.ClearSelected:

                    for (int i = top; i < bottom; i++)
                    {
                        for (int j = left; j < right; j++)
                        {
                                // ClearSelected zeroes every cell in the rectangle, whichever
                                // object owns it.
                                _markingControl.CanvasMarkup.Matrix[j, i] = 0;
                        }
                    }

                    break;
            }
        }
        #endregion

        #endregion

    }
}
