/*
 * Lets the user drag out an axis-aligned rectangle on the marking canvas and fill it into the
 * markup matrix, with the fill flag negated when IsEraser is set. A left press captures the mouse
 * on CanvasVisualObjects and records the start point in CanvasMarkup coordinates. Each move while
 * the mouse is captured resizes the preview figure. Release fills the final rectangle and hands
 * the encoded matrix to the shared _processMarkup command. Move and release act only while
 * CanvasVisualObjects holds the capture.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Calmeno.Api;
using Calmeno.Editor.Commands;
using Calmeno.Editor.ViewModel;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    public class RectangleTool : ShapeToolBase
    {
        private readonly RectangleGeometry _rectangleGeometry;
        private readonly BitmapImage _cursor;

        Point _startMousePos;

        public RectangleTool()
        {
            _rectangleGeometry = new RectangleGeometry();
            // The preview path shares this one geometry instance, which the mouse handlers resize
            // in place.
            _previewFigure.Data = _rectangleGeometry;

            _cursor = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/rectangle.png", "Calmeno.Editor.Controls"));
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
            // Clearing the rect keeps the previous drag's rectangle out of the new drag until the
            // first move.
            _rectangleGeometry.Rect = Rect.Empty;

            _startMousePos = e.GetPosition(_markingControl.CanvasMarkup);
            // Both corners pass through CalculateIntPoint before the Rect is built from them.
            CalculateIntPoint(ref _startMousePos);

            // Stroke thickness is read from CanvasMarkup.InvertScale only when the mouse is
            // pressed and is not updated during the drag.
            _previewFigure.StrokeThickness = _markingControl.CanvasMarkup.InvertScale;
        }

        protected override void CanvasVisualObjects_MouseMove(object sender, MouseEventArgs e)
        {
            base.CanvasVisualObjects_MouseMove(sender, e);
            if (_mouseCaptureControl == _markingControl.CanvasVisualObjects)
            {
                Point currentPos = e.GetPosition(_markingControl.CanvasMarkup);
                CalculateIntPoint(ref currentPos);

                // Rect(Point, Point) orders the corners, so dragging up or left still gives a
                // positive size; a start at (10,10) and a current point at (4,20) give X 4, width
                // 6 and height 10.
                _rectangleGeometry.Rect = new Rect(_startMousePos, currentPos);
                _previewFigure.Data = _rectangleGeometry;
                // A drag with zero width or zero height hides the preview.
                if (_rectangleGeometry.Rect.Width > 0 && _rectangleGeometry.Rect.Height > 0)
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
                // Fills only a rectangle with positive area, and only while an active object is
                // selected; otherwise the release just ends the drag and leaves the matrix
                // unchanged.
                if (_rectangleGeometry.Rect.Width > 0 && _rectangleGeometry.Rect.Height > 0 && _markingControl.SelectedActiveObject != null)
                {
                    FillRectangle(_rectangleGeometry.Rect, !IsEraser);

                    MarkupToolBase._processMarkup.Execute(_markingControl.CanvasMarkup.Matrix.Encode());
                }
            }
        }

        /// <summary>
        /// Does not call base; it only drops the capture and hides the preview, so a drag in
        /// progress ends without changing the matrix.
        /// </summary>
        public override void StopMarking()
        {
            ReleaseMouse();
            _previewFigure.Visibility = Visibility.Hidden;
        }
    }
}
