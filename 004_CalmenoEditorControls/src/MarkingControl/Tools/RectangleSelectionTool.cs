/*
 * Maintains a rectangular selection over the markup matrix: dragging on the canvas creates it,
 * dragging the dashed rectangle moves it, and dragging one of eight pivots resizes it. The
 * selection lives in integer matrix coordinates in SelectionRect. Every assignment through that
 * property raises PropertyChanged, and the handler wired in the constructor then calls
 * UpdateSelectionRect to redraw the on-screen rectangle and place the pivots. Which element holds
 * mouse capture (_mouseCaptureControl) decides whether a move belongs to creation, moving or
 * resizing. UpdateMarkingControl must attach the rectangle and pivots to a control before any of
 * them can appear.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Calmeno.Markup;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    public class RectangleSelectionTool : SelectionToolBase
    {
        #region Var
        /// <summary>
        /// The visible dashed outline; it is positioned through _rectangleLocation in
        /// marking-control coordinates, not in matrix cells.
        /// </summary>
        protected Rectangle _rectangle;
        protected TranslateTransform _rectangleLocation;

        /// <summary>
        /// Selection in matrix cells; assign it through SelectionRect, because writing the field
        /// directly skips the screen refresh.
        /// </summary>
        protected RectT<int> _selectionRect;

        public RectT<int> SelectionRect
        {
            get { return _selectionRect; }
            set { _selectionRect = value;
                OnPropertyChanged("SelectionRect");
            }
        }

        /// <summary>
        /// Flip state across resizes. These flags toggle each time a pivot drag crosses the anchor
        /// and are cleared only when a new selection is started on the canvas. The _prev pair holds
        /// the crossing state of the last move within the current drag and is reset on pivot
        /// release.
        /// </summary>
        protected bool _horizontalFlipped;
        protected bool _verticalFlipped;
        protected bool _prevHorizontalFlipped;
        protected bool _prevVerticalFlipped;

        #endregion

        #region Constructor

        public RectangleSelectionTool()
        {
            _rectangle = new Rectangle();
            _rectangle.Fill = new SolidColorBrush(Colors.Transparent);
            _rectangle.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            _rectangle.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            _rectangle.Opacity = 0.5;
            _rectangle.Stroke = System.Windows.Media.Brushes.Red;
            _rectangle.StrokeThickness = 1.5;
            // WPF scales dash lengths by StrokeThickness, so this is 5 units drawn and 2 units
            // gapped, each 1.5 pixels wide.
            _rectangle.StrokeDashArray = new System.Windows.Media.DoubleCollection(new double[] { 5, 2});

            _rectangleLocation = new TranslateTransform();
            _rectangle.RenderTransform = _rectangleLocation;

            _rectangle.MouseLeftButtonDown += RectangleMouseDown;
            _rectangle.MouseMove += RectangleMouseMove;
            _rectangle.MouseLeftButtonUp += RectangleMouseUp;
            _rectangle.MouseEnter += RectangleMouseEnter;
            _rectangle.MouseLeave += RectangleMouseLeave;

            // This subscription keeps the on-screen rectangle and pivots in step with every
            // SelectionRect assignment.
            PropertyChanged += SelectionToolPropertyChanged;
        }
        #endregion

        #region Private method

        protected virtual void RectangleMouseDown(object sender, MouseButtonEventArgs e)
        {
            CaptureMouse(_rectangle);
            _dragStartPointMatrix = GetMatrixPosition(e);
            // Handled stops the press from bubbling further, so it is not treated as a press
            // elsewhere.
            e.Handled = true;
        }
        protected virtual void RectangleMouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseCaptureControl != _rectangle)
                return;
            var pos = GetMatrixPosition(e);
            // The delta is incremental, measured from the last move and not from the original grab
            // point.
            var delta = new Point(pos.X - _dragStartPointMatrix.X, pos.Y - _dragStartPointMatrix.Y);
            // Example: X=10, Width=20, matrix width 100, delta +80. Since 100-20 < 90, the delta
            // becomes 100-20-10=70 and X ends at 80, flush with the right border.
            CheckLocation(ref delta);
            // The start point advances to the raw pointer even after clamping, so a rectangle
            // stopped at a border moves again as soon as the pointer turns back.
            _dragStartPointMatrix = pos;
            SelectionRect = new RectT<int>(_selectionRect.X + (int) delta.X, _selectionRect.Y + (int) delta.Y, _selectionRect.Width, _selectionRect.Height);

        }

        /// <summary>
        /// Shrinks the delta so the moved rectangle stays within 0..matrix size minus its own size
        /// on each axis.
        /// </summary>
        private void CheckLocation(ref Point delta)
        {
            var matrixWidth = MarkingControl.CanvasMarkup.Matrix.Width;
            var matrixHeight = MarkingControl.CanvasMarkup.Matrix.Height;

            if ((_selectionRect.X + delta.X) < 0)
                delta.X = -_selectionRect.X;
            if ((_selectionRect.Y + delta.Y) < 0)
                delta.Y = -_selectionRect.Y;
            if ((matrixWidth - _selectionRect.Width) < (_selectionRect.X + delta.X))
                delta.X = matrixWidth - _selectionRect.Width - _selectionRect.X;
            if ((matrixHeight - _selectionRect.Height) < (_selectionRect.Y + delta.Y))
                delta.Y = matrixHeight - _selectionRect.Height - _selectionRect.Y;
        }

        protected virtual void RectangleMouseUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseMouse();
            var p = e.GetPosition(_rectangle);
            // During capture RectangleMouseLeave does not hide the cursor, so a release outside
            // the rectangle's bounds has to hide it here.
            if (p.X < 0 || p.Y < 0 || p.X > _rectangle.Width || p.Y > _rectangle.Height)
            {
                _markingControl.HideCursorImage();
            }
            e.Handled = true;
        }

        private void RectangleMouseEnter(object sender, MouseEventArgs e)
        {
            _markingControl.CursorImage.Source = _cursors[SelectionCursorType.Inside];
            _markingControl.UpdateCursorPosition(e);
            // The inside cursor image is shifted by 16 on each axis so it is centred on the
            // pointer.
            MarkingControl.CursorImageOffset.X = -16;
            MarkingControl.CursorImageOffset.Y = -16;
            _markingControl.ShowCursorImage();
        }
        private void RectangleMouseLeave(object sender, MouseEventArgs e)
        {
            // While the rectangle holds capture, leaving it mid-drag must keep the cursor;
            // RectangleMouseUp hides it if the release happens outside.
            if (_mouseCaptureControl != _rectangle && _markingControl != null)
            {
                _markingControl.HideCursorImage();
            }
        }

        protected override void PivotMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var pivot = (Pivot) sender;
            _dragStartPointMatrix = GetMatrixPosition(e);
            Point startPoint = _pivots[GrabType.LeftTop].Location;
            Point flipPoint = _pivots[GrabType.LeftTop].Location;
            // The anchor is the pivot opposite the one grabbed: a corner anchors at the opposite
            // corner, an edge at the opposite edge midpoint. The resize then spans from the anchor
            // to the pointer.
            switch (pivot.GrabType)
            {
                case GrabType.LeftTop:
                    startPoint = _pivots[GrabType.RightBottom].Location;
                    flipPoint =  _pivots[GrabType.LeftTop].Location;
                    break;
                case GrabType.Top:
                    startPoint = _pivots[GrabType.Bottom].Location;
                    flipPoint = _pivots[GrabType.Top].Location;
                    break;
                case GrabType.RightTop:
                    startPoint = _pivots[GrabType.LeftBottom].Location;
                    flipPoint =  _pivots[GrabType.RightTop].Location;
                    break;
                case GrabType.Right:
                    startPoint = _pivots[GrabType.Left].Location;
                    flipPoint =  _pivots[GrabType.Right].Location;
                    break;
                case GrabType.RightBottom:
                    startPoint = _pivots[GrabType.LeftTop].Location;
                    flipPoint = _pivots[GrabType.RightBottom].Location;
                    break;
                case GrabType.Bottom:
                    startPoint = _pivots[GrabType.Top].Location;
                    flipPoint = _pivots[GrabType.Bottom].Location;
                    break;
                case GrabType.LeftBottom:
                    startPoint = _pivots[GrabType.RightTop].Location;
                    flipPoint = _pivots[GrabType.LeftBottom].Location;
                    break;
                case GrabType.Left:
                    startPoint = _pivots[GrabType.Right].Location;
                    flipPoint = _pivots[GrabType.Left].Location;
                    break;
            }
            // Pivot locations are in marking-control coordinates; they are converted to
            // CanvasMarkup space and snapped to whole cells so the anchor matches matrix
            // positions.
            startPoint = _markingControl.TransformToVisual(_markingControl.CanvasMarkup).Transform(startPoint);
            CalculateIntPoint(ref startPoint);
            _flipPointMatrix = new PointT<int>((int) startPoint.X, (int) startPoint.Y);
            e.Handled = true;
            CaptureMouse(pivot);

        }
        protected override void PivotMouseMove(object sender, MouseEventArgs e)
        {
            var pivot = (Pivot) sender;
            if (pivot != _mouseCaptureControl) return;
            var matrixPosition = GetMatrixPosition(e);
            // Clamped to 0..Width and 0..Height inclusive, because a selection edge may sit on the
            // far border of the matrix.
            if (matrixPosition.X < 0)
            {
                matrixPosition.X = 0;
            }
            else if (matrixPosition.X > _markingControl.CanvasMarkup.Matrix.Width)
            {
                matrixPosition.X = _markingControl.CanvasMarkup.Matrix.Width;
            }
            if (matrixPosition.Y < 0)
            {
                matrixPosition.Y = 0;
            }
            else if (matrixPosition.Y > _markingControl.CanvasMarkup.Matrix.Height)
            {
                matrixPosition.Y = _markingControl.CanvasMarkup.Matrix.Height;
            }
            int yMin = 0;
            int yMax = 0;
            int xMin = 0;
            int xMax = 0;

            bool horizontalFlipped = false;
            bool verticalFlipped = false;
            switch (pivot.GrabType)
            {
                case GrabType.LeftTop:
                    // A flip means the pointer has crossed to the other side of the anchor.
                    // CreateRect then normalizes, so the size stays non-negative and the rectangle
                    // mirrors around the anchor.
                    horizontalFlipped = matrixPosition.X > _flipPointMatrix.X;
                    verticalFlipped = matrixPosition.Y > _flipPointMatrix.Y;
                    SelectionRect = CreateRect(matrixPosition, _flipPointMatrix);
                    break;
                case GrabType.RightTop:
                    horizontalFlipped = matrixPosition.X < _flipPointMatrix.X;
                    verticalFlipped = matrixPosition.Y > _flipPointMatrix.Y;
                    SelectionRect = CreateRect(matrixPosition, _flipPointMatrix);
                    break;
                case GrabType.RightBottom:
                    horizontalFlipped = matrixPosition.X < _flipPointMatrix.X;
                    verticalFlipped = matrixPosition.Y  < _flipPointMatrix.Y;
                    SelectionRect = CreateRect(matrixPosition, _flipPointMatrix);
                    break;
                case GrabType.LeftBottom:
                    horizontalFlipped = matrixPosition.X > _flipPointMatrix.X;
                    verticalFlipped = matrixPosition.Y < _flipPointMatrix.Y;
                    SelectionRect = CreateRect(matrixPosition, _flipPointMatrix);
                    break;
                case GrabType.Top:
                    // Edge pivots change only one axis; the other keeps the current SelectionRect
                    // values.
                    verticalFlipped = matrixPosition.Y > _flipPointMatrix.Y;
                    yMin = Math.Min(matrixPosition.Y, _flipPointMatrix.Y);
                    yMax = Math.Max(matrixPosition.Y, _flipPointMatrix.Y);
                    SelectionRect = new  RectT<int>(SelectionRect.X, yMin, SelectionRect.Width, yMax - yMin);
                    break;
                case GrabType.Bottom:
                    verticalFlipped = matrixPosition.Y < _flipPointMatrix.Y;
                    yMin = Math.Min(matrixPosition.Y, _flipPointMatrix.Y);
                    yMax = Math.Max(matrixPosition.Y, _flipPointMatrix.Y);
                    SelectionRect = new RectT<int>(SelectionRect.X, yMin, SelectionRect.Width, yMax - yMin);
                    break;
                case GrabType.Right:
                    // Example: anchor X=10 and pointer X=4 gives xMin 4, xMax 10, width 6, with
                    // horizontalFlipped true.
                    horizontalFlipped = matrixPosition.X < _flipPointMatrix.X;
                    xMin = Math.Min(matrixPosition.X, _flipPointMatrix.X);
                    xMax = Math.Max(matrixPosition.X, _flipPointMatrix.X);
                    SelectionRect = new RectT<int>(xMin, SelectionRect.Y, xMax - xMin, SelectionRect.Height);
                    break;
                case GrabType.Left:
                    horizontalFlipped = matrixPosition.X > _flipPointMatrix.X;
                    xMin = Math.Min(matrixPosition.X, _flipPointMatrix.X);
                    xMax = Math.Max(matrixPosition.X, _flipPointMatrix.X);
                    SelectionRect = new RectT<int>(xMin, SelectionRect.Y, xMax - xMin, SelectionRect.Height);
                    break;
            }
            // The persistent flag toggles only when the crossing state changes between moves.
            // Across repeated crossings it ends up true when the total number of crossings is odd.
            if (_prevHorizontalFlipped != horizontalFlipped)
            {
                _horizontalFlipped = !_horizontalFlipped;
            }
            if (_prevVerticalFlipped != verticalFlipped)
            {
                _verticalFlipped = !_verticalFlipped;
            }
            _prevHorizontalFlipped = horizontalFlipped;
            _prevVerticalFlipped = verticalFlipped;
            UpdatePivotCursor(pivot);
        }

        protected override void PivotMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A resize that collapses the selection to zero width or height hides it.
            if (SelectionRect.Width == 0 || SelectionRect.Height == 0)
            {
                HideSelectionRect();
            }
            ReleaseMouse();
            if (_isNeedHideCursorImage)
            {
                MarkingControl.HideCursorImage();
                _isNeedHideCursorImage = false;
            }
            // Cleared so the next pivot drag measures crossings against its own new anchor; the
            // persistent flip flags remain.
            _prevVerticalFlipped = false;
            _prevHorizontalFlipped = false;
            e.Handled = true;
        }

        protected override void PivotMouseEnter(object sender, MouseEventArgs e)
        {
            base.PivotMouseEnter(sender, e);
            // The cursor is shown only while a selection is visible.
            if (_rectangle.Visibility == Visibility.Visible)
            {
                MarkingControl.UpdateCursorPosition(e);
                MarkingControl.ShowCursorImage();
            }
        }

        protected override void CanvasVisualObjects_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing on the canvas discards any current selection and starts a new zero-size one
            // at the pointer, with the flip state cleared.
            CaptureMouse(_markingControl.CanvasVisualObjects);
            _horizontalFlipped = false;
            _verticalFlipped = false;
            _flipPointMatrix = GetMatrixPosition(e);
            SelectionRect = new RectT<int>(_flipPointMatrix.X, _flipPointMatrix.Y, 0, 0);
            ShowSelectionRect();
        }

        protected override void CanvasVisualObjects_MouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseCaptureControl != _markingControl.CanvasVisualObjects) return;
            var pos = GetMatrixPosition(e);
            // The pointer is clamped to the matrix bounds, so the selection cannot extend outside
            // them.
            pos.X = Math.Max(0, Math.Min(pos.X, _markingControl.CanvasMarkup.Matrix.Width));
            pos.Y = Math.Max(0, Math.Min(pos.Y, _markingControl.CanvasMarkup.Matrix.Height));
            SelectionRect = CreateRect(_flipPointMatrix, pos);
        }

        protected override void CanvasVisualObjects_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_mouseCaptureControl != _markingControl.CanvasVisualObjects) return;
            // A click without dragging leaves a zero-size rectangle, which is hidden rather than
            // kept.
            if (SelectionRect.Width == 0 || SelectionRect.Height == 0)
            {
                HideSelectionRect();
            }
            ReleaseMouse();
        }

        /// <summary>
        /// Empty overrides: this tool reacts to no canvas enter or leave.
        /// </summary>
        protected override void CanvasVisualObjects_MouseEnter(object sender, MouseEventArgs e)
        {
            
        }

        protected override void CanvasVisualObjects_MouseLeave(object sender, MouseEventArgs e)
        {
            
        }

        protected virtual void HideSelectionRect()
        {
            _rectangle.Visibility = Visibility.Collapsed;
            foreach (var pivot in _pivots.Values)
            {
                pivot.Visibility = Visibility.Collapsed;    
            }
            // The custom cursor is hidden as well; ShowSelectionRect does not show it again.
            _markingControl.HideCursorImage();
        }
        protected virtual void ShowSelectionRect()
        {
            _rectangle.Visibility = Visibility.Visible;
            foreach (var pivot in _pivots.Values)
            {
                pivot.Visibility = Visibility.Visible;
            }

        }
        /// <summary>
        /// Normalizes two arbitrary corners. Example: (8,3) and (2,7) give X=2, Y=3, Width=6,
        /// Height=4.
        /// </summary>
        protected RectT<int> CreateRect(PointT<int> point1, PointT<int> point2)
        {
            RectT<int> rect = default(RectT<int>);
            rect.X = Math.Min(point1.X, point2.X);
            rect.Y = Math.Min(point1.Y, point2.Y);
            rect.Width = Math.Max(Math.Max(point1.X, point2.X) - rect.X, 0);
            rect.Height = Math.Max(Math.Max(point1.Y, point2.Y) - rect.Y, 0);
            return rect;

        }

        protected virtual void UpdateSelectionRect()
        {
            // The rectangle and pivots are laid out from the screen-space version of the matrix
            // selection, with pivots at the four corners and the four edge midpoints.
            var screenRect = TransformMatrixRectToScreen(_selectionRect);
            _rectangleLocation.X = screenRect.X;
            _rectangleLocation.Y = screenRect.Y;
            _rectangle.Width = screenRect.Width;
            _rectangle.Height = screenRect.Height;
            var halfWidth = screenRect.Width/2.0;
            var halfHeight = screenRect.Height/2.0;
            _pivots[GrabType.LeftTop].Location = new Point(screenRect.X, screenRect.Y);
            _pivots[GrabType.Top].Location = new Point(screenRect.X + halfWidth, screenRect.Y);
            _pivots[GrabType.RightTop].Location = new Point(screenRect.X + screenRect.Width, screenRect.Y);
            _pivots[GrabType.Right].Location = new Point(screenRect.X + screenRect.Width, screenRect.Y + halfHeight);
            _pivots[GrabType.RightBottom].Location = new Point(screenRect.X + screenRect.Width, screenRect.Y + screenRect.Height);
            _pivots[GrabType.Bottom].Location = new Point(screenRect.X + halfWidth, screenRect.Y + screenRect.Height);
            _pivots[GrabType.LeftBottom].Location = new Point(screenRect.X, screenRect.Y + screenRect.Height);
            _pivots[GrabType.Left].Location = new Point(screenRect.X, screenRect.Y + halfHeight);

        }

        protected Rect TransformMatrixRectToScreen(RectT<int> rect)
        {
            // With no control there is no transform, so the matrix values are returned unchanged.
            if (_markingControl == null) return new Rect(rect.X, rect.Y, rect.Width, rect.Height);
            var transform = _markingControl.CanvasMarkup.TransformToVisual(_markingControl);
            var screenPoint = new Point(rect.X, rect.Y);
            screenPoint = transform.Transform(screenPoint);

            var secondPoint = new Point(rect.X +  rect.Width, rect.Y + rect.Height);
            secondPoint = transform.Transform(secondPoint);

            // Rect(Point, Point) takes the min and max of both points, so the result has a
            // non-negative size whatever the transform does.
            return new Rect(screenPoint, secondPoint);
        }
        /// <summary>
        /// Inverse of TransformMatrixRectToScreen: both corners are snapped to cells, then
        /// normalized through CreateRect.
        /// </summary>
        protected RectT<int> TransformScreenRectToMatrix(Rect screenRect)
        {

            var transform = _markingControl.TransformToVisual(_markingControl.CanvasMarkup);
            var screenPoint = new Point(screenRect.X, screenRect.Y);
            screenPoint = transform.Transform(screenPoint);

            var secondPoint = new Point(screenRect.X + screenRect.Width, screenRect.Y + screenRect.Height);
            secondPoint = transform.Transform(secondPoint);

            CalculateIntPoint(ref screenPoint);
            CalculateIntPoint(ref secondPoint);
            return CreateRect(new PointT<int>((int) screenPoint.X, (int) screenPoint.Y),
                              new PointT<int>((int) secondPoint.X, (int) secondPoint.Y));
        }
        #endregion
        
        #region Override
        protected override void UpdateMarkingControl()
        {
            if(_prevMarkingControlValue != null)
            {
                // A WPF element can have only one parent, so the rectangle and pivots must leave
                // the old control before they are added to a new one.
                if (_prevMarkingControlValue.Children.Contains(_rectangle))
                {
                    _prevMarkingControlValue.Children.Remove(_rectangle);
                    foreach (var pivot in _pivots.Values)
                    {
                        _prevMarkingControlValue.Children.Remove(pivot);
                    }
                    
                }
            }
            if(_markingControl != null)
            {
                _markingControl.Children.Add(_rectangle);
                foreach (var pivot in _pivots.Values)
                {
                    _markingControl.Children.Add(pivot);
                }
                // Attaching to a control resets the selection to empty and hidden.
                SelectionRect = new RectT<int>();
                HideSelectionRect();
            }
        }
        #endregion

        #region Event handler

        private void SelectionToolPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectionRect":
                    UpdateSelectionRect();
                    break;
            }
        }

        #endregion
        public override void StopMarking()
        {
          // Intentionally empty: stopping leaves the current selection in place.
          return;
        }

        /// <summary>
        /// The matrix selection does not change when the view is resized; only its screen placement
        /// is recomputed.
        /// </summary>
        internal override void UpdateSize()
        {
            UpdateSelectionRect();
        }
    }
}
