/*
 * Moves pixel data between WPF WriteableBitmaps and flat arrays of packed 32-bit ints or Colors,
 * and creates blank 96-DPI BGRA bitmaps. The Color conversion reuses the int copy and maps each
 * value through a shared helper.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Calmeno.Api;
using Calmeno.Editor.Api.Implementation;

namespace Calmeno.Editor.Api.Implementation
{
    public class BitmapConverter : IBitmapConverter
    {
        #region IBitmapConverter Members

        public int[] ConvertWriteableBitmapToInt32Array(WriteableBitmap bitmap)
        {
            var returnValue = new int[bitmap.PixelWidth * bitmap.PixelHeight];
            // Bytes per row, rounded up to whole bytes; for a 100-pixel-wide Bgra32 bitmap,
            // (100*32+7)/8 = 400 bytes, which is 100 ints per row.
            int rowStride = (bitmap.PixelWidth * bitmap.Format.BitsPerPixel + 7) / 8;
            bitmap.CopyPixels(returnValue, rowStride, 0);
            return returnValue;
        }

        public Color[] ConvertWriteableBitmapToColorArray(WriteableBitmap bitmap)
        {
            int[] pixels = ConvertWriteableBitmapToInt32Array(bitmap);
            return pixels.Select(pixel => Calmeno.AutoTracking.Utilities.ColorFromInt32(pixel)).ToArray();
        }

        /// <param name="pixels">BGRA</param>
        public void ConvertToWriteableBitmap(int[] pixels, WriteableBitmap bitmap)
        {
            int rowStride = (bitmap.PixelWidth * bitmap.Format.BitsPerPixel + 7) / 8;
            // If the back buffer can't be locked within 500 ms, the method returns without writing
            // any pixels.
            if (bitmap.TryLock(new Duration(new TimeSpan(0, 0, 0, 0, 500))))
            {
                bitmap.WritePixels(new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight), pixels, rowStride, 0);
                bitmap.Unlock();
            }
        }

        public WriteableBitmap CreateEmpty(int width, int height)
        {
            return new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
        }

        #endregion
    }
}
