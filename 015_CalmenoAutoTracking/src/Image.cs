/*
 * Image<T> holds a row-major pixel array with its width and height. One constructor copies a
 * rectangle out of a larger image after clipping that rectangle to the image's bounds.
 * ConvertToBitmap packs int, Color, byte or UnionColor pixels into ARGB integers and passes them
 * to ApiHelper.BitmapConverter to fill a WriteableBitmap.
 */
namespace Calmeno.AutoTracking
{
    using System;
    using System.Windows;
    using System.Windows.Media;
using System.Windows.Media.Imaging;
    using Calmeno.Api;

    public class Image<T>
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary>
        /// Row-major order: the pixel at column x and row y sits at index x + y * Width, which is
        /// how the histogram, moment and backprojection loops address it.
        /// </summary>
        public T[] Pixels { get; private set; }

        /// <summary>
        /// Keeps the given array itself rather than copying it, and does not check that its length
        /// equals width * height.
        /// </summary>
        public Image(int width, int height, T[] pixels)
        {
            this.Width = width;
            this.Height = height;
            this.Pixels = pixels;
        }

        /// <summary>
        /// Clips rect to the original image before copying. For example, with originalWidth 8, X -3
        /// and Width 10 give Width 7 at X 0, while X 5 and Width 10 give Width 3.
        /// </summary>
        public Image(int originalWidth, int originalHeight, T[] pixels, Rect rect)
        {
            int x = (int)rect.X;
            int y = (int)rect.Y;

            // A start past the far edge is refused; a negative one is clipped to 0 below.
            if (x > originalWidth || y > originalHeight)
            {
                throw new ArgumentException("Прямоугольник выделения выходит за рамки изображения.", "rect");
            }

            this.Width = (int)rect.Width;
            if (x < 0)
            {
                this.Width += x;
                x = 0;
            }

            // A start exactly at the far edge passes the check above and ends with Width 0, which
            // gives an empty image.
            if (this.Width + x > originalWidth)
            {
                this.Width = originalWidth - x;
            }

            this.Height = (int)rect.Height;
            if (y < 0)
            {
                this.Height += y;
                y = 0;
            }

            if (this.Height + y > originalHeight)
            {
                this.Height = originalHeight - y;
            }

            var size = this.Width * this.Height;

            this.Pixels = new T[size];

            var index = 0;
            // Walks every source pixel and appends only those inside the clipped window. Each row
            // of the window is therefore written in turn, matching the new Width.
            for (var j = 0; j < originalHeight; j++)
            {
                for (var k = 0; k < originalWidth; k++)
                {
                    if (k >= x && k < x + this.Width && j >= y && j < y + this.Height)
                    {
                        this.Pixels[index++] = pixels[j * originalWidth + k];
                    }
                }
            }
        }

        public Image(Image<T> originalImage, Rect rect)
            : this(originalImage.Width, originalImage.Height, originalImage.Pixels, rect)
        { }

        /// <summary>
        /// The target bitmap is filled by ApiHelper.BitmapConverter. Each pixel becomes one int
        /// with alpha in the top byte, then red, green and blue.
        /// </summary>
        public void ConvertToBitmap(WriteableBitmap bitmap)
        {
            var data = new int[this.Pixels.Length];

            var type = typeof(T);

            if (type == typeof(int))
            {
                var tempImage = this as Image<int>;
                // Int pixels are assumed to be packed already and are passed on without
                // conversion.
                data = tempImage.Pixels;
            }
            else if (type == typeof(Color))
            {
                var tempImage = this as Image<Color>;

                // The bytes are stored as B, G, R, A. On a little-endian machine,
                // BitConverter.ToInt32 then reads them as A<<24 | R<<16 | G<<8 | B.
                var buffer = new byte[4];
                for (int i = 0; i < this.Pixels.Length; i++)
                {
                    buffer[3] = tempImage.Pixels[i].A;
                    buffer[2] = tempImage.Pixels[i].R;
                    buffer[1] = tempImage.Pixels[i].G;
                    buffer[0] = tempImage.Pixels[i].B;
                    data[i] = BitConverter.ToInt32(buffer, 0);
                }
            }
            else if (type == typeof(byte))
            {
                var tempImage = this as Image<byte>;
                var buffer = new byte[4];
                for (int i = 0; i < this.Pixels.Length; i++)
                {
                    // A byte is treated as an opaque grey level, so the value 128 becomes
                    // 0xFF808080.
                    buffer[3] = 255;
                    buffer[2] = tempImage.Pixels[i];
                    buffer[1] = tempImage.Pixels[i];
                    buffer[0] = tempImage.Pixels[i];
                    data[i] = BitConverter.ToInt32(buffer, 0);
                }
            }
            else if (type == typeof(UnionColor))
            {
                var tempImage = this as Image<UnionColor>;

                var buffer = new byte[4];
                for (int i = 0; i < this.Pixels.Length; i++)
                {
                    buffer[3] = tempImage.Pixels[i].A;
                    buffer[2] = tempImage.Pixels[i].R;
                    buffer[1] = tempImage.Pixels[i].G;
                    buffer[0] = tempImage.Pixels[i].B;
                    data[i] = BitConverter.ToInt32(buffer, 0);
                }
            }
            else
            {
                // Any other pixel type is rejected.
                throw new NotImplementedException();
            }

            ApiHelper.BitmapConverter.ConvertToWriteableBitmap(data, bitmap);
        }
    }
}
