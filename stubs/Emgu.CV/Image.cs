// Stand-in for Emgu CV 2.x's Emgu.CV.Image and IImage (the library is not served here): one decoded
// 8-bit BGR frame, its rows packed with no padding, as Capture.QueryFrame gives it.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Emgu.Util;

namespace Emgu.CV
{
    public interface IImage
    {
        Bitmap Bitmap { get; }
    }

    public class Image<TColor, TDepth> : DisposableObject, IImage
    {
        private readonly int _width;
        private readonly int _height;
        private byte[] _bytes;

        internal Image(int width, int height, byte[] bytes)
        {
            _width = width;
            _height = height;
            _bytes = bytes;
        }

        public byte[] Bytes
        {
            get { return _bytes; }
        }

        /// <summary>
        /// A new bitmap with a copy of the frame; the caller disposes it.
        /// </summary>
        public Bitmap Bitmap
        {
            get
            {
                var bitmap = new Bitmap(_width, _height, PixelFormat.Format24bppRgb);
                var data = bitmap.LockBits(new Rectangle(0, 0, _width, _height), ImageLockMode.WriteOnly,
                                           PixelFormat.Format24bppRgb);
                // Bitmap rows are padded to 4 bytes, so the frame is copied row by row.
                for (var y = 0; y < _height; y++)
                    Marshal.Copy(_bytes, y * _width * 3, data.Scan0 + y * data.Stride, _width * 3);
                bitmap.UnlockBits(data);
                return bitmap;
            }
        }

        protected override void DisposeObject()
        {
            _bytes = null;
        }
    }
}
