namespace Calmeno.AutoTracking
{
    using System;
    using System.Windows;
    using Calmeno.AutoTracking.ComputerVision;
    using Calmeno.AutoTracking.Wpf;
    using Calmeno.Markup;

    /// <summary>
    /// Tracking behind AutoTrackerBySAS, on frames already converted to pixels. The object's colour
    /// is followed by CAMShift from the region the user gave. TrackerByPoint moves the user's
    /// rectangle (in matrix cells) with the tracked point and leaves filling it to the tool;
    /// Contour marks the cells that the object's colour covers. When no pixel of the object's
    /// colour is left in the search window, the object is lost and automarking ends.
    /// </summary>
    internal class TrackerBySAS
    {
        byte _numBin = 2;
        double _roiPadding = 10;
        CAMShift _camShiftTracker = new CAMShift();

        // Tracked window in pixels.
        Rect _region = Rect.Empty;
        // TrackerByPoint input: the rectangle in matrix cells and its centre in pixels.
        RectT<int> _selectionRect;
        Point _point;

        public AutoTrackerType Type { get; set; }

        public bool IsAutomarking { get; private set; }

        public bool IsLost { get; private set; }

        public RectT<int> SelectionRect
        {
            get { return _selectionRect; }
        }

        public bool HasRegion
        {
            get
            {
                if (Type == AutoTrackerType.TrackerByPoint)
                    return _selectionRect.Width > 0 && _selectionRect.Height > 0;
                // Rect.Empty has negative infinite size.
                return _region.Width > 0 && _region.Height > 0;
            }
        }

        public void Reset()
        {
            _region = Rect.Empty;
            IsLost = false;
            _camShiftTracker.Reset();
        }

        /// <summary>
        /// Contour takes a Rect in pixels; TrackerByPoint takes a RectT&lt;int&gt; in matrix cells and
        /// the Point in pixels to follow. Any other type throws on the cast.
        /// </summary>
        public void SetUserInputParameters(object[] parameters)
        {
            Reset();
            if (Type == AutoTrackerType.TrackerByPoint)
            {
                _selectionRect = (RectT<int>)parameters[0];
                _point = (Point)parameters[1];
            }
            else
            {
                _region = (Rect)parameters[0];
            }
        }

        public void Begin()
        {
            IsAutomarking = true;
        }

        public void End()
        {
            IsAutomarking = false;
        }

        public void Process(Image<UnionColor> image, MarkupMatrix matrix, uint activeObjectID)
        {
            int cellSize = matrix.CellSize;
            //if this is the first frame, the colour model comes from the user's region
            if (_camShiftTracker.TargetHistogram == null)
            {
                if (Type == AutoTrackerType.TrackerByPoint)
                    _region = new Rect(_selectionRect.X * cellSize, _selectionRect.Y * cellSize,
                                       _selectionRect.Width * cellSize, _selectionRect.Height * cellSize);
                _camShiftTracker.CreateTargetModel(image, ref _numBin, ref _numBin, ref _numBin, ref _region, ref _roiPadding);
            }

            double oldX = _region.X + _region.Width / 2;
            double oldY = _region.Y + _region.Height / 2;
            Rect tracked = _camShiftTracker.Track(image, ref _region, ref _roiPadding);

            IsLost = _camShiftTracker.Moment.ZerothMoment < float.Epsilon;
            if (IsLost)
            {
                IsAutomarking = false;
                return;
            }
            _region = tracked;

            if (Type == AutoTrackerType.TrackerByPoint)
            {
                // The point moves as the window's centre moved; the rectangle keeps its size and
                // is centred on the point again.
                _point.X += _region.X + _region.Width / 2 - oldX;
                _point.Y += _region.Y + _region.Height / 2 - oldY;
                _selectionRect.X = (int)Math.Round(_point.X / cellSize - _selectionRect.Width / 2.0);
                _selectionRect.Y = (int)Math.Round(_point.Y / cellSize - _selectionRect.Height / 2.0);
                return;
            }

            // Contour: a cell of the window is the object's when at least half its pixels have
            // the object's colour.
            for (int y = (int)_region.Top / cellSize; y * cellSize < _region.Bottom; y++)
            {
                for (int x = (int)_region.Left / cellSize; x * cellSize < _region.Right; x++)
                {
                    if (CountObjectPixels(_camShiftTracker.BackprojectionImage, x * cellSize, y * cellSize, cellSize) * 2 >= cellSize * cellSize)
                    {
                        matrix[x, y] = activeObjectID;
                    }
                }
            }
        }

        private static int CountObjectPixels(Image<byte> backprojection, int left, int top, int cellSize)
        {
            int count = 0;
            int right = Math.Min(left + cellSize, backprojection.Width);
            int bottom = Math.Min(top + cellSize, backprojection.Height);
            for (int y = top; y < bottom; y++)
            {
                for (int x = left; x < right; x++)
                {
                    if (backprojection.Pixels[x + y * backprojection.Width] > 0)
                        count++;
                }
            }
            return count;
        }
    }
}
