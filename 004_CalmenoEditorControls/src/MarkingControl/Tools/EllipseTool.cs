/*
 * Lets the user drag out an ellipse on the marking canvas and writes it into the markup matrix.
 * Mouse down captures the mouse and stores the start point. Each move rebuilds the preview ellipse
 * from the box between the start and the pointer. Mouse up fills the ellipse into
 * CanvasMarkup.Matrix, with !IsEraser as the value, and hands the encoded matrix to
 * _processMarkup. _startMousePos, _rect and _ellipseGeometry carry the drag across these handlers.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Calmeno.Api;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    /// <summary>
    /// Drags out the bounding box of an ellipse on the canvas and fills the ellipse into the markup
    /// matrix, or clears it when IsEraser is set.
    /// </summary>
    public class EllipseTool : ShapeToolBase
    {
        private readonly EllipseGeometry _ellipseGeometry;
        private readonly BitmapImage _cursor;

        Point _startMousePos;
        Rect _rect;

        public EllipseTool()
        {
            _ellipseGeometry = new EllipseGeometry();
            _previewFigure.Data = _ellipseGeometry;

            _cursor = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/Ellipse.png", "Calmeno.Editor.Controls"));
        }

        protected override void UpdateMarkingControl()
        {
            base.UpdateMarkingControl();
            if (_markingControl != null)
            {
                _markingControl.CursorImage.Source = _cursor;
                _markingControl.CursorImageOffset.X = -10;
                _markingControl.CursorImageOffset.Y = -13;
            }
        }

        protected override void CanvasVisualObjects_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CaptureMouse(_markingControl.CanvasVisualObjects);

            _startMousePos = e.GetPosition(_markingControl.CanvasMarkup);
            CalculateIntPoint(ref _startMousePos);
            // An empty rect marks a press with no drag yet, and mouse up then writes nothing.
            _rect = Rect.Empty;

            _previewFigure.StrokeThickness = _markingControl.CanvasMarkup.InvertScale;
        }

        protected override void CanvasVisualObjects_MouseMove(object sender, MouseEventArgs e)
        {
            base.CanvasVisualObjects_MouseMove(sender, e);
            // Only a drag that began with a press on this canvas, which took the capture, updates
            // the preview.
            if (_mouseCaptureControl == _markingControl.CanvasVisualObjects)
            {
                Point currentPos = e.GetPosition(_markingControl.CanvasMarkup);
                CalculateIntPoint(ref currentPos);

                // Building a Rect from two points orders the corners, so dragging up or left
                // works: start (10,20) and pointer (4,30) give X 4, Y 20, width 6, height 10, and
                // so a centre of (7,25) with radii 3 and 5.
                _rect = new Rect(_startMousePos, currentPos);
                _ellipseGeometry.Center = new Point(_rect.X + _rect.Width / 2, _rect.Y + _rect.Height / 2);
                _ellipseGeometry.RadiusX = _rect.Width / 2;
                _ellipseGeometry.RadiusY = _rect.Height / 2;
                _previewFigure.Data = _ellipseGeometry;
                // A drag along one axis gives zero width or height and keeps the preview hidden.
                if (_rect.Width > 0 && _rect.Height > 0)
                {
                    _previewFigure.Visibility = Visibility.Visible;
                }
                else
                {
                    _previewFigure.Visibility = Visibility.Hidden;
                }
            }
        }

        protected override void CanvasVisualObjects_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_mouseCaptureControl == _markingControl.CanvasVisualObjects)
            {
                ReleaseMouse();
                _previewFigure.Visibility = Visibility.Hidden;
                // Nothing is written for a zero-sized box or when no active object is selected.
                if (!_rect.IsEmpty && _rect.Width > 0 && _rect.Height > 0 && _markingControl.SelectedActiveObject != null)
                {
                    // The matrix changes in place before it is encoded and passed on.
                    FillEllipse(_ellipseGeometry.Center, _ellipseGeometry.RadiusX, _ellipseGeometry.RadiusY, !IsEraser, _markingControl.CanvasMarkup.Matrix);

                    MarkupToolBase._processMarkup.Execute(_markingControl.CanvasMarkup.Matrix.Encode());
                }
            }
        }

        public override void StopMarking()
        {
            // Ends any drag in progress and removes its preview.
            ReleaseMouse();
            _previewFigure.Visibility = Visibility.Hidden;
        }
    }
}
