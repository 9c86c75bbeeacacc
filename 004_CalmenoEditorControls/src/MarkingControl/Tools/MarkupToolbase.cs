/*
 * Base class for tools that paint object IDs into a markup matrix with the mouse. Assigning
 * MarkingControl raises PropertyChanged, which the tool handles itself: it moves its five mouse
 * handlers from the previous control's CanvasVisualObjects to the new one, then calls the
 * UpdateMarkingControl hook. The base mouse handlers keep the control's cursor image following the
 * pointer, and derived tools override them to draw. To draw, the drawing helpers write
 * SelectedActiveObject.ID into matrix cells; to erase, they reset to 0 only the cells holding that
 * ID, so other objects' cells are left alone.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Calmeno.Editor.Commands;
using Calmeno.Editor.ViewModel;
using System.ComponentModel;
using Calmeno.Markup;
using Calmeno.Browser;

namespace Calmeno.Editor.Controls.MarkingControl.Tools
{
    public abstract class MarkupToolBase : ToolBase
    {
        /// <summary>
        /// The control the handlers were last attached to. It is kept so they can be detached when
        /// MarkingControl changes, because by then _markingControl already holds the new value.
        /// </summary>
        protected MarkingControl _prevMarkingControlValue;
        protected MarkingControl _markingControl;

        /// <summary>
        /// Both helpers are static, so one instance of each is shared by every tool derived from
        /// this class.
        /// </summary>
        protected static ProcessMarkup _processMarkup = new ProcessMarkup();
        protected static CopyCurrentFrameToEverySelectedFrames _copyFrame = new CopyCurrentFrameToEverySelectedFrames();

        // FrameworkElement на который был захвачен мыщ
        protected FrameworkElement _mouseCaptureControl; 

        protected MarkupToolBase()
        {
            // The tool listens to its own property changes, and this is how a newly assigned
            // MarkingControl gets its canvas mouse handlers wired.
            PropertyChanged += MarkupToolBase_PropertyChanged;
        }

        public MarkingControl MarkingControl
        {
            get { return _markingControl; }
            // The change is raised even when the same control is assigned again. The handler then
            // detaches and reattaches the same handlers, which leaves one subscription of each.
            set
            {
                _markingControl = value;
                OnPropertyChanged("MarkingControl");
            }
        }

        private void MarkupToolBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "MarkingControl":

                    if (_prevMarkingControlValue != null)
                    {
                        _prevMarkingControlValue.CanvasVisualObjects.MouseLeftButtonDown -= CanvasVisualObjects_MouseLeftButtonDown;
                        _prevMarkingControlValue.CanvasVisualObjects.MouseMove -= CanvasVisualObjects_MouseMove;
                        _prevMarkingControlValue.CanvasVisualObjects.MouseLeftButtonUp -= CanvasVisualObjects_MouseLeftButtonUp;
                        _prevMarkingControlValue.CanvasVisualObjects.MouseEnter -= CanvasVisualObjects_MouseEnter;
                        _prevMarkingControlValue.CanvasVisualObjects.MouseLeave -= CanvasVisualObjects_MouseLeave;
                    }

                    // Assigning null only detaches the handlers, so the tool is left bound to no
                    // canvas.
                    if (MarkingControl != null)
                    {
                        _markingControl.CanvasVisualObjects.MouseLeftButtonDown += CanvasVisualObjects_MouseLeftButtonDown;
                        _markingControl.CanvasVisualObjects.MouseMove += CanvasVisualObjects_MouseMove;
                        _markingControl.CanvasVisualObjects.MouseLeftButtonUp += CanvasVisualObjects_MouseLeftButtonUp;
                        _markingControl.CanvasVisualObjects.MouseEnter += CanvasVisualObjects_MouseEnter;
                        _markingControl.CanvasVisualObjects.MouseLeave += CanvasVisualObjects_MouseLeave;
                    }

                    // This runs before _prevMarkingControlValue is updated, so an override can
                    // still read the old control there and the new one in _markingControl.
                    UpdateMarkingControl();

                    _prevMarkingControlValue = MarkingControl;

                    break;
            }
        }

        protected virtual void UpdateMarkingControl()
        {
        }

        public abstract void StopMarking();

        /// <summary>
        /// Maps the mouse position, taken relative to CanvasMarkup, to a matrix cell using Round's
        /// half-away-from-zero rule, so 3.5 becomes 4 and 3.49 becomes 3. Positions left of or
        /// above the canvas give negative indices, which are not clipped here.
        /// </summary>
        protected PointT<int> GetMatrixPosition(MouseEventArgs e)
        {
            Point point = e.GetPosition(_markingControl.CanvasMarkup);
            CalculateIntPoint(ref point);

            return new PointT<int>((int)point.X, (int)point.Y);
        }

        /// <summary>
        /// Получить ближайшее целое точки
        /// </summary>
        /// <param name="point"></param>
        protected void CalculateIntPoint(ref Point point)
        {
            point.X = (int)Round(point.X, 0);
            point.Y = (int)Round(point.Y, 0);
        }

        /// <summary>
        /// Метод округления (половина округляется от нуля).
        /// </summary>
        /// <param name="value"></param>
        /// <param name="digits"></param>
        /// <returns></returns>
        public static double Round(double value, int digits)
        {
            // Scales by 10^digits, rounds the magnitude with Floor(x + 0.5) and then restores the
            // sign. So Round(2.5, 0) is 3, Round(-2.5, 0) is -3 and Round(1.234, 2) is 1.23. Zero
            // stays zero because Math.Sign(0) is 0.
            double placear = Math.Pow(10, digits);
            double temp = Math.Floor(Math.Abs(value) * placear + 0.5);
            return (Math.Sign(value) * temp) / placear;
        }
        protected virtual void CanvasVisualObjects_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// An override that skips this base call leaves the cursor image where it was instead of
        /// moving it with the pointer.
        /// </summary>
        protected virtual void CanvasVisualObjects_MouseMove(object sender, MouseEventArgs e)
        {
            MarkingControl.UpdateCursorPosition(e);
            _markingControl.ShowCursorImage();
        }
        protected virtual void CanvasVisualObjects_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
        protected virtual void CanvasVisualObjects_MouseEnter(object sender, MouseEventArgs e)
        {
            
            MarkingControl.UpdateCursorPosition(e);

            _markingControl.ShowCursorImage();
        }
        protected virtual void CanvasVisualObjects_MouseLeave(object sender, MouseEventArgs e)
        {
            _markingControl.HideCursorImage();
        }

        internal virtual void UpdateSize()
        {

        }

        /// <summary>
        /// The element is remembered so ReleaseMouse can release it and so handlers can tell which
        /// element holds capture.
        /// </summary>
        protected void CaptureMouse(FrameworkElement captureControl)
        {
            _mouseCaptureControl = captureControl;
            _mouseCaptureControl.CaptureMouse();
        }

        protected void ReleaseMouse()
        {
            if (_mouseCaptureControl != null)
            {
                _mouseCaptureControl.ReleaseMouseCapture();
                _mouseCaptureControl = null;
            }
        }

        /// <summary>
        /// Clips rect to the matrix, then draws or erases every covered cell; fractional
        /// coordinates are truncated by the int casts. A left or top overhang is cut off by
        /// shrinking the size: X = -3 with Width = 10 covers columns 0 to 6. A rect lying wholly
        /// outside the matrix ends with end &lt;= start, so nothing changes.
        /// </summary>
        protected void FillRectangle(Rect rect, bool isDraw)
        {
            int startX = (int)rect.X;
            if (startX < 0)
            {
                rect.Width += startX;
                startX = 0;
            }

            int endX = startX + (int)rect.Width;
            if (endX > _markingControl.CanvasMarkup.Matrix.Width)
                endX = _markingControl.CanvasMarkup.Matrix.Width;

            int startY = (int)rect.Y;
            if (startY < 0)
            {
                rect.Height += startY;
                startY = 0;
            }

            int endY = startY + (int)rect.Height;
            if (endY > _markingControl.CanvasMarkup.Matrix.Height)
                endY = _markingControl.CanvasMarkup.Matrix.Height;

            for (int y = startY; y < endY; y++)
            {
                for (int x = startX; x < endX; x++)
                {
                    if (isDraw)
                    {
                        _markingControl.CanvasMarkup.Matrix[x, y] = _markingControl.SelectedActiveObject.ID;
                    }
                    else
                    {
                        if (_markingControl.CanvasMarkup.Matrix[x, y] ==
                            _markingControl.SelectedActiveObject.ID)
                        {
                            _markingControl.CanvasMarkup.Matrix[x, y] = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rasterizes the segment by walking one cell at a time along the longer axis. When the
        /// exact line crosses a cell edge, it steps the shorter axis and fills that new cell too,
        /// so the path has no diagonal-only gaps. Every visited cell goes through FillCell with the
        /// given thickness into the given matrix, which can be a scratch matrix rather than the
        /// canvas one.
        /// </summary>
        protected void DrawLine(Point start, Point end, int thickness, bool isDraw, MarkupMatrix matrix)
        {
            double dX = end.X - start.X;
            double dY = end.Y - start.Y;

            // Ties such as 45-degree lines take this branch. The endpoints are swapped so x always
            // increases, and dY is negated along with dX so the slope keeps its sign.
            if (Math.Abs(dX) >= Math.Abs(dY)) //если линия более горизонтальная - обходим по Ох
            {
                if (dX < 0) { dX *= -1; dY *= -1; var temp = start; start = end; end = temp; }//начало слева, конец справа
                Point step = new Point(1, dY / dX);//шаг И

                int x = (int)Math.Floor(start.X); //координаты ячейки
                int y = (int)Math.Floor(start.Y);

                int endX = (int)Math.Ceiling(end.X);//координаты конца (примерные)
                int endY = (int)Math.Floor(end.Y);

                // intersect tracks the exact line at the left edge of each column, and columns
                // from Floor(start.X) to Ceiling(end.X) - 1 are visited. For start (0,0) and end
                // (3,3), the loop fills (0,0), (1,0), (1,1), (2,1), (2,2).
                Point intersect = new Point(x, start.Y + (x - start.X) * step.Y);//точка пересечения
                if (dY > 0)
                    while (x != endX)
                    {
                        FillCell(x, y,thickness, isDraw, matrix);
                        intersect.X += step.X;
                        intersect.Y += step.Y;
                        // Once the line has passed the next row's top edge, y moves down one row
                        // (unless it is already on the end row) and that cell in the same column
                        // is filled as well.
                        if (intersect.Y > y + 1 && y != endY) FillCell(x, y += 1, thickness, isDraw, matrix);
                        x += 1;
                    }
                else
                    while (x != endX)
                    {
                        FillCell(x, y, thickness, isDraw, matrix);
                        intersect.X += step.X;
                        intersect.Y += step.Y;
                        if (intersect.Y < y && y != endY) FillCell(x, y -= 1, thickness, isDraw, matrix);
                        x += 1;
                    }
            }
            else //линия более вертикальная - перебираем Оу
            {
                // Same scheme with the axes swapped: y always increases, intersect tracks the
                // line's x at each row's top edge, and x steps right or left when a column edge is
                // crossed.
                if (dY < 0) { dX *= -1; dY *= -1; var temp = start; start = end; end = temp; }//начало сверху, конец снизу
                Point step = new Point(dX / dY, 1);

                int x = (int)Math.Floor(start.X);
                int y = (int)Math.Floor(start.Y);

                int endX = (int)Math.Floor(end.X);
                int endY = (int)Math.Ceiling(end.Y);

                Point intersect = new Point(start.X + (y - start.Y) * step.X, y);
                if (dX > 0)
                    while (y != endY)
                    {
                        FillCell(x, y,thickness, isDraw, matrix);
                        intersect.X += step.X;
                        intersect.Y += step.Y;
                        if (intersect.X > x + 1 && x != endX) FillCell(x += 1, y, thickness, isDraw, matrix);
                        y += 1;
                    }
                else
                    while (y != endY)
                    {
                        FillCell(x, y, thickness, isDraw, matrix);
                        intersect.X += step.X;
                        intersect.Y += step.Y;
                        if (intersect.X < x && x != endX) FillCell(x -= 1, y, thickness, isDraw, matrix);
                        y += 1;
                    }
            }
        }

        /// <summary>
        /// Writes a size-by-size square around (x, y), or just one cell when size is 1 or less,
        /// then redraws the canvas markup once per call, so a line triggers one redraw per visited
        /// cell. Nothing happens when (x, y) itself is outside the matrix, even if part of the
        /// square would fall inside it.
        /// </summary>
        protected void FillCell(int x,int y, int size, bool isDraw, MarkupMatrix matrix)
        {
            if (x >= 0 && x < matrix.Width && y >= 0 && y < matrix.Height)
            {
                if (size > 1)
                {
                    // Odd sizes are centred: size 3 gives count 1 and covers cells x-1 to x+1. For
                    // even sizes count drops by one, so the extra cell goes right and down: size 4
                    // covers x-1 to x+2.
                    int count = size/2;
                    if (size%2 == 0)
                        count--;

                    int startX = x;
                    int endX = x;
                    startX = x - count;

                    endX = startX + size;
                    if (startX < 0)
                        startX = 0;
                    if (endX > matrix.Width)
                        endX = matrix.Width;

                    int startY = y;
                    int endY = y;
                    startY = y - count;
                    
                    endY = startY + size;
                    if (startY < 0)
                        startY = 0;
                    if (endY > matrix.Height)
                        endY = matrix.Height;

                    for (int yp = startY; yp < endY; yp++)
                    {
                        for (int xp = startX; xp < endX; xp++)
                        {
                            if (isDraw)
                            {
                                matrix[xp, yp] = _markingControl.SelectedActiveObject.ID;
                            }
                            else
                            {
                                if (matrix[xp, yp] ==
                                    _markingControl.SelectedActiveObject.ID)
                                {
                                    matrix[xp, yp] = 0;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (isDraw)
                    {
                        matrix[x, y] = _markingControl.SelectedActiveObject.ID;
                    }
                    else //erase
                    {
                        if (matrix[x, y] == _markingControl.SelectedActiveObject.ID)
                            matrix[x, y] = 0;
                    }
                }
                _markingControl.CanvasMarkup.DrawMarkup();
            }
        }

        /// <summary>
        /// Draws the outline into a blank scratch matrix, flood-fills from the centre there, and
        /// then merges the nonzero scratch cells into matrix. Using scratch means cells in matrix
        /// that already hold the selected ID cannot block the fill.
        /// </summary>
        protected void FillEllipse(Point center, double radiusX, double radiusY, bool isDraw,MarkupMatrix matrix)
        {
            var contourMatrix = new MarkupMatrix(matrix.Width,matrix.Height);
        
            //заполняем весь контур
            double a_ = radiusX, b_ = radiusY;
            double xc = center.X, yc = center.Y;

            Point p = new Point(), p0 = new Point();
            p0.X = xc + a_;
            p0.Y = yc;

            // The outline is a closed polygon of 18 one-cell-thick chords, one per 20 degrees; t =
            // 360 returns to the first vertex. Chord parts outside the matrix are dropped by
            // FillCell's bounds check.
            for (int t = 0; t <= 360; t += 20)
            {
                p.X = xc + a_ * Math.Cos(t * Math.PI / 180);
                p.Y = yc + b_ * Math.Sin(t * Math.PI / 180);
                DrawLine(p0,p,1,true, contourMatrix);
                p0 = p;
            }

            //заполняем
            if (center.X < 0) center.X = 0;
            if (center.X > matrix.Width -1 ) center.X = matrix.Width -1;
            if (center.Y < 0) center.Y = 0;
            if (center.Y > matrix.Height - 1) center.Y = matrix.Height -1;
            // The centre was clamped into the matrix just above because Fill indexes its start
            // cell without a bounds check.
            Fill((int)center.X, (int)center.Y, contourMatrix);  

            //копируем изменения в исходную матрицу
            for (int y = 0; y < contourMatrix.Height; y++)
            {
                for (int x = 0; x < contourMatrix.Width; x++)
                {
                    // Nonzero scratch cells all hold the selected ID. When drawing they are copied
                    // into matrix; when erasing they clear matrix cells that hold that ID.
                    if (contourMatrix[x, y] != 0)
                    {
                        if (isDraw)
                        {
                            matrix[x, y] = contourMatrix[x, y];
                        }
                        else
                        {
                            if (matrix[x, y] == _markingControl.SelectedActiveObject.ID)
                                matrix[x, y] = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Iterative 4-connected flood fill that sets cells to the selected ID. It uses an explicit
        /// stack, so the region size is not limited by call-stack depth. Cells already holding the
        /// ID stop the spread, which is how the outline acts as a border. Neighbours are pushed
        /// only when they are inside the matrix, but the start point must already be in range.
        /// </summary>
        protected void Fill(int x, int y, MarkupMatrix matrix)
        {
            PointT<int> startPoint = new PointT<int>(x, y);
            Stack<PointT<int>> stack = new Stack<PointT<int>>();
            stack.Push(startPoint);

            while (stack.Count > 0)
            {
                PointT<int> point = stack.Pop();
                // A cell can be pushed more than once before it is filled, and this check turns
                // the repeats into no-ops.
                if (matrix[point.X, point.Y] == _markingControl.SelectedActiveObject.ID) continue;
                matrix[point.X, point.Y] = _markingControl.SelectedActiveObject.ID;
                if (point.X + 1 < matrix.Width)
                    stack.Push(new PointT<int>(point.X + 1, point.Y));
                if (point.Y + 1 < matrix.Height)
                    stack.Push(new PointT<int>(point.X, point.Y + 1));
                if (point.X - 1 >= 0)
                    stack.Push(new PointT<int>(point.X - 1, point.Y));
                if (point.Y - 1 >= 0)
                    stack.Push(new PointT<int>(point.X, point.Y - 1));
            }

        }
    }
}
