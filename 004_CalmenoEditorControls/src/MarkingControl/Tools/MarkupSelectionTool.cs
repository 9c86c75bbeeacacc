/*
 * Lets the user take the part of the selected active object's markup that lies inside a rectangle
 * and move, resize or mirror it over the rest of the markup. FillBuffer splits the matrix into a
 * foreground buffer (the object's cells and markers inside SelectionRect) and a background buffer
 * (everything else), and records that rectangle as the source. While the rectangle or a pivot is
 * dragged, DrawTempMarkup rebuilds the matrix from the background and paints the foreground scaled
 * into the current SelectionRect. On release, a changed rectangle is encoded and passed to
 * _processMarkup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Calmeno.Api;
using Calmeno.Editor.Commands;
using Calmeno.Markup;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Calmeno.Log;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    /// <summary>
    /// Класс предназначен для выделения области разметки и её перемещения
    /// </summary>
    public class MarkupSelectionTool : RectangleSelectionTool
    {
        /// <summary>
        /// The selected object's cells and markers that lay inside the selection when FillBuffer
        /// ran. It has the matrix size and keeps the original coordinates, so SetNearestNeighbor
        /// and SetMarkers locate it through _markupSelectedRect.
        /// </summary>
        protected MarkupMatrix _bufferForeground;
        /// <summary>
        /// Every other cell and marker of the matrix; DrawTempMarkup copies it back as the base
        /// before drawing the moved foreground.
        /// </summary>
        protected MarkupMatrix _bufferBackground;
        /// <summary>
        /// SelectionRect as it was when FillBuffer ran: the source area from which the later
        /// positions and sizes of SelectionRect are scaled.
        /// </summary>
        private RectT<int> _markupSelectedRect;
        /// <summary>
        /// Sets prev SelectionRect that takes in objects captured
        /// </summary>
        protected RectT<int> _prevSelectedRect;
        /// <summary>
        /// True only while this tool's own _processMarkup.Execute call runs, so
        /// CurrentObjectMapListChanged ignores the change it causes instead of clearing the buffers
        /// and reselecting.
        /// </summary>
        protected bool _isMarkupChanging;

        public MarkupSelectionTool()
        {
            // Listens to its own property changes so that a zero-size SelectionRect can empty the
            // buffers.
            PropertyChanged += MarkupSelectionToolPropertyChanged;
        }

        protected override void PivotMouseMove(object sender, MouseEventArgs e)
        {
            base.PivotMouseMove(sender, e);

            var pivot = (Pivot)sender;
            // Only the pivot that holds mouse capture redraws the preview; moving over an idle
            // pivot changes nothing.
            if (pivot==_mouseCaptureControl)
            {
                DrawTempMarkup();                
            }
        }

        protected override void PivotMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            base.PivotMouseLeftButtonUp(sender, e);

            if (_prevSelectedRect.X != SelectionRect.X || _prevSelectedRect.Y != SelectionRect.Y ||     //Control that MarkupState really have changed
                _prevSelectedRect.Width != SelectionRect.Width || _prevSelectedRect.Height != SelectionRect.Height)
            {
                // The flag is raised around Execute so that a map-list event fired by this commit
                // does not rebuild the selection from the new markup.
                _isMarkupChanging = true;
                _processMarkup.Execute(_markingControl.CanvasMarkup.Matrix.Encode());
                _isMarkupChanging = false;
            }
        }

        protected override void RectangleMouseDown(object sender, MouseButtonEventArgs e)
        {
            base.RectangleMouseDown(sender, e);
            // Records the rectangle at press time; both mouse-up handlers compare against it to
            // decide whether to commit.
            _prevSelectedRect = SelectionRect;
        }

        protected override void RectangleMouseMove(object sender, MouseEventArgs e)
        {
            base.RectangleMouseMove(sender, e);
            // With no selected object there is no foreground to preview, though the base handler
            // has already run.
            if (_markingControl.SelectedActiveObject == null)
            {
                return;                
            }

            if (_mouseCaptureControl == _rectangle)
            {
                DrawTempMarkup();
            }            
        }

        protected override void RectangleMouseUp(object sender, MouseButtonEventArgs e)
        {
            base.RectangleMouseUp(sender, e);

            if (_prevSelectedRect.X != SelectionRect.X || _prevSelectedRect.Y != SelectionRect.Y ||
                _prevSelectedRect.Width != SelectionRect.Width || _prevSelectedRect.Height != SelectionRect.Height)
            {
                _isMarkupChanging = true;
                _processMarkup.Execute(_markingControl.CanvasMarkup.Matrix.Encode());
                _isMarkupChanging = false;
            }
        }
        
        protected override void CanvasVisualObjects_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            base.CanvasVisualObjects_MouseLeftButtonUp(sender, e);

            // FillBuffer dereferences SelectedActiveObject and needs a non-empty rectangle;
            // otherwise the buffers keep their previous contents.
            if (SelectionRect.Width > 0 && SelectionRect.Height > 0
                && _markingControl.SelectedActiveObject!=null)
            {
                FillBuffer(); 
            }
        }

        private void MarkupSelectionToolPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectionRect":
                    // A zero-size rectangle produced while the canvas itself holds mouse capture
                    // empties both buffers, so a later drag has nothing to move.
                    if (SelectionRect.Width == 0 && SelectionRect.Height == 0
                        && _mouseCaptureControl == _markingControl.CanvasMarkup)
                    {
                        _bufferForeground.Clear();
                        _bufferBackground.Clear();                        
                    }
                    break;
            }
        }

        protected override void UpdateMarkingControl()
        {
            base.UpdateMarkingControl();

            // Moves both event subscriptions from the previous marking control to the current one,
            // so a detached control's events no longer reach this tool.
            if (_prevMarkingControlValue!=null)
            {
                _prevMarkingControlValue.SelectedActiveObjectChanged -= SelectedObjectChanged;
                _prevMarkingControlValue.CurrentObjectMapListChanged -= CurrentObjectMapListChanged;                
            }
            
            if (_markingControl!=null)
            {
                _markingControl.SelectedActiveObjectChanged += SelectedObjectChanged;
                _markingControl.CurrentObjectMapListChanged += CurrentObjectMapListChanged;

                var matrix = _markingControl.CanvasMarkup.Matrix;
                // The buffers match the matrix size, so buffer coordinates equal matrix
                // coordinates.
                _bufferForeground = new MarkupMatrix(matrix.Width, matrix.Height);
                _bufferBackground = new MarkupMatrix(matrix.Width, matrix.Height);
                
                if (_markingControl.SelectedActiveObject != null)
                {
                     // A marker counts toward the bounding box when its IdActiveObject equals the
                     // selected ID or its negation.
                     var objectMarkers =
                        matrix.Markers.Where(marker => Math.Abs(marker.IdActiveObject) == _markingControl.SelectedActiveObject.ID)
                            .ToArray();


                    var minX = int.MaxValue;
                    var minY = int.MaxValue;
                    var maxX = int.MinValue;
                    var maxY = int.MinValue;
                    var isFound = false;
                    // Scans every cell for the bounding box of the object's cells and markers.
                    // Example: hits at (3,2), (5,2) and (4,4) give minX 3, maxX 5, minY 2 and maxY
                    // 4.
                    for (var y = 0; y < matrix.Height; y++)
                    {
                        for (var x = 0; x < matrix.Width; x++)
                        {
                            var marker = objectMarkers.FirstOrDefault(m => m.X == x && m.Y == y);
                            if (matrix[x, y] == _markingControl.SelectedActiveObject.ID || marker != null)
                            {
                                isFound = true;
                                if (x < minX)
                                {
                                    minX = x;
                                }

                                if (x > maxX)
                                {
                                    maxX = x;
                                }

                                if (y < minY)
                                {
                                    minY = y;
                                }

                                if (y > maxY)
                                {
                                    maxY = y;
                                }
                            }
                        }
                    }

                    var width = maxX - minX;
                    var height = maxY - minY;

                    if (isFound)
                    {
                        // One is added because the maxima are inclusive, so the example above
                        // yields (3, 2, 3, 3). When nothing matched, SelectionRect is left
                        // unchanged.
                        SelectionRect = new RectT<int>(minX, minY, width + 1, height + 1);
                        FillBuffer();
                        ShowSelectionRect();
                    }                    
                }
            }            
        }

        /// <summary>
        /// Precondition: SelectedActiveObject is not null. Both buffers are cleared first because
        /// each cell is written to only one of them, and the other must keep its cleared value
        /// there.
        /// </summary>
        protected void FillBuffer()
        {
            _bufferForeground.Clear();
            _bufferBackground.Clear();
            var matrix = _markingControl.CanvasMarkup.Matrix;

            // right and bottom are exclusive, for cells and markers alike.
            var right = SelectionRect.X + SelectionRect.Width;
            var bottom = SelectionRect.Y + SelectionRect.Height;
                        
            for (var y = 0; y < matrix.Height; y++)
            {                
                for (var x = 0; x < matrix.Width; x++)
                {
                    // Example: SelectionRect (2, 3, 4, 2) gives right 6 and bottom 5, so cells
                    // with x from 2 to 5 and y from 3 to 4 are inside. Only inside cells holding
                    // the selected ID go to the foreground.
                    if ( x >= SelectionRect.X && x < right &&
                         y >= SelectionRect.Y && y < bottom)
                    {
                        if (_markingControl.CanvasMarkup.Matrix[x, y] == _markingControl.SelectedActiveObject.ID)
                        {
                            _bufferForeground[x, y] = matrix[x, y];
                        }
                        else
                        {
                            _bufferBackground[x, y] = matrix[x, y];
                        }
                    }
                    else
                    {
                        _bufferBackground[x, y] = matrix[x, y];
                    }
                }
            }

            // Markers split the same way, by exact ID equality: the object's markers inside the
            // rectangle go to the foreground and all others to the background, so each marker
            // lands in exactly one buffer.
            var newMarkers = matrix.Markers.Where(marker => marker.IdActiveObject == _markingControl.SelectedActiveObject.ID &&
                                                            marker.X >= SelectionRect.X && marker.X < right &&
                                                            marker.Y >= SelectionRect.Y && marker.Y < bottom)
                                                                .ToArray();
            _bufferForeground.Markers.AddRange(newMarkers);

            newMarkers = matrix.Markers.Where(marker => !(marker.IdActiveObject == _markingControl.SelectedActiveObject.ID &&
                                                            marker.X >= SelectionRect.X && marker.X < right &&
                                                            marker.Y >= SelectionRect.Y && marker.Y < bottom))
                                                                .ToArray();

            _bufferBackground.Markers.AddRange(newMarkers);

            // Freezes the source geometry. SelectionRect then changes during dragging, and the
            // scaling is computed between the two rectangles.
            _markupSelectedRect.X = SelectionRect.X;
            _markupSelectedRect.Y = SelectionRect.Y;
            _markupSelectedRect.Width = SelectionRect.Width;
            _markupSelectedRect.Height = SelectionRect.Height;
        }

        public override void StopMarking()
        {
            Clear();
            HideSelectionRect();
        }

        /// <summary>
        /// Changing the selected object drops the selection, because the buffers hold the previous
        /// object's markup.
        /// </summary>
        private void SelectedObjectChanged(object sender, EventArgs e)
        {
            Clear();
            HideSelectionRect();
        }

        protected virtual void CurrentObjectMapListChanged(object sender, EventArgs e)
        {
            // An outside change to the markup invalidates the buffers, so they are cleared and
            // UpdateMarkingControl reselects the current object's bounding box.
            if (!_isMarkupChanging)
            {
                Clear();
                UpdateMarkingControl();
            }
        }

        protected void Clear()
        {
            _bufferForeground.Clear();
            _bufferBackground.Clear();
            SelectionRect = new RectT<int>();
        }

        /// <summary>
        /// Fills matrix cell (x, y) of SelectionRect from the nearest foreground cell of the source
        /// rectangle: the offset is mirrored when flipped, scaled by source size over destination
        /// size, and truncated. Example: with source (10,10,4,4) and destination (20,20,8,8) the
        /// scale is 0.5, so x 25 has offset 5 and reads source x 12; flipped horizontally, the
        /// offset becomes 8−1−5=2 and reads x 11.
        /// </summary>
        protected void SetNearestNeighbor(int x, int y)
        {
            var matrix = _markingControl.CanvasMarkup.Matrix;
            var sourcePoint = new Point(x - SelectionRect.X, y - SelectionRect.Y);
            if (_horizontalFlipped)
            {
                sourcePoint.X = SelectionRect.Width - 1 - sourcePoint.X;
            }

            if (_verticalFlipped)
            {
                sourcePoint.Y = SelectionRect.Height - 1 - sourcePoint.Y;
            }
            var scale = new Point(((double)_markupSelectedRect.Width) / SelectionRect.Width, ((double)_markupSelectedRect.Height) / SelectionRect.Height);
            var resultPoint = new Point(_markupSelectedRect.X + sourcePoint.X * (scale.X), _markupSelectedRect.Y + sourcePoint.Y * (scale.Y));
            var xR = (int)resultPoint.X;
            var yR = (int)resultPoint.Y;

            // Clamping keeps the lookup inside the buffer.
            if (xR < 0) { xR = 0; }
            if (xR > _bufferForeground.Width - 1) { xR = _bufferForeground.Width - 1; }
            if (yR < 0) { yR = 0; }
            if (yR > _bufferForeground.Height - 1) { yR = _bufferForeground.Height - 1; }
            var newValue = _bufferForeground[xR, yR];
            // A foreground value of 0 leaves the background value that DrawTempMarkup already
            // copied into that cell.
            if (newValue != 0)
                matrix[x, y] = newValue;
        }

        /// <summary>
        /// Copies each foreground marker into the matrix by the inverse of SetNearestNeighbor's
        /// mapping: mirror within the source rectangle, multiply by destination size over source
        /// size, truncate, then add the destination origin. Example: source (10,10,4,4),
        /// destination (20,20,8,8), a marker at x 11 has offset 1, which doubles to 2 and lands at
        /// x 22.
        /// </summary>
        protected void SetMarkers()
        {
            // Returns early on a zero-size rectangle, where computing the scale factors would
            // divide by zero.
            if (SelectionRect.Width == 0 || SelectionRect.Height == 0)
                return;

            var matrix = _markingControl.CanvasMarkup.Matrix;
            var sourcePoint = new Point();

            var scaleX = ((double)_markupSelectedRect.Width)/SelectionRect.Width;
            var scaleY = ((double)_markupSelectedRect.Height) / SelectionRect.Height;
            for (var i = 0; i < _bufferForeground.Markers.Count; i++)
            {
                var marker = _bufferForeground.Markers[i];
                sourcePoint.X = marker.X - _markupSelectedRect.X;
                sourcePoint.Y = marker.Y - _markupSelectedRect.Y;
                if (_horizontalFlipped)
                {
                    sourcePoint.X = _markupSelectedRect.Width - 1 - sourcePoint.X;
                }

                if (_verticalFlipped)
                {
                    sourcePoint.Y = _markupSelectedRect.Height - 1 - sourcePoint.Y;
                }
                sourcePoint.X *= 1/scaleX;
                sourcePoint.Y *= 1/scaleY;

                var xR = (int)sourcePoint.X + SelectionRect.X;
                var yR = (int)sourcePoint.Y + SelectionRect.Y;

                // Markers mapped outside the matrix are dropped rather than clamped, unlike cells;
                // the buffer has the matrix's size.
                if (xR < 0) continue;
                if (xR > _bufferForeground.Width - 1) continue;
                if (yR < 0) continue;
                if (yR > _bufferForeground.Height - 1) continue;

                // The copy keeps the original marker's IdActiveObject.
                matrix.Markers.Add(new Markup.Marker { X = (UInt16)xR, Y= (UInt16)yR, IdActiveObject = marker.IdActiveObject});
            }            
        }

        /// <summary>
        /// Rebuilds the matrix as a live preview: background cells and markers first, then the
        /// scaled foreground over the visible part of SelectionRect, then the foreground markers,
        /// and finally the canvas redraw. Nothing is committed here; the mouse-up handlers send the
        /// result to _processMarkup.
        /// </summary>
        protected virtual void DrawTempMarkup()
        {
            var matrix = _markingControl.CanvasMarkup.Matrix;
            matrix.Clear();
            for (var y = 0; y < matrix.Height; y++)
            {
                for (var x = 0; x < matrix.Width; x++)
                {
                    matrix[x, y] = _bufferBackground[x, y];
                }
            }
            matrix.Markers.AddRange(_bufferBackground.Markers);

            // The painted area is clipped to the matrix. Example: X −3 with width 10 on a matrix 5
            // wide covers x 0 to 4.
            var startX = SelectionRect.X;
            if (startX < 0)
                startX = 0;
            var endX = SelectionRect.X + SelectionRect.Width;
            if (endX > _markingControl.CanvasMarkup.Matrix.Width)
                endX = _markingControl.CanvasMarkup.Matrix.Width;
            var startY = SelectionRect.Y;
            if (startY < 0)
                startY = 0;
            var endY = SelectionRect.Y + SelectionRect.Height;
            if (endY > _markingControl.CanvasMarkup.Matrix.Height)
                endY = _markingControl.CanvasMarkup.Matrix.Height;

            for (var y = startY; y < endY; y++)
            {
                for (var x = startX; x < endX; x++)
                {
                    SetNearestNeighbor(x, y);
                }
            }
            SetMarkers();
            _markingControl.CanvasMarkup.DrawMarkup();
        }
    }
}
