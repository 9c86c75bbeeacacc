/*
 * Converts pixel data between WPF WriteableBitmap objects and flat int or Color arrays, and
 * creates blank bitmaps. Reading and writing both work on the whole bitmap in one block copy,
 * using a row stride computed from the bitmap's own width and pixel format.
 */
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Calmeno.Api;
using Calmeno.AutoTracking;
using Color=System.Windows.Media.Color;

namespace Calmeno.Editor.Api.Implementation
{
  public class BitmapConverter : IBitmapConverter
  {
    public int[] ConvertWriteableBitmapToInt32Array( WriteableBitmap bitmap )
    {
      var pixels = new int[ bitmap.PixelWidth * bitmap.PixelHeight ];
      // Bytes per row, rounded up to whole bytes: for a 10-pixel-wide 32-bit bitmap (320 + 7) / 8
      // = 40.
      int stride = ( bitmap.PixelWidth * bitmap.Format.BitsPerPixel + 7 ) / 8;
      bitmap.CopyPixels( pixels, stride, 0 );
      return pixels;
    }

    public Color[] ConvertWriteableBitmapToColorArray( WriteableBitmap bitmap )
    {
      var pixels = ConvertWriteableBitmapToInt32Array( bitmap );
      // Each packed int pixel is turned into a Color by Utilities.ColorFromInt32, keeping the
      // row-major order of the array.
      return pixels.Select( pixel => Utilities.ColorFromInt32( pixel ) ).ToArray();
    }

    public void ConvertToWriteableBitmap( int[] pixels, WriteableBitmap bitmap )
    {
      int stride = ( bitmap.PixelWidth * bitmap.Format.BitsPerPixel + 7 ) / 8;
      bitmap.Lock();
      // The rectangle covers the whole bitmap, so the array is expected to hold one row after
      // another for every pixel.
      bitmap.WritePixels( new System.Windows.Int32Rect( 0, 0, bitmap.PixelWidth, bitmap.PixelHeight ), pixels, stride, 0 );
      bitmap.Unlock();
    }

    public WriteableBitmap CreateEmpty( int width, int height )
    {
      // 96 DPI, 32-bit BGRA with alpha and no palette.
      var bitmap = new WriteableBitmap( width, height, 96, 96, PixelFormats.Bgra32, null );
      return bitmap;
    }
  }
}
