/*
 * Lets the user paint on or erase from the markup matrix of the marking control. A left press on
 * the visual-objects canvas starts a stroke only if an active object is selected: it takes mouse
 * capture and stamps one cell at the pointer. While the canvas holds capture, each move draws a
 * line from the previous pointer position to the current one. Release encodes the whole matrix and
 * hands it to the markup command. Points are read in CanvasMarkup coordinates, so they line up
 * with the matrix and not with the screen.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static Calmeno.Api.ApiHelper;
using Calmeno.Markup;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    public class PenTool : MarkupToolBase
    {
        /// <summary>
        /// Last pointer position in CanvasMarkup coordinates, used as the start of the next line
        /// segment.
        /// </summary>
        private Point _prevMousePosition;
        private int _size;
        public int Size
        {
            get { return _size; }
            set
            {
                // Raises PropertyChanged on every assignment, even when the value is unchanged.
                _size = value;
                OnPropertyChanged("Size");
            }
        }

        private bool _isEraser;
        public bool IsEraser
        {
            get { return _isEraser; }
            set
            {
                _isEraser = value;
                OnPropertyChanged("IsEraser");
            }
        }

        private readonly BitmapImage _cursorPen;
        private readonly BitmapImage _cursorEraser;

        public PenTool()
        {
            _cursorPen = new BitmapImage(ResourceUri.GetUri("Assets/Cursors/Pen.png", "Calmeno.Editor.Controls"));
            _cursorEraser = new BitmapImage(ResourceUri.GetUri("Assets/Cursors/eraser.png", "Calmeno.Editor.Controls"));
        }

        protected override void UpdateMarkingControl()
        {
            if(MarkingControl != null)
            {
                // The cursor image is moved by an offset so its tip sits at the pointer; each
                // picture has its own X offset.
                if (IsEraser)
                {
                    _markingControl.CursorImage.Source = _cursorEraser;
                    _markingControl.CursorImageOffset.X = -5;
                    _markingControl.CursorImageOffset.Y = -27;
                }
                else
                {
                    _markingControl.CursorImage.Source = _cursorPen;
                    _markingControl.CursorImageOffset.X = -2;
                    _markingControl.CursorImageOffset.Y = -27;
                }
            }
        }

        protected override void CanvasVisualObjects_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_markingControl.SelectedActiveObject == null) return;
            CaptureMouse(_markingControl.CanvasVisualObjects);
            _prevMousePosition = e.GetPosition(_markingControl.CanvasMarkup);

            // Stamps once on press so a click without any movement still leaves a mark;
            // coordinates are truncated to int, and the boolean argument is true for the pen and
            // false for the eraser.
            FillCell((int)_prevMousePosition.X, (int)_prevMousePosition.Y, _size, !IsEraser, _markingControl.CanvasMarkup.Matrix);
        }

        protected override void CanvasVisualObjects_MouseMove(object sender, MouseEventArgs e)
        {
            base.CanvasVisualObjects_MouseMove(sender, e);
            // Moves only draw while this stroke holds capture on the canvas, so hovering does
            // nothing.
            if (_mouseCaptureControl != _markingControl.CanvasVisualObjects) return;
            var location = e.GetPosition(_markingControl.CanvasMarkup);
            // Joins consecutive move positions with a line, so a fast drag whose events land far
            // apart still leaves an unbroken stroke.
            DrawLine(_prevMousePosition, location, _size,!_isEraser, _markingControl.CanvasMarkup.Matrix);
            _prevMousePosition = location;
        }

        protected override void CanvasVisualObjects_MouseEnter(object sender, MouseEventArgs e)
        {
            base.CanvasVisualObjects_MouseEnter(sender, e);
            // Resets the segment start on entry, so the next line begins at the entry point and
            // not where the pointer last was.
            _prevMousePosition = e.GetPosition(_markingControl.CanvasMarkup);

        }
        protected override void CanvasVisualObjects_MouseLeave(object sender, MouseEventArgs e)
        {
            base.CanvasVisualObjects_MouseLeave(sender, e);

        }

        protected override void CanvasVisualObjects_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_mouseCaptureControl != _markingControl.CanvasVisualObjects)
                return;
            ReleaseMouse();
            // The finished stroke is committed as the encoded full matrix, once per press/release
            // pair.
            _processMarkup.Execute(_markingControl.CanvasMarkup.Matrix.Encode());
        }

        public override void StopMarking()
        {
            // Releasing capture here stops a stroke that is in progress.
            ReleaseMouse();
        }
    }
}
