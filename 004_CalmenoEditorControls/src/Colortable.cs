/*
 * Builds two palettes of vertical gradient brushes once, in the static constructor, and hands them
 * out by index. Fourteen stop sets are created in pairs: the first set of each pair goes to the
 * strip list and the second to the block list. As a result, strip brush k and block brush k come
 * from the same pair, and each list holds seven brushes. Both getters wrap an index that is past
 * the end back into range, so any non-negative counter can be passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Calmeno.Editor.Controls 
{
    /// <summary>
    /// Default colors for invalidation
    /// </summary>
    public static class ColorTable
    {
        /// <summary>
        /// The order of the Add calls below fixes which index returns which brush in each list.
        /// </summary>
        private static List<GradientBrush> _stripBrushes = new List<GradientBrush>();
        private static List<GradientBrush> _blockBrushes = new List<GradientBrush>();

        /// <summary>
        /// Adds are interleaved strip, block, strip, block, so both lists grow in step and stay the
        /// same length. Each brush uses the LinearGradientBrush(stops, angle) constructor with an
        /// angle of 90 degrees, which runs the gradient from top to bottom.
        /// </summary>
        static ColorTable()
        {
            var colors1 = new GradientStopCollection();
            colors1.Add(new GradientStop() { Color = Color.FromArgb(255, 107, 88, 94), Offset = 0d });
            colors1.Add(new GradientStop() { Color = Color.FromArgb(255, 161, 134, 143), Offset = 1d });
            LinearGradientBrush myLinearGradientBrush1 =
                new LinearGradientBrush(colors1, 90);

            // Strip brush 0; its block partner is the next brush.
            _stripBrushes.Add(myLinearGradientBrush1);

            var colors2 = new GradientStopCollection();
            colors2.Add(new GradientStop() { Color = Color.FromArgb(255, 135, 102, 113), Offset = 0d });
            // This block brush is the only one with a middle stop, at 0.3 of the height.
            colors2.Add(new GradientStop() { Color = Color.FromArgb(255, 219, 175, 190), Offset = 0.3d });
            colors2.Add(new GradientStop() { Color = Color.FromArgb(255, 215, 153, 174), Offset = 1d });
            LinearGradientBrush myLinearGradientBrush2 =
                new LinearGradientBrush(colors2, 90);

            _blockBrushes.Add(myLinearGradientBrush2);

            var colors3 = new GradientStopCollection();
            colors3.Add(new GradientStop() { Color = Color.FromArgb(255, 107, 126, 107), Offset = 0d });
            colors3.Add(new GradientStop() { Color = Color.FromArgb(255, 108, 125, 107), Offset = 1d });
            LinearGradientBrush myLinearGradientBrush3 =
                new LinearGradientBrush(colors3, 90);

            _stripBrushes.Add(myLinearGradientBrush3);

            var colors4 = new GradientStopCollection();
            colors4.Add(new GradientStop() { Color = Color.FromArgb(255, 104, 138, 103), Offset = 0d });
            colors4.Add(new GradientStop() { Color = Color.FromArgb(255, 81, 106, 77), Offset = 1d });
            LinearGradientBrush myLinearGradientBrush4 =
                new LinearGradientBrush(colors4, 90);

            _blockBrushes.Add(myLinearGradientBrush4);

            var colors5 = new GradientStopCollection();
            colors5.Add(new GradientStop() { Color = Color.FromArgb(255, 121, 121, 145), Offset = 0d });
            colors5.Add(new GradientStop() { Color = Color.FromArgb(255, 120, 120, 144), Offset = 1d });
            LinearGradientBrush myLinearGradientBrush5 =
                new LinearGradientBrush(colors5, 90);

            _stripBrushes.Add(myLinearGradientBrush5);

            var colors6 = new GradientStopCollection();
            colors6.Add(new GradientStop() { Color = Color.FromArgb(255, 164, 164, 198), Offset = 0d });
            colors6.Add(new GradientStop() { Color = Color.FromArgb(255, 72, 72, 117), Offset = 1d });
            LinearGradientBrush myLinearGradientBrush6 =
                new LinearGradientBrush(colors6, 90);

            _blockBrushes.Add(myLinearGradientBrush6);

            var colors7 = new GradientStopCollection();
            colors7.Add(new GradientStop() { Color = Color.FromArgb(255, 163, 137, 114), Offset = 0d });
            colors7.Add(new GradientStop() { Color = Color.FromArgb(255, 164, 125, 92), Offset = 1d });
            LinearGradientBrush myLinearGradientBrush7 =
                new LinearGradientBrush(colors7, 90);

            _stripBrushes.Add(myLinearGradientBrush7);

            var colors8 = new GradientStopCollection();
            colors8.Add(new GradientStop() { Color = Color.FromArgb(255, 230, 187, 152), Offset = 0d });
            colors8.Add(new GradientStop() { Color = Color.FromArgb(255, 220, 166, 120), Offset = 1d });
            LinearGradientBrush myLinearGradientBrush8 =
                new LinearGradientBrush(colors8, 90);

            _blockBrushes.Add(myLinearGradientBrush8);

            var colors9 = new GradientStopCollection();
            colors9.Add(new GradientStop() { Color = Color.FromArgb(255, 169, 126, 119), Offset = 0d });
            colors9.Add(new GradientStop() { Color = Color.FromArgb(255, 169, 105, 95), Offset = 1d });
            LinearGradientBrush myLinearGradientBrush9 =
                new LinearGradientBrush(colors9, 90);

            _stripBrushes.Add(myLinearGradientBrush9);

            var colors10 = new GradientStopCollection();
            colors10.Add(new GradientStop() { Color = Color.FromArgb(255, 234, 170, 160), Offset = 0d });
            colors10.Add(new GradientStop() { Color = Color.FromArgb(255, 226, 140, 123), Offset = 1d });
            LinearGradientBrush myLinearGradientBrush10 =
                new LinearGradientBrush(colors10, 90);

            _blockBrushes.Add(myLinearGradientBrush10);

            var colors11 = new GradientStopCollection();
            colors11.Add(new GradientStop() { Color = Color.FromArgb(255, 120, 145, 142), Offset = 0d });
            colors11.Add(new GradientStop() { Color = Color.FromArgb(255, 122, 144, 142), Offset = 1d });
            LinearGradientBrush myLinearGradientBrush11 =
                new LinearGradientBrush(colors11, 90);

            _stripBrushes.Add(myLinearGradientBrush11);

            var colors12 = new GradientStopCollection();
            colors12.Add(new GradientStop() { Color = Color.FromArgb(255, 164, 199, 192), Offset = 0d });
            colors12.Add(new GradientStop() { Color = Color.FromArgb(255, 73, 118, 112), Offset = 1d });
            LinearGradientBrush myLinearGradientBrush12 =
                new LinearGradientBrush(colors12, 90);

            _blockBrushes.Add(myLinearGradientBrush12);

            var colors13 = new GradientStopCollection();
            colors13.Add(new GradientStop() { Color = Color.FromArgb(255, 166, 145, 90), Offset = 0d });
            colors13.Add(new GradientStop() { Color = Color.FromArgb(255, 169, 139, 67), Offset = 1d });
            LinearGradientBrush myLinearGradientBrush13 =
                new LinearGradientBrush(colors13, 90);

            _stripBrushes.Add(myLinearGradientBrush13);

            var colors14 = new GradientStopCollection();
            colors14.Add(new GradientStop() { Color = Color.FromArgb(255, 228, 189, 94), Offset = 0d });
            colors14.Add(new GradientStop() { Color = Color.FromArgb(255, 225, 183, 81), Offset = 1d });
            LinearGradientBrush myLinearGradientBrush14 =
                new LinearGradientBrush(colors14, 90);

            // Last of the seven pairs; a new colour needs both a strip and a block brush added
            // here to keep the lists aligned.
            _blockBrushes.Add(myLinearGradientBrush14);
        }


        /// <summary>
        /// Returns the strip brush for any non-negative index by subtracting the list length until
        /// the index is in range. For example, with 7 brushes, index 16 goes to 9 and then to 2,
        /// giving the third brush. A negative index skips the loop, and the list indexer then
        /// throws.
        /// </summary>
        public static GradientBrush GetNextStripBrush(int index)
        {
            while (index >= _stripBrushes.Count)
            {
                index -= _stripBrushes.Count;
            }

            return _stripBrushes[index];
        }

        /// <summary>
        /// Calculate block brush from specified index
        /// </summary>
        public static GradientBrush GetNextBlockBrush(int index)
        {
            // The loop tests against the strip count but subtracts the block count; both lists
            // hold seven brushes, so it wraps exactly like GetNextStripBrush.
            while (index >= _stripBrushes.Count)
            {
                index -= _blockBrushes.Count;
            }

            return _blockBrushes[index];
        }
    }
}
