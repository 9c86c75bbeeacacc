using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Calmeno.Api;
using Calmeno.Markup;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    public partial class FillTool:MarkupToolBase
    {
        /// <summary>
        /// Loaded once per tool instance and reused each time the tool becomes active.
        /// </summary>
        private BitmapImage _cursor;

        public FillTool()
        {
            _cursor = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/Fill.png", "Calmeno.Editor.Controls"));
        }

        /// <summary>
        /// Updates the marking control.
        /// </summary>
        protected override void UpdateMarkingControl()
        {
            if (_markingControl != null)
            {
                _markingControl.CursorImage.Source = _cursor;
                // The cursor image is drawn 21 units up and left of the mouse position.
                _markingControl.CursorImageOffset.X = -21;
                _markingControl.CursorImageOffset.Y = -21;
            }
        }

        protected override void CanvasVisualObjects_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Nothing to fill with unless an object is selected.
            if (_markingControl.SelectedActiveObject == null)
            {
                return;
            }

            // The fill starts in the cell under the pointer, truncated as MarkerTool does
            // (GetMatrixPosition rounds to the nearest grid corner, a neighbouring cell on a click
            // in a cell's right or bottom half); a pointer on the far edge is clamped into the
            // matrix as FillEllipse does.
            var point = e.GetPosition(_markingControl.CanvasMarkup);
            var position = new PointT<int>((int)point.X, (int)point.Y);
            if (position.X < 0) position.X = 0;
            if (position.X > _markingControl.CanvasMarkup.Matrix.Width - 1) position.X = _markingControl.CanvasMarkup.Matrix.Width - 1;
            if (position.Y < 0) position.Y = 0;
            if (position.Y > _markingControl.CanvasMarkup.Matrix.Height - 1) position.Y = _markingControl.CanvasMarkup.Matrix.Height - 1;
            Fill(position.X, position.Y, _markingControl.CanvasMarkup.Matrix);
            // The filled matrix is committed in encoded form.
            _processMarkup.Execute(_markingControl.CanvasMarkup.Matrix.Encode());
        }

        /// <summary>
        /// The tool holds no selection state, so there is nothing to reset.
        /// </summary>
        public override void StopMarking()
        {
        }
    }
}
