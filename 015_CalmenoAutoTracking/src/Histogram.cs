namespace Calmeno.AutoTracking
{
    using System;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// Гистограмма, содержащая необходимое число зон для одного, двух или трёх каналов цвета.
    /// </summary>
    public class Histogram
    {
        /// <summary>
        /// Аксессоры цветовой гистограммы.
        /// </summary>
        private float[] _data;
        /// <summary>
        /// Bin counts per channel. GetSingleBinIndex reads the R, G and B bytes, which hold HSV or
        /// YUV values after conversion.
        /// </summary>
        private byte _binCount1;
        private byte _binCount2;
        private byte _binCount3;

        /// <summary>
        /// Получение массива зон дискретизации цветовых каналов.
        /// </summary>
        public float[] Data { get { return this._data; } }

        /// <summary>
        /// Получение количества зон дискретизации гистограммы одного из каналов.
        /// </summary>
        public byte BinCount1 { get { return this._binCount1; } }
        public byte BinCount2 { get { return this._binCount2; } }
        public byte BinCount3 { get { return this._binCount3; } }

        /// <summary>
        /// Конструктор, создающий зоны для гистограммы с указанными количествами зон.
        /// </summary>
        /// <param name="binCountCh1">Количество зон первого канала.</param>
        /// <param name="binCountCh2">Количество зон второго канала.</param>
        /// <param name="binCountCh3">Количество зон третьего канала.</param>
        public Histogram(byte binCountCh1, byte binCountCh2, byte binCountCh3)
        {
            this._binCount1 = binCountCh1;
            this._binCount2 = binCountCh2;
            this._binCount3 = binCountCh3;

            // One flat bin per channel combination, so 16×16×16 gives 4096. A zero count gives an
            // empty array.
            this._data = new float[this._binCount1 * this._binCount2 * this._binCount3];
        }

        /// <summary>
        /// Подсчитать вхождения пикселов.
        /// </summary>
        /// <param name="image">Изображение, вхождения пикселов которого построить относительно гистограммы.</param>
        internal void CalculateCounts(Image<UnionColor> image)
        {
            float totalCount = 0.0f;
            int index = 0;
            for (int i = 0; i < image.Pixels.Length; i++)
            {
                GetSingleBinIndex(ref this._binCount1, ref this._binCount2, ref this._binCount3, ref image.Pixels[i], out index);

                // Counts are added to whatever is already stored, because nothing clears the data
                // here.
                this._data[index]++;
                totalCount++;
            }

            // An empty image skips normalisation, which avoids dividing by zero.
            if (totalCount > 0)
            {
                this.Normalize(totalCount);
            }
        }

        /// <summary>
        /// Подсчитать вхождения пикселов.
        /// </summary>
        /// <param name="image">Изображение, вхождения пикселов которого построить относительно гистограммы.</param>
        /// <param name="rect">Интересующая область, по которой нужно построить гистограмму (сэкономит временные затраты на обработку).</param>
        internal void CalculateCounts(Image<UnionColor> image, ref Rect rect)
        {
            int index;
            float totalCount = 0f;
            var pixelIndex = 0;

            // Rect edges are truncated to int, and the rect must lie inside the image.
            var yMin = (int)rect.Y; 
            var yMax = yMin + (int)rect.Height; 
            var xMin = (int)rect.X;
            var xMax = xMin + (int)rect.Width;

            for (var y = yMin; y < yMax; y++)
            {
                for (var x = xMin; x < xMax; x++)
                {
                    pixelIndex = x + y * image.Width;
                    GetSingleBinIndex(ref this._binCount1, ref this._binCount2, ref this._binCount3, ref image.Pixels[pixelIndex], out index);

                    this._data[index]++;
                    totalCount += 1;
                }
            }

            if (totalCount > 0)
            {
                this.Normalize(totalCount);
            }
        }

        /// <summary>
        /// Нормализация.
        /// </summary>
        /// <param name="total">Число, на которое нужно разделить вероятность появления цвета в каждой ячейке цветовой гистограммы.</param>
        internal void Normalize(float total)
        {
            // Divides every bin by total. When total equals the sum of the bins, the bins then add
            // up to 1.
            double normSum = 0.0f;

            for (var i = 0; i < this._data.Length; i++)
            {
                this._data[i] /= total;
                normSum += this._data[i];
            }
        }

        /// <summary>
        /// Вычислить гистограмму плотности вероятности цвета и применить её к изображению.
        /// </summary>
        /// <param name="image">Изображение, к которому применить гистограмму плотности вероятности.</param>
        internal void CalculateKernel(Image<UnionColor> image)
        {
            int index = 0;
            int cx = image.Width / 2;
            int cy = image.Height / 2;
            float r = 0;
            float kernal = 0;
            float totalKernelValue = 0;
            float x, y;
            int pixelIndex = 0;
            for (var j = 0; j < image.Height; j++)
            {
                for (var k = 0; k < image.Width; k++)
                {
                    // Coordinates are scaled by half the image size, so r = 1 at the image edge.
                    // The cone kernel 2(1−r)/π is 2/π at the centre and 0 at r ≥ 1.
                    x = (float)(2.0 * (k - cx) / image.Width);
                    y = (float)(-2.0 * (j - cy) / image.Height);
                    r = (float)Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
                    if (r * r < 1)
                    {
                        kernal = (float)(2 * (1 - r) / Math.PI);
                    }
                    else
                    {
                        kernal = 0;
                    }

                    GetSingleBinIndex(ref this._binCount1, ref this._binCount2, ref this._binCount3, ref image.Pixels[pixelIndex], out index);

                    this._data[index] += kernal;
                    totalKernelValue += kernal;
                    pixelIndex++;
                }
            }

            // If every pixel lies outside the kernel, normalisation is skipped.
            if (totalKernelValue > 0)
            {
                this.Normalize(totalKernelValue);
            }
        }

        /// <summary>
        /// Вычислить гистограмму плотности вероятности цвета и применить её к изображению.
        /// </summary>
        /// <param name="image">Изображение, к которому применить гистограмму плотности вероятности.</param>
        /// <param name="rect">Интересующий прямоугольник в пределах изображения.</param>
        internal void CalculateKernel(Image<UnionColor> image, ref Rect rect)
        {
            int index = 0;
            int cx = (int)(rect.X + rect.Width / 2);
            int cy = (int)(rect.Y + rect.Height / 2);
            float r = 0;
            float kernal = 0;
            float totalKernelValue = 0;
            float x, y;
            int pixelIndex = 0;

            var yMin = (int)rect.Y;
            var yMax = yMin + (int)rect.Height;
            var xMin = (int)rect.X;
            var xMax = xMin + (int)rect.Width;

            for (var j = yMin; j < yMax; j++)
            {
                for (var k = xMin; k < xMax; k++)
                {
                    // Scaling is by the whole image, not the rect, so a small rect sits near the
                    // kernel peak. With a 64-pixel-wide rect in a 640-pixel image, the rect edge
                    // has r = 0.1 and a weight of about 0.57 against 0.64 at the centre.
                    x = (float)(2.0 * (k - cx) / image.Width);
                    y = (float)(-2.0 * (j - cy) / image.Height);
                    r = (float)Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
                    if (Math.Pow(r, 2) < 1)
                    {
                        kernal = (float)(2 * (1 - r) / Math.PI);
                    }
                    else
                    {
                        kernal = 0;
                    }

                    pixelIndex = k + j * image.Width;
                    GetSingleBinIndex(ref this._binCount1, ref this._binCount2, ref this._binCount3, ref image.Pixels[pixelIndex], out index);

                    this._data[index] += kernal;
                    totalKernelValue += kernal;
                }
            }

            if (totalKernelValue > 0)
            {
                this.Normalize(totalKernelValue);
            }
        }

        /// <summary>
        /// Вычислить гистограмму плотности вероятностей из двух базовых прямоугольников.
        /// </summary>
        /// <param name="image">Исходное кадрированное изображение, по которому необходимо строить гистограммы.</param>
        /// <param name="selectedRect">Первоначальная область выделения.</param>
        /// <param name="roi">Интересующая область, в пределах которой необходимо вычислять перспективную гистограмму.</param>
        internal void CalculateKernelBackground(Image<UnionColor> image, ref Rect selectedRect, ref Rect roi)
        {
            // Collects the kernel-weighted colours of the band around the selection, inside the
            // roi.
            Histogram outside = new Histogram(this._binCount1, this._binCount2, this._binCount3);
            int index = 0;
            float weightedTotal = 0.0f;

            var cx = (int)(roi.X + roi.Width / 2);
            var cy = (int)(roi.Y + roi.Height / 2);

            float distOuter = 0.0f;
            float kernalOuter = 0.0f;
            float x, y;

            var yMin = (int)roi.Y;
            var yMax = yMin + (int)roi.Height;
            var xMin = (int)roi.X;
            var xMax = xMin + (int)roi.Width;

            var pixelIndexInImageMatrix = 0;
            for (var j = yMin; j < yMax; j++)
            {
                for (var k = xMin; k < xMax; k++)
                {
                    x = 2f * (k - cx) / image.Width;
                    y = -2f * (j - cy) / image.Height;
                    distOuter = (float)Math.Sqrt(x * x + y * y);
                    if (distOuter * distOuter < 1)
                    {
                        kernalOuter = (float)(2 * (1 - distOuter) / Math.PI);
                    }
                    else
                    {
                        kernalOuter = 0;
                    }

                    pixelIndexInImageMatrix = k + j * image.Width;
                    GetSingleBinIndex(ref this._binCount1, ref this._binCount2, ref this._binCount3, ref image.Pixels[pixelIndexInImageMatrix], out index);

                    // Bounds are inclusive on the right and bottom, so the pixel column at
                    // selectedRect.Right counts as inside.
                    if (k >= selectedRect.X && k <= selectedRect.Right && j >= selectedRect.Y && j <= selectedRect.Bottom)
                    {
                        this._data[index] += kernalOuter;
                    }
                    else
                    {
                        outside._data[index] += kernalOuter;
                    }
                }
            }

            // m is the smallest non-zero background bin, or 0 when the band is empty.
            float m = outside._data.OrderBy(bin => bin).FirstOrDefault(bin => bin > 0);
            var weight = 0f;
            index = 0;
            for (; index < outside._data.Length; index++)
            {
                // Weight = min(1, m / bin), and empty background bins get 1. With m = 0.5, a bin
                // of 2 gives 0.25.
                weight = outside._data[index] != 0 ? m / outside._data[index] : 1;
                weight = weight > 1 ? 1 : weight;

                outside._data[index] = weight;
            }

            weightedTotal = 0;
            index = 0;
            for (; index < this._data.Length; index++)
            {
                // Colours frequent around the object are scaled down in the object histogram.
                this._data[index] *= outside._data[index];
                weightedTotal += this._data[index];
            }

            // Renormalises so the weighted target bins add up to 1.
            if (weightedTotal > 0)
            {
                this.Normalize(weightedTotal);
            }
        }

        /// <summary>
        /// Очищает значения цветовой гистограммы.
        /// </summary>
        internal void Clear()
        {
            // Replaces the data with a zeroed array of the same length.
            this._data = new float[this._data.Length];
        }

        /// <summary>
        /// Создать 1-мерную нормализованную гистограмму плотности вероятности цвета из исходного изображения.
        /// </summary>
        /// <param name="image">Изображение, по которому будет создана гистограмма.</param>
        /// <param name="numBinCh1">Количество зон дискретизации первой координаты.</param>
        /// <param name="numBinCh2">Количество зон дискретизации второй координаты.</param>
        /// <param name="numBinCh3">Количество зон дискретизации третьей координаты.</param>
        /// <returns>Гистограмма плотности вероятности цвета.</returns>
        public static Histogram Create1DKernelHistogram(Image<UnionColor> image, byte numBinCh1, byte numBinCh2, byte numBinCh3)
        {
            // Kernel is centred on the image centre, with the same cone weights as
            // CalculateKernel.
            Histogram histogram = new Histogram(numBinCh1, numBinCh2, numBinCh3);
            int index = 0;
            int cx = image.Width / 2;
            int cy = image.Height / 2;
            float r = 0;
            float kernal = 0;
            float totalKernelValue = 0;
            float x, y;
            int pixelIndex = 0;
            for (int j = 0; j < image.Height; j++)
            {
                for (int k = 0; k < image.Width; k++)
                {
                    x = (float)(2.0 * (k - cx) / image.Width);
                    y = (float)(-2.0 * (j - cy) / image.Height);
                    r = (float)Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
                    if (Math.Pow(r, 2) < 1)
                    {
                        kernal = (float)(2 * (1 - r) / Math.PI);
                    }
                    else
                    {
                        kernal = 0;
                    }

                    GetSingleBinIndex(ref numBinCh1, ref numBinCh2, ref numBinCh3, ref image.Pixels[pixelIndex], out index);

                    histogram.Data[index] += kernal;
                    totalKernelValue += kernal;
                    pixelIndex++;
                }
            }

            if (totalKernelValue > 0)
            {
                histogram.Normalize(totalKernelValue);
            }

            return histogram;
        }

        #region Вспомогательные методы

        /// <summary>
        /// Получить корректный 1-мерный индекс гистограммы плотности вероятности цвета.
        /// </summary>
        /// <param name="numBinCh1">Количество зон дискретизации первой координаты.</param>
        /// <param name="numBinCh2">Количество зон дискретизации второй координаты.</param>
        /// <param name="numBinCh3">Количество зон дискретизации третьей координаты.</param>
        /// <param name="pixel">Пиксел, для которого необходимо найти соответствующий элемент в цветовой гистограмме.</param>
        /// <param name="index">Выводной параметр, значение которого содержит 1-мерный индекс для пиксела из исходного цветового пространства в цветовую гистограмму.</param>
        public static void GetSingleBinIndex(ref byte numBinCh1, ref byte numBinCh2, ref byte numBinCh3, ref UnionColor pixel, out int index)
        {
            index = 0;
            var binIndex1 = GetBinIndex(ref numBinCh1, pixel.R, 255);
            var binIndex2 = GetBinIndex(ref numBinCh2, pixel.G, 255);
            var binIndex3 = GetBinIndex(ref numBinCh3, pixel.B, 255);
            // With 8 bins per channel, R = 200 falls in bin 200·8/255 ≈ 6.27 → 6. The flat index
            // is b1 + b2·8 + b3·64.
            index = binIndex1 + binIndex2 * numBinCh1 + binIndex3 * numBinCh1 * numBinCh2;
        }

        private static int GetBinIndex(ref byte binCount, float colorValue, float maxValue)
        {
            // A value of 255 would land in bin binCount, so it is clamped to the last bin.
            var index = (int)((colorValue * binCount) / maxValue);

            if (index >= binCount)
            {
                index = binCount - 1;
            }

            return index;
        }

        /// <summary>
        /// Подсчёт коэффициента Бхаттачария двух типов гистограмм.
        /// </summary>
        /// <param name="hist1">Первая гистограмма.</param>
        /// <param name="hist2">Вторая гистограмма.</param>
        /// <returns>Коэффициент Бхаттачария (0 - 1), если 1, то распределения точно совпадают.</returns>
        public static float FindBhattacharyyaCoefficient(Histogram hist1, Histogram hist2)
        {
            // Bins are paired by position, so the lengths must match.
            if (hist1.Data.Length != hist2.Data.Length)
            {
                throw new ArgumentException("Длины гистограмм должны совпадать.", "hist2");
            }

            // Sum of √(p·q). Two identical normalised histograms give 1, and histograms with no
            // common bins give 0.
            double value = 0;
            for (var i = 0; i < hist1.Data.Length; i++)
            {
                value += Math.Sqrt(hist1.Data[i] * hist2.Data[i]);
            }

            return (float)value;
        }

        #endregion
    }
}
