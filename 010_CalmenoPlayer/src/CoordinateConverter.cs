/*
 * Converts between the player's on-screen size and its cell matrix by plain per-axis scaling. It
 * reads the player's ActualWidth and ActualHeight on each call, so results follow resizes.
 */
using System.Windows;

namespace Calmeno.Player
{
    public class CoordinateConverter
    {
        public InteractivePlayer Player
        {
            get;
            private set;
        }

        public CoordinateConverter(InteractivePlayer player)
        {
            this.Player = player;
        }

        /// <summary>
        /// For example, an 800×600 player over a 40×30 matrix gives 20 px per cell, so matrix point
        /// (5,2) maps to (100,40). ScreenToMatrix is the inverse.
        /// </summary>
        public Point MatrixToScreen(Point matrixPoint)
        {
            double xRatio = Player.ActualWidth / Player._matrix.Width;
            double yRatio = Player.ActualHeight / Player._matrix.Height;

            return new Point(matrixPoint.X * xRatio, matrixPoint.Y * yRatio);
        }

        public Point ScreenToMatrix(Point screenPoint)
        {
            double xRatio = Player._matrix.Width / Player.ActualWidth;
            double yRatio = Player._matrix.Height / Player.ActualHeight;

            return new Point(screenPoint.X * xRatio, screenPoint.Y * yRatio);
        }

        public Size GetScreenCellSize()
        {
            double xRatio = Player.ActualWidth / Player._matrix.Width;
            double yRatio = Player.ActualHeight / Player._matrix.Height;

            return new Size(xRatio, yRatio);
        }
    }
}
