namespace Calmeno.AutoTracking.ComputerVision
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// Автоматическое отслеживание объекта в изображении по алгоритму CAMShift.
    /// </summary>
    internal class CAMShift : TrackerBase
    {
        /// <summary>
        /// Максимальное количество итераций сдвига, проводимых для изображения.
        /// </summary>
        public const int MaxIterationsCount = 30;
        /// <summary>
        /// Критерий схождения, связанный с минимальным пороговым значением Евклидового расстояния.
        /// </summary>
        public const double ConvergenceCriteria = 0.01d;
        /// <summary>
        /// Moments from the latest FindMoments call. The object is reused across cycles and frames,
        /// so each call overwrites it.
        /// </summary>
        private Moment _moment;

        /// <summary>
        /// Получение объекта, содержащего вычисленные значения моментов.
        /// </summary>
        public Moment Moment { get { return _moment; } }

        /// <summary>
        /// Получение проецированного изображения, построенного по объектной и контекстной гистограммам.
        /// </summary>
        public Image<byte> BackprojectionImage { get; protected set; }
        /// <summary>
        /// Объектная гистограмма.
        /// </summary>
        public Histogram TargetHistogram { get; protected set; }
        /// <summary>
        /// Контекстная гистограмма.
        /// </summary>
        public Histogram CandidateHistogram { get; protected set; }

        public CAMShift()
            : base()
        {
            _moment = new Moment();
        }

        /// <summary>
        /// Создание целевой модели.
        /// </summary>
        /// <param name="image">Изображение, на основании которого следует создавать модель.</param>
        /// <param name="binCountCh1">Количество зон дискретизации целевой гистограммы.</param>
        /// <param name="binCountCh2">Количество зон дискретизации целевой гистограммы.</param>
        /// <param name="binCountCh3">Количество зон дискретизации целевой гистограммы.</param>
        /// <param name="selectedRegion">Целевая область изображения.</param>
        /// <param name="roiPadding">Поля поиска вне зоны целевой области.</param>
        public override void CreateTargetModel(Image<UnionColor> image, ref byte binCountCh1, ref byte binCountCh2, ref byte binCountCh3,
                            ref Rect selectedRegion, ref double roiPadding)
        {
            // insideRect is the selection clipped to the image. outsideRect is the same selection
            // grown by roiPadding on every side, then clipped.
            Rect insideRect = Utilities.CropRectByImage(image.Width, image.Height, ref selectedRegion);
            Rect outsideRect = CalculateRoi(image.Width, image.Height, ref selectedRegion, ref roiPadding);

            TargetHistogram = new Histogram(binCountCh1, binCountCh2, binCountCh3);
            // Selected pixels are weighted by a centre kernel, and colours common in the
            // surrounding band are weighted down.
            TargetHistogram.CalculateKernelBackground(image, ref insideRect, ref outsideRect);

            CandidateHistogram = new Histogram(binCountCh1, binCountCh2, binCountCh3);
            // Histogram of the whole frame. Each backprojection pixel comes from the target bin
            // divided by this bin.
            CandidateHistogram.CalculateCounts(image);

            BackprojectionImage = Utilities.CreateBackprojectionImage(image, TargetHistogram, CandidateHistogram);
        }

        /// <summary>
        /// Расчёт зоны поиска объекта.
        /// </summary>
        /// <param name="imageWidth">Ширина изображения.</param>
        /// <param name="imageHeight">Высота изображения.</param>
        /// <param name="selectedRegion">Выделенная область (центр композиции первоначально находится в центре выделенной области).</param>
        /// <param name="roiPadding">Поля поиска вне зоны выделенной области.</param>
        /// <returns>Область поиска объекта.</returns>
        public Rect CalculateRoi(int imageWidth, int imageHeight, ref Rect selectedRegion, ref double roiPadding)
        {
            // Grows the box by the padding on each side. For example, 100x50 at (10,10) with
            // padding 20 becomes 140x90 at (-10,-10), which clipping turns into 130x80 at (0,0).
            Rect roi = new Rect(selectedRegion.X - roiPadding, selectedRegion.Y - roiPadding,
                                            selectedRegion.Width + 2 * roiPadding, selectedRegion.Height + 2 * roiPadding);

            return Utilities.CropRectByImage(imageWidth, imageHeight, ref roi);
        }

        /// <summary>
        /// Отслеживание изменения положения объекта в текущем изображении.
        /// </summary>
        /// <param name="image">Текущее изображение.</param>
        /// <param name="selectedRegion">Область, в которой первоначально был локализован объект.</param>
        /// <param name="roiPadding">Поля поиска вне зоны целевой области.</param>
        /// <returns>Новое положение объекта в текущем изображении.</returns>
        public override Rect Track(Image<UnionColor> image, ref Rect selectedRegion, ref double roiPadding)
        {
            // Centre of the incoming region. The loop compares successive centres to decide when
            // the window has settled.
            Point oldPos = new Point(selectedRegion.X + selectedRegion.Width / 2d, selectedRegion.Y + selectedRegion.Height / 2d);
            Rect roi = CalculateRoi(image.Width, image.Height, ref selectedRegion, ref roiPadding);
            // If no iteration finds any mass, rect stays the incoming region and is what gets
            // returned.
            Rect rect = selectedRegion;
            Rect newRect = Utilities.CropRectByImage(image.Width, image.Height, ref selectedRegion);

            //Пересчитываем гистограмму и цикл перехода к моде до тех пор, пока изменение координат
            //не станет меньше заранее заданной константы или пока не произойдёт обязательного выхода по счётчику.
            int cycles = 0;
            // Starting at MaxValue means that a frame whose backprojection is empty inside the roi
            // never counts as converged, so it runs all MaxIterationsCount cycles.
            double dist = double.MaxValue;
            do
            {
                // Only pixels of the current roi go into the candidate histogram, and the roi
                // moves with the window on each cycle.
                CandidateHistogram.CalculateCounts(image, ref roi);

                //целевое изображение BackProjection
                BackprojectionImage = Utilities.CreateBackprojectionImage(image, TargetHistogram, CandidateHistogram, ref roi);

                // Moments come only from the roi, because pixels outside it stay 0 in the
                // backprojection built just above.
                _moment.FindMoments(BackprojectionImage, ref roi);

                cycles++;
                // With zero mass the previous window, roi and dist are kept, so the next cycle
                // repeats on the same area.
                if (_moment.ZerothMoment >= float.Epsilon)
                {
                    rect = _moment.Rect;
                    // newRect is the image-clipped window that is returned, while rect keeps the
                    // unclipped moment box that the next roi grows from.
                    newRect = Utilities.CropRectByImage(image.Width, image.Height, ref rect);
                    roi = CalculateRoi(image.Width, image.Height, ref rect, ref roiPadding);

                    // Shift of the centre in pixels. A shift of 3 px right and 4 px down gives 5,
                    // and the loop stops once this drops below ConvergenceCriteria.
                    dist = Math.Sqrt(Math.Pow(oldPos.X - _moment.Center.X, 2) + Math.Pow(oldPos.Y - _moment.Center.Y, 2));
                    oldPos = _moment.Center;
                }
            } while (cycles < MaxIterationsCount && dist >= ConvergenceCriteria);

            // Clearing first leaves Info describing only the latest frame.
            Info.Remove(0, Info.Length);
            Info.AppendLine("Iterations: " + cycles);

            // Copy the clipped values so the caller never gets a box reaching past the image.
            rect.X = newRect.X;
            rect.Y = newRect.Y;
            rect.Width = newRect.Width;
            rect.Height = newRect.Height;

            return rect;
        }

        /// <summary>
        /// Сбрасывает все вычисленные значения.
        /// </summary>
        public override void Reset()
        {
            // Histograms are dropped, so CreateTargetModel must run again before Track. Moment and
            // BackprojectionImage keep their last values.
            base.Reset();
            TargetHistogram = null;
            CandidateHistogram = null;
        }
    }
}
