using System.Linq;
using System.Windows;
using Calmeno.AutoTracking;
using Calmeno.AutoTracking.ComputerVision;
using Calmeno.AutoTracking.Wpf;
using Calmeno.Markup;
using Xunit;

namespace Calmeno.Tests.AutoTracking
{
    public class TrackingTests
    {
        const int Width = 80, Height = 64, Side = 16;

        // A red square of Side pixels at (left, top) on grey; a negative left leaves it out.
        static Image<UnionColor> Frame(int left, int top)
        {
            var pixels = new int[Width * Height];
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    pixels[x + y * Width] = left >= 0 && x >= left && x < left + Side && y >= top && y < top + Side
                        ? unchecked((int)0xFFFF0000) : unchecked((int)0xFF808080);
            return new Image<UnionColor>(Width, Height, pixels.Select(p => new UnionColor(ColorType.HSV, p)).ToArray());
        }

        // A CAMShift whose colour model is the square at (8, 8), within rect.
        static CAMShift SeededOnSquare(ref Rect rect, ref double padding)
        {
            var camShift = new CAMShift();
            byte bins = 2;
            camShift.CreateTargetModel(Frame(8, 8), ref bins, ref bins, ref bins, ref rect, ref padding);
            return camShift;
        }

        [Fact]
        public void CamShiftFollowsMovingSquare()
        {
            double padding = 10;
            var rect = new Rect(8, 8, Side, Side);
            var camShift = SeededOnSquare(ref rect, ref padding);

            for (int left = 12; left <= 40; left += 4)
            {
                rect = camShift.Track(Frame(left, 8 + left / 2), ref rect, ref padding);
                Assert.Equal(left + Side / 2 - 0.5, rect.X + rect.Width / 2, 1);
                Assert.Equal(8 + left / 2 + Side / 2 - 0.5, rect.Y + rect.Height / 2, 1);
            }
        }

        // AutoTrackerCAMShift.IsNeedStop (Mono can't load that class: its Process takes a WPF
        // bitmap) reads this state: a histogram and no mass once the colour is gone, so the tick
        // stops; a new region (Reset) drops the histogram, so the next start does not stop at once
        // although the moment is still zero.
        [Fact]
        public void CamShiftLostStateHoldsUntilNewRegion()
        {
            double padding = 10;
            var rect = new Rect(8, 8, Side, Side);
            var camShift = SeededOnSquare(ref rect, ref padding);

            camShift.Track(Frame(-1, 0), ref rect, ref padding);
            Assert.True(camShift.TargetHistogram != null && camShift.Moment.ZerothMoment < float.Epsilon);

            camShift.Reset();
            Assert.Null(camShift.TargetHistogram);
        }

        [Fact]
        public void PointTrackerMovesRectangleAndStopsWhenColourLeaves()
        {
            var matrix = new MarkupMatrix(Width / 8, Height / 8) { CellSize = 8 };
            var tracker = new TrackerBySAS { Type = AutoTrackerType.TrackerByPoint };
            tracker.SetUserInputParameters(new object[] { new RectT<int>(1, 1, 2, 2), new Point(16, 16) });
            tracker.Begin();

            for (int left = 8; left <= 40; left += 8)
            {
                tracker.Process(Frame(left, 8), matrix, 3);
                Assert.True(tracker.IsAutomarking);
                Assert.Equal(left / 8, tracker.SelectionRect.X);
                Assert.Equal(1, tracker.SelectionRect.Y);
            }
            // The point tool fills the rectangle itself.
            Assert.Equal(0u, matrix[5, 1]);

            tracker.Process(Frame(-1, 0), matrix, 3);
            Assert.False(tracker.IsAutomarking);
            Assert.Equal(5, tracker.SelectionRect.X);
        }

        [Fact]
        public void ContourTrackerMarksCellsTheSquareCovers()
        {
            var matrix = new MarkupMatrix(Width / 8, Height / 8) { CellSize = 8 };
            var tracker = new TrackerBySAS { Type = AutoTrackerType.Contour };
            tracker.SetUserInputParameters(new object[] { new Rect(8, 8, Side, Side) });
            tracker.Begin();

            tracker.Process(Frame(8, 8), matrix, 3);
            matrix.Clear();
            tracker.Process(Frame(16, 16), matrix, 3);

            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    Assert.True((x >= 2 && x <= 3 && y >= 2 && y <= 3 ? 3u : 0u) == matrix[x, y], "cell " + x + "," + y);
        }
    }
}
