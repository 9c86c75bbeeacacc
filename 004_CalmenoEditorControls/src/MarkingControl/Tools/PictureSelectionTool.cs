/*
 * Lets the user move and resize the picture attached to the selected active object, either through
 * the eight edge and corner pivots, by dragging the picture's path, or through the manual-tracking
 * pivot. A picture whose behaviour is Static is placed by a location marker in the markup matrix,
 * in matrix coordinates. Any other picture stores PicturePosX/PicturePosY in video coordinates.
 * Each gesture follows the same cycle: mouse-down records the start size, position and anchor,
 * then mouse-move rewrites the object live and redraws both canvases and the pivots. On button-up
 * the final values go into a dictionary, the object is reset to its start values, and the
 * dictionary is passed to a command: the batch command with the encoded matrix, or the
 * active-object property command. UpdateMarkingControl rewires the picture path's mouse handlers
 * whenever the selection or control changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Calmeno.Editor.ViewModel;
using Calmeno.Markup;
using Calmeno.Editor.Commands;
using System.Collections.Generic;
using System.Windows.Shapes;
using System.Windows.Media;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    /// <summary>
    /// Sizes on screen and in the picture differ by the ratio of the media element's actual size to
    /// the video size. For example, with a 1920-wide video shown 960 wide, a PictureWidth of 200
    /// spans 100 screen pixels, and BuildPicture turns a 100-pixel-wide rectangle back into 200.
    /// </summary>
    public class PictureSelectionTool : VisualObjectSelectionBase
    {
        #region Fields

        /// <summary>
        /// Picture size captured when a resize starts. It is written back to the object on
        /// button-up, before the command runs, so the command receives the change from this size.
        /// DrawDefault sets it to 50x50.
        /// </summary>
        private SizeT<int> _startPictureSize;
        /// <summary>
        /// Offset from the pointer's matrix position to the location marker at drag start. Adding
        /// it on each move keeps the marker at the same distance from the pointer instead of
        /// snapping the marker onto the pointer.
        /// </summary>
        private PointT<int> _mouseDeltaMatrix;
        /// <summary>
        /// Same offset as the matrix delta, but in video coordinates, for pictures that are not
        /// Static.
        /// </summary>
        private Point _mouseDeltaVideo;
        /// <summary>
        /// Screen position of the LeftTop pivot at drag start. The edge pivots keep the unchanged
        /// side of the picture at this X or Y.
        /// </summary>
        private Point _leftTop;

        private Point _oldLocation = new Point();

        #endregion

        #region Pivots

        /// <summary>
        /// Starts a resize from one of the eight pivots by recording the start size, position and
        /// fixed anchor, then capturing the mouse.
        /// </summary>
        protected override void PivotMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A blocked object ignores the press, so no capture starts and no later move or
            // button-up handler acts on it.
            if (_selectedObject != null && !_selectedObject.IsNotBlocked) return;
            var pivot = (Pivot)sender;

            // Start size and video position are saved here so that button-up can restore them
            // before issuing the command.
            _startPictureSize = new SizeT<int>(_selectedObject.PictureWidth, _selectedObject.PictureHeight);
            _dragStartPointMatrix = GetMatrixPosition(e);
            _dragStartPointVideo = new Point(_selectedObject.PicturePosX, _selectedObject.PicturePosY);
            // The pivot opposite the grabbed one becomes the fixed anchor (the flip point):
            // LeftTop pairs with RightBottom, Top with Bottom, and so on. Dragging then stretches
            // the picture away from that point.
            switch (pivot.GrabType)
            {
                case GrabType.LeftTop: _flipPointCanvasVisualObjects = _pivots[GrabType.RightBottom].Location; break;
                case GrabType.Top: _flipPointCanvasVisualObjects = _pivots[GrabType.Bottom].Location; break;
                case GrabType.RightTop: _flipPointCanvasVisualObjects = _pivots[GrabType.LeftBottom].Location; break;
                case GrabType.Right: _flipPointCanvasVisualObjects = _pivots[GrabType.Left].Location; break;
                case GrabType.RightBottom: _flipPointCanvasVisualObjects = _pivots[GrabType.LeftTop].Location; break;
                case GrabType.Bottom: _flipPointCanvasVisualObjects = _pivots[GrabType.Top].Location; break;
                case GrabType.LeftBottom: _flipPointCanvasVisualObjects = _pivots[GrabType.RightTop].Location; break;
                case GrabType.Left: _flipPointCanvasVisualObjects = _pivots[GrabType.Right].Location; break;
            }
            // CalculateIntPoint adjusts the anchor by reference; its coordinates are then
            // truncated into the integer matrix flip point.
            CalculateIntPoint(ref _flipPointCanvasVisualObjects);
            _flipPointMatrix = new PointT<int>((int)_flipPointCanvasVisualObjects.X, (int)_flipPointCanvasVisualObjects.Y);
            _leftTop = _pivots[GrabType.LeftTop].Location;

            // From here on, PivotMouseMove and PivotMouseLeftButtonUp act only while this pivot
            // holds the capture.
            CaptureMouse(pivot);
            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds the picture rectangle from the fixed anchor and the clamped pointer on every
        /// move of the captured pivot.
        /// </summary>
        protected override void PivotMouseMove(object sender, MouseEventArgs e)
        {
            var pivot = (Pivot)sender;
            // Moves reach every pivot, but only the one captured in PivotMouseLeftButtonDown
            // resizes the picture.
            if (pivot != _mouseCaptureControl) return;

            Rect rect;
            // The pointer is clamped to the range from 0 to the markup canvas's media element
            // width and height, so the rectangle cannot start left of or above the canvas.
            var p = e.GetPosition(_markingControl.CanvasVisualObjects);
            if (p.X < 0) { p.X = 0; }
            else if (p.X > _markingControl.CanvasMarkup.MediaElementWidth) { p.X = _markingControl.CanvasMarkup.MediaElementWidth; }
            if (p.Y < 0) { p.Y = 0; }
            else if (p.Y > _markingControl.CanvasMarkup.MediaElementHeight) { p.Y = _markingControl.CanvasMarkup.MediaElementHeight; }
            // A pointer at or beyond the media element's actual width or height skips the move
            // entirely, leaving the picture as it was on the previous move.
            if (p.X >= MarkingControl.MediaElement.ActualWidth || p.Y >= MarkingControl.MediaElement.ActualHeight)
            {
                return;
            }
            switch (pivot.GrabType)
            {
                // For corners, Rect(Point, Point) spans the anchor and the pointer and normalises
                // the order. For example, anchor (300,200) and pointer (100,50) give X=100, Y=50,
                // W=200, H=150, so dragging past the anchor flips the picture rather than giving a
                // negative size.
                case GrabType.LeftTop:
                    rect = new Rect(_flipPointCanvasVisualObjects, p);
                    BuildPicture(ref rect);
                    break;
                // Top keeps X at the start left edge and converts the current PictureWidth to
                // screen units for the width. Only the height follows the pointer: with anchor
                // Y=200 and pointer Y=80, top is 80 and height is 120.
                case GrabType.Top:
                    double top1 = Math.Min(_flipPointCanvasVisualObjects.Y, p.Y);
                    rect = new Rect(_leftTop.X, top1, _markingControl.SelectedActiveObject.PictureWidth * MarkingControl.MediaElement.ActualWidth / MarkingControl.SelectedVideo.VideoWidth, Math.Max(_flipPointCanvasVisualObjects.Y, p.Y) - top1);
                    BuildPicture(ref rect);
                    break;
                case GrabType.RightTop:
                    rect = new Rect(_flipPointCanvasVisualObjects, p);
                    BuildPicture(ref rect);
                    break;
                // Right keeps Y at the start top edge and converts the current PictureHeight to
                // screen units. Only the width follows the pointer, between the anchor X and the
                // pointer X.
                case GrabType.Right:
                    double left = Math.Min(_flipPointCanvasVisualObjects.X, p.X);
                    rect = new Rect(left, _leftTop.Y, Math.Max(_flipPointCanvasVisualObjects.X, p.X) - left, _markingControl.SelectedActiveObject.PictureHeight * MarkingControl.MediaElement.ActualHeight / MarkingControl.SelectedVideo.VideoHeight);
                    BuildPicture(ref rect);
                    break;
                case GrabType.RightBottom:
                    rect = new Rect(_flipPointCanvasVisualObjects, p);
                    BuildPicture(ref rect);
                    break;
                // Bottom is built exactly like Top: the min and max of anchor Y and pointer Y give
                // the top and height, so it also flips when dragged above the anchor.
                case GrabType.Bottom:
                    double top2 = Math.Min(_flipPointCanvasVisualObjects.Y, p.Y);
                    rect = new Rect(_leftTop.X, top2, _markingControl.SelectedActiveObject.PictureWidth * MarkingControl.MediaElement.ActualWidth / MarkingControl.SelectedVideo.VideoWidth, Math.Max(_flipPointCanvasVisualObjects.Y, p.Y) - top2);
                    BuildPicture(ref rect);
                    break;
                case GrabType.LeftBottom:
                    rect = new Rect(_flipPointCanvasVisualObjects, p);
                    BuildPicture(ref rect);
                    break;
                // Left reuses the local declared in the Right case. It follows the same min/max
                // rule as Right on the X axis.
                case GrabType.Left:
                    left = Math.Min(_flipPointCanvasVisualObjects.X, p.X);
                    rect = new Rect(left, _leftTop.Y, Math.Max(_flipPointCanvasVisualObjects.X, p.X) - left, _markingControl.SelectedActiveObject.PictureHeight * MarkingControl.MediaElement.ActualHeight / MarkingControl.SelectedVideo.VideoHeight);
                    BuildPicture(ref rect);
                    break;
            }
        }

        /// <summary>
        /// Ends a pivot resize and sends the final size, plus the final position for non-Static
        /// pictures, through a command.
        /// </summary>
        protected override void PivotMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_mouseCaptureControl == sender)
            {
                ReleaseMouse();
                // The final values are read into the dictionary first, then the object is reset to
                // its start values. The command therefore applies the whole change in one step,
                // starting from the original state.
                var dictionary = new Dictionary<string, object>();
                dictionary.Add("PictureWidth", _selectedObject.PictureWidth);
                dictionary.Add("PictureHeight", _selectedObject.PictureHeight);

                _selectedObject.PictureWidth = _startPictureSize.Width;
                _selectedObject.PictureHeight = _startPictureSize.Height;
                // A Static picture's position lives in the matrix marker, so the batch command
                // receives the encoded matrix with the size. Other pictures send their video
                // position in the dictionary instead.
                if (_selectedObject.PictureBehaviour == EnableBehaviour.Static)
                {
                    _batchCommand.Execute(new object[] {_markingControl.CanvasMarkup.Matrix.Encode(), dictionary});
                }
                else
                {
                    dictionary.Add("PicturePosX", _selectedObject.PicturePosX);
                    dictionary.Add("PicturePosY", _selectedObject.PicturePosY);

                    _selectedObject.PicturePosX = (int) _dragStartPointVideo.X;
                    _selectedObject.PicturePosY = (int) _dragStartPointVideo.Y;

                    _changeActiveObjectProperties.Execute(dictionary);
                }
                // This flag is set when the pointer left the picture path during a drag; the
                // deferred cursor-image hide happens here.
                if (_isNeedHideCursorImage)
                {
                    _markingControl.HideCursorImage();
                    _isNeedHideCursorImage = false;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Places the pivots around the picture in screen coordinates. They are hidden when nothing
        /// is selected or when a Static picture has no marker.
        /// </summary>
        protected override void UpdatePivots()
        {
            if (_selectedObject == null)
            {
                HidePivots();
                return;
            }
            Point location;
            if (_selectedObject.PictureBehaviour == EnableBehaviour.Static)
            {
                // The marker is found by exact ID match. SetMarkers and DrawDefault instead remove
                // markers whose absolute IdActiveObject equals the ID.
                _locationMarker = _markingControl.CanvasMarkup.Matrix.Markers.FirstOrDefault(m => m.IdActiveObject == _selectedObject.ID);
                if (_locationMarker == null)
                {
                    HidePivots();
                    return;
                }

                // The marker's matrix coordinates are converted to screen space before the pivots
                // are laid out.
                location = new Point(_locationMarker.X, _locationMarker.Y);
                location = _markingControl.CanvasVisualObjects.MatrixToScreen(location);

                UpdatePivotsToRectangle(location);
            }
            else
            {
                // Non-Static pictures are placed from their video position instead, converted to
                // screen space.
                location = new Point(_selectedObject.PicturePosX, _selectedObject.PicturePosY);
                location = _markingControl.CanvasVisualObjects.VideoToScreen(location);
                UpdatePivotsToRectangle(location);
            }
        }

        /// <summary>
        /// Lays out the nine pivots on the picture rectangle whose top-left is the given screen
        /// location.
        /// </summary>
        private void UpdatePivotsToRectangle(Point location)
        {
            double width = _selectedObject.PictureWidth, height = _selectedObject.PictureHeight;
            // Without a media element or selected video, the raw picture size is used as the
            // screen size.
            if (MarkingControl.MediaElement != null && MarkingControl.SelectedVideo != null)
            {
                width = _selectedObject.PictureWidth * MarkingControl.MediaElement.ActualWidth / MarkingControl.SelectedVideo.VideoWidth;
                height = _selectedObject.PictureHeight * MarkingControl.MediaElement.ActualHeight / MarkingControl.SelectedVideo.VideoHeight;
            }
            var rect = new Rect(location, new Size(width, height));

            var halfWidth = rect.Width/2;
            var halfHeight = rect.Height/2;
            // Corners sit at the rectangle corners, edge pivots at the edge midpoints, and the
            // manual-tracking pivot at the centre.
            _pivots[GrabType.LeftTop].Location = new Point(rect.X, rect.Y);
            _pivots[GrabType.Top].Location = new Point(rect.X + halfWidth, rect.Y);
            _pivots[GrabType.RightTop].Location = new Point(rect.X + rect.Width, rect.Y);
            _pivots[GrabType.Right].Location = new Point(rect.X + rect.Width, rect.Y + halfHeight);
            _pivots[GrabType.RightBottom].Location = new Point(rect.X + rect.Width, rect.Y + rect.Height);
            _pivots[GrabType.Bottom].Location = new Point(rect.X + halfWidth, rect.Y + rect.Height);
            _pivots[GrabType.LeftBottom].Location = new Point(rect.X, rect.Y + rect.Height);
            _pivots[GrabType.Left].Location = new Point(rect.X, rect.Y + halfHeight);
            _pivots[GrabType.ManualTracking].Location = new Point(rect.X + halfWidth, rect.Y + halfHeight);

            // Anchor pivots keep their current visibility. The ManualTracking pivot ends up
            // collapsed only when the picture is not Static; for a Static picture it is shown
            // whatever the tool mode. Every other pivot is made visible.
            foreach (var pivot in _pivots.Values)
            {
                if (pivot.GrabType == GrabType.Anchor) continue;

                if (pivot.GrabType == GrabType.ManualTracking && (VisualObjectToolMode != VisualObjectToolMode.ManualTracking || _selectedObject.PictureBehaviour != EnableBehaviour.Static))
                {
                    if (_selectedObject.PictureBehaviour != EnableBehaviour.Static)
                    {
                        pivot.Visibility = Visibility.Collapsed;
                        continue;
                    }
                }

                pivot.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Resets a Static picture to a default marker and a 200x200 size, replacing any markers
        /// the object already had.
        /// </summary>
        public override void DrawDefault()
        {
            _startPictureSize = new SizeT<int>(50, 50);

            // Markers are copied to an array before removal so the Markers collection is not
            // changed while it is being enumerated.
            var oldMarkers = _markingControl.CanvasMarkup.Matrix.Markers.Where(marker => Math.Abs(marker.IdActiveObject) == _selectedObject.ID).ToArray();
            for (int i = 0; i < oldMarkers.Length; i++)
            {
                _markingControl.CanvasMarkup.Matrix.Markers.Remove(oldMarkers[i]);
            }
            // The drag start and flip points are preset here so that later moves have an anchor
            // even though no pivot was grabbed.
            _dragStartPointMatrix = new PointT<int>(10, 10);
            _flipPointMatrix = _dragStartPointMatrix;
            _dragStartPointVideo = new Point(100, 100);
            _flipPointCanvasVisualObjects = _dragStartPointVideo;
            // A new location marker for this object is placed at matrix cell (1,1) and added to
            // the matrix.
            _locationMarker = new Marker();
            _locationMarker.IdActiveObject = (short) _selectedObject.ID;
            _locationMarker.X = 1;
            _locationMarker.Y = 1;

            _markingControl.CanvasMarkup.Matrix.Markers.Add(_locationMarker);
            // When CurrentObjectMapList is null, the matrix is committed together with zero popup
            // dimensions.
            if (_markingControl.CurrentObjectMapList == null)
            {
                var dictionary = new Dictionary<string, object>();
                dictionary.Add("PopupWidth", 0);
                dictionary.Add("PopupHeight", 0);
                _batchCommand.Execute(new object[] {_markingControl.CanvasMarkup.Matrix.Encode(), dictionary});
            }
            // SetMarkers replaces the object's markers with a copy of the location marker. Then
            // both canvases are redrawn and the pivots placed.
            SetMarkers();
            _markingControl.CanvasMarkup.DrawMarkup();
            _markingControl.CanvasVisualObjects.DrawMarkup();
            UpdatePivots();

            // The picture becomes 200x200 on the object. Only a Static picture sends this size,
            // with the encoded matrix, through the batch command.
            var pictureSettings = new Dictionary<string, object>();
            pictureSettings.Add("PictureWidth", 200);
            pictureSettings.Add("PictureHeight", 200);
            _selectedObject.PictureWidth = 200;
            _selectedObject.PictureHeight = 200;
            if (_selectedObject.PictureBehaviour == EnableBehaviour.Static)
            {
                _batchCommand.Execute(new object[] {_markingControl.CanvasMarkup.Matrix.Encode(), pictureSettings});
            }
        }
        #endregion

        #region CanvasVisualObjects

        /// <summary>
        /// Selects the active object under the click: either the one whose drawn path was hit, or
        /// the one whose ID is stored in the markup matrix at the click position.
        /// </summary>
        public void SelectObject(MouseButtonEventArgs e)
        {
            if (MarkingControl.CurrentMarkupTool == null) return;
            if (MarkingControl.CurrentMarkupTool.MarkingControl == null) return;
            // A hit on a drawn path carries its PathWrapper in Tag. The object key is found by
            // matching that wrapper among the canvas's visual objects.
            var shape = e.OriginalSource as Path;
            if (shape != null && shape.Tag != null)
            {
                var wrapper = shape.Tag as PathWrapper;
                var res = MarkingControl.CurrentMarkupTool.MarkingControl.CanvasVisualObjects._visualObjects.FirstOrDefault(v => v.Value == wrapper);
                if (res.Value != null)
                {
                    AvsProject.CurrentProject.ActiveObjects.SelectedItem = res.Key;
                }
            }
            else
            {
                // Otherwise the click position on the markup canvas is truncated to integers to
                // index the matrix. Negative positions return early, and a cell value of 0 selects
                // nothing.
                Point position = e.GetPosition(MarkingControl.CurrentMarkupTool.MarkingControl.CanvasMarkup);
                if (position.X < 0 || position.Y < 0)
                {
                    return;
                }
                var objectId = MarkingControl.CurrentMarkupTool.MarkingControl.CanvasMarkup.Matrix[(int) position.X, (int) position.Y];
                if (objectId != 0)
                {
                    // The first active object whose ID equals the cell value becomes the project's
                    // selected item.
                    for (int i = 0; i < AvsProject.CurrentProject.ActiveObjects.Count; i++)
                    {
                        if (AvsProject.CurrentProject.ActiveObjects[i].ID == objectId)
                        {
                            AvsProject.CurrentProject.ActiveObjects.SelectedItem = AvsProject.CurrentProject.ActiveObjects[i];
                            break;
                        }
                    }
                }
            }
        }

        protected override void CanvasVisualObjects_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectObject(e);
        }

        /// <summary>
        /// While the canvas itself holds the capture, the picture is rebuilt from the flip point to
        /// the pointer, as in the corner-pivot case.
        /// </summary>
        protected override void CanvasVisualObjects_MouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseCaptureControl == _markingControl.CanvasVisualObjects)
            {
                var newLocation = GetMatrixPosition(e);
                Rect rect;
                var p = e.GetPosition(_markingControl.CanvasVisualObjects);
                rect = new Rect(_flipPointCanvasVisualObjects, p);
                BuildPicture(ref rect);
            }
        }

        /// <summary>
        /// Converts a screen rectangle into picture size and position and applies them, then
        /// redraws. Width and height are scaled by the video-to-screen ratio and truncated to int.
        /// For example, a rectangle 150 wide on a 960 element with a 1920 video gives PictureWidth
        /// 300.
        /// </summary>
        private void BuildPicture(ref Rect rect)
        {
            var location = new Point(rect.Left, rect.Top);
            _selectedObject.PictureWidth = (int) (rect.Width * MarkingControl.SelectedVideo.VideoWidth / MarkingControl.MediaElement.ActualWidth);
            _selectedObject.PictureHeight = (int) (rect.Height * MarkingControl.SelectedVideo.VideoHeight / MarkingControl.MediaElement.ActualHeight);

            // For Static pictures the top-left is mapped into markup-canvas coordinates and
            // truncated. MoveMarker then moves the location marker there, and SetMarkers copies it
            // into the matrix.
            if (_selectedObject.PictureBehaviour == EnableBehaviour.Static)
            {
                var transform = _markingControl.CanvasVisualObjects.TransformToVisual(_markingControl.CanvasMarkup);
                location = transform.Transform(location);
                location.X = (int)location.X;
                location.Y = (int)location.Y;
                MoveMarker(ref location, _locationMarker);

                SetMarkers();
            }
            else
            {
                // Other pictures store the top-left as a video position, truncated to int.
                location = GetVideoPosition(location);

                _selectedObject.PicturePosX = (int) location.X;
                _selectedObject.PicturePosY = (int) location.Y;
            }


            // Both canvases are redrawn before the pivots are updated, so the pivots follow the
            // new size and position.
            _markingControl.CanvasMarkup.DrawMarkup();
            _markingControl.CanvasVisualObjects.DrawMarkup();
            UpdatePivots();
        }

        /// <summary>
        /// Same commit cycle as PivotMouseLeftButtonUp, for a resize captured by the canvas: final
        /// values into the dictionary, start values restored, then the command runs.
        /// </summary>
        protected override void CanvasVisualObjects_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_mouseCaptureControl == _markingControl.CanvasVisualObjects)
            {
                ReleaseMouse();
                var dictionary = new Dictionary<string, object>();
                dictionary.Add("PictureWidth", _selectedObject.PictureWidth);
                dictionary.Add("PictureHeight", _selectedObject.PictureHeight);

                _selectedObject.PictureWidth = _startPictureSize.Width;
                _selectedObject.PictureHeight = _startPictureSize.Height;
                if (_selectedObject.PictureBehaviour == EnableBehaviour.Static)
                {
                    _batchCommand.Execute(new object[] {_markingControl.CanvasMarkup.Matrix.Encode(), dictionary});
                }
                else
                {
                    dictionary.Add("PicturePosX", _selectedObject.PicturePosX);
                    dictionary.Add("PicturePosY", _selectedObject.PicturePosY);

                    _selectedObject.PicturePosX = (int) _dragStartPointVideo.X;
                    _selectedObject.PicturePosY = (int) _dragStartPointVideo.Y;

                    _changeActiveObjectProperties.Execute(dictionary);
                }
            }
        }

        /// <summary>
        /// Keeps exactly one matrix marker for the selected active object: every marker whose
        /// absolute IdActiveObject matches is removed, then a copy of the location marker is added.
        /// </summary>
        private void SetMarkers()
        {
            var markersToRemove = _markingControl.CanvasMarkup.Matrix.Markers.Where(m => Math.Abs(m.IdActiveObject) == _markingControl.SelectedActiveObject.ID).ToArray();
            foreach (var marker in markersToRemove)
            {
                _markingControl.CanvasMarkup.Matrix.Markers.Remove(marker);
            }
            // With no location marker, the object is left with no markers at all.
            if (_locationMarker != null)
            {
                _markingControl.CanvasMarkup.Matrix.Markers.Add(new Marker(_locationMarker));
            }
        }
        #endregion

        /// <summary>
        /// Hides the cursor image on entering the canvas when no cursor source is set.
        /// </summary>
        protected override void CanvasVisualObjects_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_markingControl.CursorImage.Source == null)
            {
                _markingControl.HideCursorImage();
            }
        }

        #region Manual tracking

        /// <summary>
        /// Starts manual tracking of a Static picture: it records the pointer-to-marker offset,
        /// switches the video state to ManualTracking, captures the manual-tracking pivot and
        /// starts the timer.
        /// </summary>
        protected override void ManualTrackingLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_selectedObject != null && !_selectedObject.IsNotBlocked) return;
            _dragStartPointMatrix = GetMatrixPosition(e);
            // Offset from the pointer to the marker in matrix coordinates, applied to every later
            // move.
            _mouseDeltaMatrix = new PointT<int>(_locationMarker.X - _dragStartPointMatrix.X, _locationMarker.Y - _dragStartPointMatrix.Y);
            e.Handled = true;
            _markingControl.CursorImage.Source = _cursors[SelectionCursorType.HandDrag];
            _markingControl.CurrentState = VideoState.ManualTracking;
            // The tracking speed is copied from the marking control at the start of each tracking
            // session.
            TrackingSpeed = _markingControl.TrackingSpeed;
            CaptureMouse(_manualTracking);
            VirtualMarkupInit();
            Timer.Start();
        }

        /// <summary>
        /// Moves the marker with the pointer while the manual-tracking pivot holds the capture,
        /// limiting its position through CheckLocation.
        /// </summary>
        protected override void ManualTrackingMouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseCaptureControl != _manualTracking) return;
            var newLocation = GetMatrixPosition(e);
            var position = new Point(newLocation.X + _mouseDeltaMatrix.X, newLocation.Y + _mouseDeltaMatrix.Y);
            // CheckLocation may change the target point, so the marker is moved only to the
            // adjusted position.
            CheckLocation(ref position);
            MoveMarker(ref position, _locationMarker);
            SetMarkers();
            _markingControl.CanvasMarkup.DrawMarkup();
            _markingControl.CanvasVisualObjects.DrawMarkup();
            UpdatePivots();
        }

        /// <summary>
        /// Writes the current location marker into the matrix and redraws, without updating the
        /// pivots.
        /// </summary>
        protected override void SetMarkersManual()
        {
            SetMarkers();
            _markingControl.CanvasMarkup.DrawMarkup();
            _markingControl.CanvasVisualObjects.DrawMarkup();
        }

        #endregion

        #region Events on canvas

        /// <summary>
        /// Shows the inside cursor image, shifted 16 pixels up and left of the pointer.
        /// </summary>
        private void PathMouseEnter(object sender, MouseEventArgs e)
        {
            _markingControl.CursorImage.Source = _cursors[SelectionCursorType.Inside];
            _markingControl.UpdateCursorPosition(e);
            MarkingControl.CursorImageOffset.X = -16;
            MarkingControl.CursorImageOffset.Y = -16;
            _markingControl.ShowCursorImage();
            // Re-entering the path during its own drag cancels the hide that was deferred on
            // leaving.
            if (_mouseCaptureControl == _pathWrapper.Path)
            {
                _isNeedHideCursorImage = false;
            }
        }

        /// <summary>
        /// While the path is being dragged the hide is deferred to button-up; otherwise the cursor
        /// image is hidden at once.
        /// </summary>
        private void PathMouseLeave(object sender, MouseEventArgs e)
        {
            if (_mouseCaptureControl == _pathWrapper.Path)
            {
                _isNeedHideCursorImage = true;
            }
            else
            {
                _markingControl.HideCursorImage();
            }
        }

        /// <summary>
        /// Starts dragging the whole picture. For Static pictures the offset is kept in matrix
        /// coordinates; for others, in video coordinates with the start position saved for the
        /// commit.
        /// </summary>
        private void PathMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_selectedObject != null && !_selectedObject.IsNotBlocked) return;
            CaptureMouse(_pathWrapper.Path);
            if (_selectedObject.PictureBehaviour == EnableBehaviour.Static)
            {
                _dragStartPointMatrix = GetMatrixPosition(e);
                _mouseDeltaMatrix = new PointT<int>(_locationMarker.X - _dragStartPointMatrix.X, _locationMarker.Y - _dragStartPointMatrix.Y);
            }
            else
            {
                var position = e.GetPosition(_markingControl.CanvasVisualObjects);
                position = GetVideoPosition(position);
                _mouseDeltaVideo = new Point(_selectedObject.PicturePosX - position.X, _selectedObject.PicturePosY - position.Y);
                _dragStartPointVideo = new Point(_selectedObject.PicturePosX, _selectedObject.PicturePosY);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Moves the picture by the pointer plus the stored offset, in matrix or video coordinates
        /// depending on the behaviour, then redraws both canvases and the pivots.
        /// </summary>
        private void PathMouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseCaptureControl == _pathWrapper.Path)
            {
                if (_selectedObject.PictureBehaviour == EnableBehaviour.Static)
                {
                    Point position = new Point();
                    var newLocation = GetMatrixPosition(e);
                    position = new Point(newLocation.X + _mouseDeltaMatrix.X, newLocation.Y + _mouseDeltaMatrix.Y);
                    CheckLocation(ref position);
                    MoveMarker(ref position, _locationMarker);
                    SetMarkers();
                    _markingControl.CanvasMarkup.DrawMarkup();
                    _markingControl.CanvasVisualObjects.DrawMarkup();
                    UpdatePivots();
                }
                else
                {
                    var position = e.GetPosition(_markingControl.CanvasVisualObjects);
                    position = GetVideoPosition(position);
                    // Pointer and delta are truncated separately before being added. For example,
                    // a pointer at 120.7 with a delta of -20.6 gives 120 + -20 = 100.
                    _selectedObject.PicturePosX = (int) position.X + (int) _mouseDeltaVideo.X;
                    _selectedObject.PicturePosY = (int) position.Y + (int) _mouseDeltaVideo.Y;
                    // CheckPictureSize is called on the object after its position changes and
                    // before drawing.
                    _selectedObject.CheckPictureSize();
                    _markingControl.CanvasMarkup.DrawMarkup();
                    _markingControl.CanvasVisualObjects.DrawMarkup();
                    UpdatePivots();
                }
            }
        }

        /// <summary>
        /// Converts a matrix point to pixel values and writes them to the picture position. After
        /// CheckPictureSize runs, it reads the position back and converts it to matrix coordinates
        /// again, so any change CheckPictureSize makes reaches the caller's point.
        /// </summary>
        private void CheckLocation(ref Point location)
        {
            var result = ConvertPointFromMatrixToValue(location, VisualObjectSizeType.Pixel);
            _selectedObject.PicturePosX = (int) result.X;
            _selectedObject.PicturePosY = (int) result.Y;
            _selectedObject.CheckPictureSize();
            result.X = _selectedObject.PicturePosX;
            result.Y = _selectedObject.PicturePosY;
            location = ConvertPointFromValueToMatrix(result, VisualObjectSizeType.Pixel);
        }

        /// <summary>
        /// Ends a path drag. For a Static picture only the encoded matrix is processed, since its
        /// position lives in the marker; for others, the final video position is committed after
        /// restoring the start position.
        /// </summary>
        private void PathMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_mouseCaptureControl == _pathWrapper.Path)
            {
                if (_isNeedHideCursorImage)
                {
                    _markingControl.HideCursorImage();
                    _isNeedHideCursorImage = false;
                }
                if (_selectedObject.PictureBehaviour == EnableBehaviour.Static)
                {
                    _processMarkup.Execute(_markingControl.CanvasMarkup.Matrix.Encode());
                }
                else
                {
                    var dictionary = new Dictionary<string, object>();
                    dictionary.Add("PicturePosX", _selectedObject.PicturePosX);
                    dictionary.Add("PicturePosY", _selectedObject.PicturePosY);

                    _selectedObject.PicturePosX = (int) _dragStartPointVideo.X;
                    _selectedObject.PicturePosY = (int) _dragStartPointVideo.Y;

                    _changeActiveObjectProperties.Execute(dictionary);
                }

                e.Handled = true;
                ReleaseMouse();
            }
        }
        #endregion

        /// <summary>
        /// Rebinds the picture path's mouse handlers to the current selection and gives a picture
        /// with no behaviour a default behaviour and size.
        /// </summary>
        protected override void UpdateMarkingControl()
        {
            base.UpdateMarkingControl();
            if (_pathWrapper != null)
            {
                // Handlers are detached from the previous path first, so repeated calls never
                // leave a path subscribed twice.
                _pathWrapper.Path.MouseEnter -= PathMouseEnter;
                _pathWrapper.Path.MouseLeave -= PathMouseLeave;
                _pathWrapper.Path.MouseLeftButtonDown -= PathMouseLeftButtonDown;
                _pathWrapper.Path.MouseMove -= PathMouseMove;
                _pathWrapper.Path.MouseLeftButtonUp -= PathMouseLeftButtonUp;
            }
            if (_markingControl != null && _selectedObject != null)
            {
                // A picture with behaviour None becomes OnClick at 160x120 through the property
                // command.
                if (_selectedObject.PictureBehaviour == EnableBehaviour.None)
                {
                    var dictionary = new Dictionary<string, object>();
                    dictionary.Add("PictureBehaviour", EnableBehaviour.OnClick);
                    dictionary.Add("PictureWidth", 160);
                    dictionary.Add("PictureHeight", 120);
                    _changeActiveObjectProperties.Execute(dictionary);
                }
                _markingControl.CursorImage.Source = null;
                DrawDefaultIfStaticWithoutMarker(_selectedObject.PictureBehaviour);
                // Handlers are attached only when the canvas has a path for the selected object;
                // otherwise _pathWrapper keeps the previous wrapper.
                if (_markingControl.CanvasVisualObjects._visualObjects.ContainsKey(_selectedObject))
                {
                    _pathWrapper = _markingControl.CanvasVisualObjects._visualObjects[_selectedObject];
                    _pathWrapper.Path.MouseEnter += PathMouseEnter;
                    _pathWrapper.Path.MouseLeave += PathMouseLeave;
                    _pathWrapper.Path.MouseLeftButtonDown += PathMouseLeftButtonDown;
                    _pathWrapper.Path.MouseMove += PathMouseMove;
                    _pathWrapper.Path.MouseLeftButtonUp += PathMouseLeftButtonUp;
                }
            }
        }

        /// <summary>
        /// After the base handling, a change of PictureBehaviour to None clears the current markup
        /// tool.
        /// </summary>
        protected override void SelectedObjectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.SelectedObjectPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "PictureBehaviour":
                    if (_selectedObject.PictureBehaviour == EnableBehaviour.None)
                    {
                        _markingControl.CurrentMarkupTool = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// The body is empty, so stopping marking has no effect for this tool.
        /// </summary>
        public override void StopMarking()
        {
        }
    }
}
