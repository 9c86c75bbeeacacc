/*
 * Lets the user click out a polygon on the markup canvas, then fills it into the markup matrix for
 * the selected active object, or clears that object's cells when IsEraser is set. Each click snaps
 * to an integer point and adds a line segment to an open preview path whose newest segment follows
 * the mouse. Clicking the start point again closes the shape. FillPolygon then draws the outline
 * into a scratch matrix, marks the inside cells by counting ray crossings and copies the result to
 * the canvas matrix, after which an encoded snapshot goes to _processMarkup. StopMarking discards
 * the shape, and a click also does this when no active object is selected.
 */
using Calmeno.Api;
using Calmeno.Markup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    public class PolygonTool : ShapeToolBase
    {
        #region Поля

        /// <summary>
        /// The figure stays open; the closing edge from the last vertex back to the start exists
        /// only in FillPolygon's outline.
        /// </summary>
        private PathFigure _figure;
        private LineSegment _currentLine;
        private PathGeometry _pathGeometry;
        private BitmapImage _cursor;
        private BitmapImage _cursorEnd;

        /// <summary>
        /// Segments and _points grow together, one entry per accepted click, and are cleared
        /// together, so their counts stay equal.
        /// </summary>
        private List<Point> _points;

        #endregion

        #region .Ctor

        public PolygonTool()
        {
            _figure = new PathFigure();
            _figure.IsClosed = false;

            _pathGeometry = new PathGeometry();
            _pathGeometry.Figures.Add(_figure);

            _previewFigure.Data = _pathGeometry;
            _points = new List<Point>();

            // _cursorEnd is shown by MouseMove while the snapped pointer is on the start point,
            // where a click closes the polygon.
            _cursor = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/Polyline.png", "Calmeno.Editor.Controls"));
            _cursorEnd = new BitmapImage(ApiHelper.ResourceUri.GetUri("Assets/Cursors/Polyline2.png", "Calmeno.Editor.Controls"));
        }

        #endregion

        #region Методы.

        /// <summary>
        /// Runs the base update first, then puts the polyline cursor on the marking control if one
        /// is attached.
        /// </summary>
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
            // With no active object selected, a click cancels the polygon in progress instead of
            // adding a point.
            if (_markingControl.SelectedActiveObject == null)
            {
                StopMarking();
            }
            else
            {
                Point point = e.GetPosition(_markingControl.CanvasMarkup);
                CalculateIntPoint(ref point);
                _previewFigure.StrokeThickness = _markingControl.CanvasMarkup.InvertScale * 2;

                // On the first click the start point is fixed and a segment is added whose end
                // MouseMove then drags.
                if (_figure.Segments.Count == 0)
                {
                    // The preview becomes visible on the first click and is hidden again when the
                    // polygon is filled or marking stops.
                    _previewFigure.Visibility = Visibility.Visible;
                    _figure.StartPoint = point;
                    _currentLine = new LineSegment();
                    _currentLine.Point = point;
                    _points.Add(point);
                    _figure.Segments.Add(_currentLine);
                    _previewFigure.Data = _pathGeometry;
                }
                else
                {
                    // A click on the same snapped point as the last vertex is ignored, so no
                    // zero-length edge is added.
                    if (point == _points[_points.Count - 1])
                    {
                        return;
                    }

                    // Clicking the start point closes the shape; the vertices collected so far
                    // form the polygon and this click adds none.
                    if (point == _figure.StartPoint)
                    {
                        #region Заливка многогранника

                        // Заливка многогранника.
                        FillPolygon();

                        // Сохранение маркера событие для отмены.
                        // The snapshot is taken after FillPolygon, so undo records the state with
                        // the fill applied.
                        MarkupToolBase._processMarkup.Execute(_markingControl.CanvasMarkup.Matrix.Encode());

                        // With segments and points cleared, the tool is back in its state before
                        // the first click, so the next click starts a new polygon.
                        _previewFigure.Visibility = Visibility.Collapsed;
                        _figure.Segments.Clear();
                        _points.Clear();

                        #endregion
                    }
                    else
                    {
                        // Any other point becomes a new vertex; the previous segment keeps the end
                        // that the last mouse move gave it.
                        _currentLine = new LineSegment();
                        _currentLine.Point = point;
                        _points.Add(point);
                        _figure.Segments.Add(_currentLine);
                        _previewFigure.Data = _pathGeometry;
                    }
                }
            }
        }

        /// <summary>
        /// Заливка многогранника.
        /// </summary>
        private void FillPolygon()
        {
            #region Рисование контура многогранника
            
            // Рисование контура многогранника.
            MarkupMatrix matrix = 
                new MarkupMatrix(_markingControl.CanvasMarkup.Matrix.Width,
                                 _markingControl.CanvasMarkup.Matrix.Height);
            // The outline is drawn into a fresh matrix of the canvas size, so marks already on the
            // canvas take no part in it; p11 and p12 serve as edge ends here and as ray ends
            // below.
            Point p11;
            Point p12;
            // Each vertex joins the next one and the last wraps to the first, which closes the
            // polygon here although the preview figure is open.
            for (int i = 0; i < _points.Count; i++)
            {
                p11 = _points[i];

                if (i + 1 < _points.Count)
                {
                    p12 = _points[i + 1];
                }
                else
                {
                    p12 = _points[0];
                }

                DrawLine(p11, p12, 1, true, matrix);
            }

            #endregion

            #region Заливка внутренней области многогранника.

            // Обход в цикле, проверяя на пересечение отрезка
            // от точки к данной области.

            int minX = (int)_points.Min(p => p.X) - 1;
            // The scan box is the vertices' bounding box widened by one cell and clamped to 0 and
            // to the matrix size, with maxX and maxY exclusive. Example: vertex X values from 2 to
            // 7 give columns 1 through 7.
            int minY = (int)_points.Min(p => p.Y) - 1;
            int maxX = (int)_points.Max(p => p.X) + 1;
            int maxY = (int)_points.Max(p => p.Y) + 1;

            if (minX < 0)
            {
                minX = 0;
            }

            if (minY < 0)
            {
                minY = 0;
            }

            if (maxX > matrix.Width)
            {
                maxX = matrix.Width;
            }

            if (maxY > matrix.Height)
            {
                maxY = matrix.Height;
            }

            int top = 0;
            int bottom = 0;
            int left = 0;
            int right = 0;
            // Each cell is tested with four rays, up, down, left and right, ending 10 cells past
            // the matrix edge; a zero count on any ray puts the cell outside, and the remaining
            // rays are skipped.
            for (int y = minY; y < maxY; y++)
            {
                for (int x = minX; x < maxX; x++)
                {
                    if (matrix[x, y] == _markingControl.SelectedActiveObject.ID)
                    {
                        continue;
                    }

                    p11 = new Point(x, y);

                    p12 = new Point(x, -10);
                    top = CalculateCrossCount(p11, p12);
                    if (top == 0)
                    {
                        continue;
                    }

                    p12 = new Point(x, matrix.Height + 10);
                    bottom = CalculateCrossCount(p11, p12);
                    if (bottom == 0)
                    {
                        continue;
                    }

                    p12 = new Point(-10, y);
                    left = CalculateCrossCount(p11, p12);
                    if (left == 0)
                    {
                        continue;
                    }

                    p12 = new Point(matrix.Width + 10, y);
                    right = CalculateCrossCount(p11, p12);
                    if (right == 0)
                    {
                        continue;
                    }

                    // A cell is filled only if all four rays cross an odd number of edges. A ray
                    // through a vertex counts an edge that meets there only if that edge straddles
                    // the ray's line, taken as a half-open interval.
                    if (top % 2 != 0
                        && bottom % 2 != 0
                        && left % 2 != 0
                        && right % 2 != 0)
                    {
                        // Example: for the square (2,2), (6,2), (6,6), (2,6), cell (4,4) crosses
                        // exactly one edge on each ray, so all four counts are 1 and it is filled.
                        Fill(x, y, matrix);
                    }

                    // Работа со счетчиком. Сброс после каждой итерации.
                    top = 0;
                    bottom = 0;
                    left = 0;
                    right = 0;
                }
            }

            // Перенос линии и заливки на маркер.
            for (int indexY = minY; indexY < maxY; indexY++)
            {
                for (int indexX = minX; indexX < maxX; indexX++)
                {
                    // Only nonzero scratch cells inside the scan box are copied. In eraser mode a
                    // canvas cell is cleared only if it holds the selected object's ID, so other
                    // objects' marks stay; otherwise the scratch value overwrites the canvas cell.
                    if (matrix[indexX, indexY] != 0)
                    {
                        if (IsEraser)
                        {
                            if (_markingControl.CanvasMarkup.Matrix[indexX, indexY] == _markingControl.SelectedActiveObject.ID)
                            {
                                _markingControl.CanvasMarkup.Matrix[indexX, indexY] = 0;
                            }
                        }
                        else
                        {
                            _markingControl.CanvasMarkup.Matrix[indexX, indexY] = matrix[indexX, indexY];
                        }
                    }
                }
            } 
            #endregion
        }

        /// <summary>
        /// Подсчет кол-ва пересечений прямой
        /// с линией многогранника.
        /// </summary>
        private int CalculateCrossCount(Point p11, Point p12)
        {
            // Tests the ray against every polygon edge, including the wrap-around edge from the
            // last vertex to the first; edges on the same line as the ray or parallel to it never
            // count.
            Point p21, p22;
            int count = 0;
            for (int i = 0; i < _points.Count; i++)
            {
                p21 = _points[i];

                if (i + 1 < _points.Count)
                {
                    p22 = _points[i + 1];
                }
                else
                {
                    p22 = _points[0];
                }

                CrossType crossType = Crossing(p11, p12, p21, p22);
                // Example: an up ray at x = 4 through vertex (4,2), shared by edges (2,5)-(4,2)
                // and (4,2)-(6,5): the first has 2 > 4 and 4 > 4 both false, so it does not
                // straddle, while the second straddles, so the vertex counts once.
                bool straddles = p11.X == p12.X
                    ? (p21.X > p11.X) != (p22.X > p11.X)
                    : (p21.Y > p11.Y) != (p22.Y > p11.Y);
                if (crossType == CrossType.InBounds || (crossType == CrossType.OnBounds && straddles))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Определение места пересечения двух линий.
        /// </summary>
        private CrossType Crossing(Point p11, Point p12, Point p21, Point p22)
        {
            #region Расчеты

            // d is the cross product of the two direction vectors; u1 = ub/d is the hit's position
            // along p21→p22 and u2 = uc/d its position along p11→p12, each running from 0 at the
            // first point to 1 at the second.
            double a1 = p12.Y - p11.Y;
            double b1 = p21.X - p22.X;
            double c1 = p21.Y - p22.Y;
            double a2 = p12.X - p11.X;
            double c2 = p21.X - p11.X;
            double a3 = p21.Y - p11.Y;
            double c3 = p21.X - p22.X;
            double c4 = p21.Y - p22.Y;
            double c5 = p21.X - p11.X;
            double d = a1 * b1 - c1 * a2; // Равенство нулю - совпадение либо паралельность.
            double ub = a1 * c2 - a3 * a2;
            double uc = a3 * c3 - c4 * c5;
            #endregion

            if (d == 0 && ub == 0 && uc == 0)
            {
                #region Совпадающие

                return CrossType.SameLine;

                #endregion
            }
            else if (d == 0)
            {
                #region Параллельные

                return CrossType.Parallel;

                #endregion
            }
            else
            {
                #region Остальное

                double u1 = ub / d;
                double u2 = uc / d;
                // Example: the up ray from (4,4) to (4,-10) against edge (2,2)-(6,2) gives u1 =
                // 0.5 and u2 = 1/7, both strictly inside, so the result is InBounds; a value of
                // exactly 0 or 1 would make it OnBounds.
                if ((0 <= u1 && u1 <= 1) && (0 <= u2 && u2 <= 1))
                {
                    // Определение места пересечений
                    if (u1 == 1 || u1 == 0 || u2 == 1 || u2 == 0)
                    {
                        // Пересечение по границе
                        return CrossType.OnBounds;
                    }

                    return CrossType.InBounds;
                }
                else
                {
                    return CrossType.OutBounds;
                }

                #endregion
            }
        }

        protected override void CanvasVisualObjects_MouseMove(object sender, MouseEventArgs e)
        {
            // Устанавливаем изображение курсора.
            Point currentPoint = e.GetPosition(_markingControl.CanvasMarkup);
            // The pointer is snapped the same way a click is, so the end cursor appears exactly
            // where a click would hit the start point.
            CalculateIntPoint(ref currentPoint);

            if (currentPoint == _figure.StartPoint)
            {
                _markingControl.CursorImage.Source = _cursorEnd;
            }
            else
                _markingControl.CursorImage.Source = _cursor;

            base.CanvasVisualObjects_MouseMove(sender, e);
            // Before the first click there is no segment to drag; after it, the newest segment's
            // end follows the snapped pointer as a rubber-band line.
            if (_figure.Segments.Count > 0)
            {
                _currentLine.Point = currentPoint;
                _previewFigure.Data = _pathGeometry;
            }
        }

        /// <summary>
        /// Discards the unfinished polygon without writing to the matrix or recording an undo
        /// snapshot.
        /// </summary>
        public override void StopMarking()
        {
            _figure.Segments.Clear();
            _points.Clear();
            _previewFigure.Visibility = Visibility.Collapsed;
        }

        #endregion
    }
}
