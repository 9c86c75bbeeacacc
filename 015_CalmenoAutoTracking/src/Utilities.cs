/*
 * Shared helpers for the trackers. They unpack an ARGB int into a Color, compute luminance with
 * BT.601 weights, and clip rectangles to image bounds. They also build backprojection images: a
 * pixel is set to 255 when its colour bin's share in one histogram is at least its share in
 * another, and to 0 otherwise. CAMShift uses CropRectByImage and the histogram-based
 * backprojections on each tracking iteration.
 */
using System.Windows;
using System.Windows.Media;
using Calmeno.Api;
using Calmeno.AutoTracking.ComputerVision;
namespace Calmeno.AutoTracking
{
    public static class Utilities
    {
        public static Color ColorFromInt32(int packedValue)
        {
            // Alpha comes from bits 24–31, red from 16–23, green from 8–15 and blue from 0–7. For
            // example, 0xFF102030 gives A 255, R 16, G 32, B 48.
            return new Color() { A = (byte)(packedValue >> 24 & 255), R = (byte)(packedValue >> 16 & 255), G = (byte)(packedValue >> 8 & 255), B = (byte)(packedValue & 255) };
        }

        #region Методы

        /// <summary>
        /// Gets the luminosity of the input color object.
        /// </summary>
        /// <param name="color">Specified color.</param>
        /// <returns>0 - 255.</returns>
        public static byte GetBrightness(Color color)
        {
            // The weights sum to 1, so the result stays within 0–255; the cast truncates any
            // fraction.
            return (byte)(0.299f * color.R + 0.587f * color.G + 0.114f * color.B);
        }

        /// <summary>
        /// Создаёт проецированное изображение согласно двум гистограммам.
        /// </summary>
        /// <param name="numBinCh1">Количество зон дискретизации гистограммы (канал 1).</param>
        /// <param name="numBinCh2">Количество зон дискретизации гистограммы (канал 2).</param>
        /// <param name="numBinCh3">Количество зон дискретизации гистограммы (канал 3).</param>
        /// <param name="image">Исходное изображение, по которому необходимо построить гистограмму.</param>
        /// <param name="selectedRect">Область в изображении выделения для построения гистограммы объекта.</param>
        /// <returns>Проецированное изображение.</returns>
        public static Image<byte> CreateBackprojectionImage(byte numBinCh1, byte numBinCh2, byte numBinCh3,
                                                            Image<UnionColor> image, ref Rect selectedRect)
        {
            // The object histogram counts only the pixels in selectedRect, while the context
            // histogram counts the whole image. Both are normalised to fractions of their own
            // pixel counts.
            Histogram objectHistogram = new Histogram(numBinCh1, numBinCh2, numBinCh3);
            objectHistogram.CalculateCounts(image, ref selectedRect);

            Histogram contextHistogram = new Histogram(numBinCh1, numBinCh2, numBinCh3);
            contextHistogram.CalculateCounts(image);

            // The output has the same size as the source and starts all zero.
            Image<byte> bitmap = new Image<byte>(image.Width, image.Height, new byte[image.Pixels.Length]);

            int index = 0;
            for (int i = 0; i < bitmap.Pixels.Length; i++)
            {
                // The context histogram counted every pixel, so the bin looked up here is never
                // zero in it. For example, a bin holding 10 of 100 selected pixels (0.1) and 50 of
                // 10000 image pixels (0.005) gives a ratio of 20, so the pixel becomes 255.
                Histogram.GetSingleBinIndex(ref numBinCh1, ref numBinCh2, ref numBinCh3, ref image.Pixels[i], out index);

                // The ratio is truncated to an integer before scaling. Any ratio below 1 gives 0,
                // and 1 or more gives 255.
                bitmap.Pixels[i] = (byte)(255 * System.Math.Min(1, (int)(objectHistogram.Data[index] / contextHistogram.Data[index])));
            }

            return bitmap;
        }

        /// <summary>
        /// Создаёт проецированное изображение согласно двум гистограммам.
        /// </summary>
        /// <param name="image">Исходное изображение, по которому необходимо построить гистограмму.</param>
        /// <param name="targetHist">Объектная гистограмма.</param>
        /// <param name="imageHist">Всего изображения гистограмма.</param>
        /// <returns>Проецированное изображение.</returns>
        public static Image<byte> CreateBackprojectionImage(Image<UnionColor> image, Histogram targetHist, Histogram imageHist)
        {
            // Uses histograms built by the caller. The bin layout is taken from targetHist, so
            // imageHist must have the same bin counts for the shared index to match.
            Image<byte> bitmap = new Image<byte>(image.Width, image.Height, new byte[image.Pixels.Length]);

            int index = 0;

            byte countCh1 = targetHist.BinCount1;
            byte countCh2 = targetHist.BinCount2;
            byte countCh3 = targetHist.BinCount3;

            for (int i = 0; i < bitmap.Pixels.Length; i++)
            {
                Histogram.GetSingleBinIndex(ref countCh1, ref countCh2, ref countCh3, ref image.Pixels[i], out index);

                bitmap.Pixels[i] = (byte)(255 * System.Math.Min(1, (int)(targetHist.Data[index] / imageHist.Data[index])));
            }

            return bitmap;
        }

        /// <summary>
        /// Only pixels inside roi are projected; everything outside stays 0. The result keeps full
        /// image size so that x + y * Width indexes both arrays, and Moment.FindMoments later reads
        /// the same roi from it. roi must lie within the image, which CAMShift ensures through
        /// CropRectByImage.
        /// </summary>
        public static Image<byte> CreateBackprojectionImage(Image<UnionColor> image, Histogram targetHist, Histogram candidateHist, ref Rect roi)
        {
            Image<byte> result = new Image<byte>(image.Width, image.Height, new byte[image.Pixels.Length]);

            int index = 0;
            int imageIndex = 0;

            byte countCh1 = targetHist.BinCount1;
            byte countCh2 = targetHist.BinCount2;
            byte countCh3 = targetHist.BinCount3;

            // Edges are truncated to whole pixels. For example, Y 10.6 with Height 5 gives rows 10
            // to 14.
            var yMin = (int)roi.Top;
            var yMax = (int)roi.Bottom;
            var xMin = (int)roi.Left;
            var xMax = (int)roi.Right;

            for (var y = yMin; y < yMax; y++)
            {
                for (var x = xMin; x < xMax; x++)
                {
                    imageIndex = x + y * image.Width;
                    Histogram.GetSingleBinIndex(ref countCh1, ref countCh2, ref countCh3, ref image.Pixels[imageIndex], out index);

                    result.Pixels[imageIndex] = (byte)(255 * System.Math.Min(1, (int)(targetHist.Data[index] / candidateHist.Data[index])));
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike the previous overload, this one builds its own whole-image candidate histogram on
        /// every call before projecting roi.
        /// </summary>
        public static Image<byte> CreateBackprojectionImage(Image<UnionColor> image, Histogram targetHist, ref Rect roi)
        {
            var candidateHist = new Histogram(targetHist.BinCount1, targetHist.BinCount2, targetHist.BinCount3);
            candidateHist.CalculateCounts(image);

            var result = new Image<byte>(image.Width, image.Height, new byte[image.Pixels.Length]);

            var yMin = (int)roi.Top;
            var yMax = (int)roi.Bottom;
            var xMin = (int)roi.Left;
            var xMax = (int)roi.Right;

            var index = 0;
            byte countCh1 = targetHist.BinCount1;
            byte countCh2 = targetHist.BinCount2;
            byte countCh3 = targetHist.BinCount3;

            var imageIndex = 0;
            for (var y = yMin; y < yMax; y++)
            {
                for (var x = xMin; x < xMax; x++)
                {
                    imageIndex = x + y * image.Width;
                    Histogram.GetSingleBinIndex(ref countCh1, ref countCh2, ref countCh3, ref image.Pixels[imageIndex], out index);

                    result.Pixels[imageIndex] = (byte)(255 * System.Math.Min(1, (int)(targetHist.Data[index] / candidateHist.Data[index])));
                }
            }

            return result;
        }

        /// <summary>
        /// Works on a copy, so the caller's rect is left unchanged even though it is passed by ref.
        /// With a 100-pixel-wide image, X -20 and Width 50 become X 0 and Width 30. A rect lying
        /// entirely to the right, such as X 120 with Width 10, becomes a one-pixel column at X 99.
        /// </summary>
        internal static Rect CropRectByImage(int imageWidth, int imageHeight, ref Rect rect)
        {
            Rect result = new Rect();
            result.X = rect.X;
            result.Y = rect.Y;
            result.Width = rect.Width;
            result.Height = rect.Height;

            if (result.X < 0)
            {
                // Shrinks the width by the overshoot, or sets it to 0 when the whole rect lies
                // left of the image.
                if (-result.X < result.Width)
                    result.Width += result.X;
                else
                    result.Width = 0;
                result.X = 0;
            }
            // The start is clamped to the last column rather than rejected.
            if (result.X > imageWidth - 1)
            {
                result.X = imageWidth - 1;
            }
            if (result.Y < 0)
            {
                if (-result.Y < result.Height)
                    result.Height += result.Y;
                else
                    result.Height = 0;
                result.Y = 0;
            }
            if (result.Y > imageHeight - 1)
            {
                result.Y = imageHeight - 1;
            }
            // Runs after both starts are fixed, trimming the size so that the right and bottom
            // edges stay within the image.
            if (result.Width + result.X > imageWidth)
            {
                result.Width = imageWidth - result.X;
            }
            if (result.Height + result.Y > imageHeight)
            {
                result.Height = imageHeight - result.Y;
            }

            return result;
        }

        #endregion
    }
}
