using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Calmeno.Api;

namespace Calmeno.Player.Api.Implementation
{
    /// <summary>
    /// Implementation of the IBitmapConverter interface.
    /// </summary>
    public class BitmapConverter : IBitmapConverter
    {
        /// <summary>
        /// Retrieves a flat copy of the contents of the bitmap.
        /// </summary>
        /// <param name="bitmap">WriteableBitmap source</param>
        /// <returns>Bitmap contents packed into an array</returns>
        public int[] ConvertWriteableBitmapToInt32Array(WriteableBitmap bitmap)
        {
            return GetPixels(bitmap);
        }

        /// <summary>
        /// Retrieves a flat copy of the contents of the bitmap formatted into an array of Color structures.
        /// </summary>
        /// <param name="bitmap">WriteableBitmap source</param>
        /// <returns>Bitmap contents packed into an array of Color structures</returns>
        public Color[] ConvertWriteableBitmapToColorArray(WriteableBitmap bitmap)
        {
            // Each packed pixel is converted into a Color structure.
            return GetPixels(bitmap).Select(pixel => ColorFromInt32(pixel)).ToArray();
        }

        /// <summary>
        /// Copies the 32-bit pixels of the bitmap (Bgra32, as CreateEmpty makes them), one int per pixel.
        /// </summary>
        private static int[] GetPixels(WriteableBitmap bitmap)
        {
            int[] pixels = new int[bitmap.PixelWidth * bitmap.PixelHeight];
            bitmap.CopyPixels(pixels, bitmap.PixelWidth * 4, 0);
            return pixels;
        }

        /// <summary>
        /// Creates a Color from a 32-bit packed value in memory ARGB format.
        /// </summary>
        /// <param name="packedValue">Packed value</param>
        /// <returns>Color</returns>
        private Color ColorFromInt32(int packedValue)
        {
            // Bytes are taken from the highest down: for 0x80FF4000, A=0x80, R=0xFF, G=0x40,
            // B=0x00. The arithmetic shift on negative values is harmless because each field is
            // masked to 8 bits.
            return new Color() { A = (byte)((packedValue >> 24) & 0xff), R = (byte)((packedValue >> 16) & 0xff), G = (byte)((packedValue >> 8) & 0xff), B = (byte)(packedValue & 0xff) };
        }

        /// <summary>
        /// Copies a flat int array into a pixel data of a given bitmap.
        /// </summary>
        /// <param name="pixels">Source pixels</param>
        /// <param name="bitmap">Destination WriteableBitmap</param>
        public void ConvertToWriteableBitmap(int[] pixels, WriteableBitmap bitmap)
        {
            // The source must hold no more rows than the bitmap (width × height pixels), or
            // WritePixels throws; a shorter array leaves the remaining rows unchanged.
            bitmap.WritePixels(new Int32Rect(0, 0, bitmap.PixelWidth, pixels.Length / bitmap.PixelWidth), pixels, bitmap.PixelWidth * 4, 0);
        }

        /// <summary>
        /// Creates a new writeable bitmap of a given size.
        /// </summary>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <returns>Newly created empty writeable bitmap of a given size</returns>
        public WriteableBitmap CreateEmpty(int width, int height)
        {
            // A new WriteableBitmap has every pixel zero, that is, fully transparent black.
            return new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
        }
    }
}
