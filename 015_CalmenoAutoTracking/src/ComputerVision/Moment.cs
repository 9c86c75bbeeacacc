namespace Calmeno.AutoTracking.ComputerVision
{
    using System;
    using System.Windows;

    /// <summary>
    /// Класс для вычисления значений моментов.
    /// </summary>
    /*
     * Формулы:
     * http://fruct.org/publications/abstract13/files/9E.pdf 1.18
     * и/или
     * http://fotovideoinfo.ru/articles/autotracking/cam_shift/#maintext
     */
    public class Moment
    {
        #region Переменные

        /// <summary>
        /// Shape results set by CalculateParameters. When the mass is zero they keep their Reset
        /// values, with an empty Rect and a centre at (0,0).
        /// </summary>
        protected Rect _rect;
        protected float _length;
        protected float _width;
        protected float _rollRad;

        protected float _zerothMoment;
        protected float _firstMomentX;
        protected float _firstMomentY;
        protected float _secondMomentX;
        protected float _secondMomentY;
        protected float _firstMomentXY;
        protected Point _center;

        #endregion

        #region Свойства

        /// <summary>
        /// Момент, обозначающий светимость тела и эквивалентный массе (выражает массу объекта).
        /// </summary>
        public float ZerothMoment { get { return _zerothMoment; } }

        /// <summary>
        /// Момент, относящийся к координате X.
        /// </summary>
        public float FirstMomentX { get { return _firstMomentX; } }

        /// <summary>
        /// Момент, относящийся к координате Y.
        /// </summary>
        public float FirstMomentY { get { return _firstMomentY; } }

        /// <summary>
        /// Момент второго порядка, относящийся к координате X.
        /// </summary>
        public float SecondMomentX { get { return _secondMomentX; } }

        /// <summary>
        /// Момент второго порядка, относящийся к координате Y.
        /// </summary>
        public float SecondMomentY { get { return _secondMomentY; } }

        /// <summary>
        /// Момент первого порядка, относящийся к обеим координатам.
        /// </summary>
        public float FirstMomentXY { get { return _firstMomentXY; } }

        /// <summary>
        /// Длина.
        /// </summary>
        public int Length { get { return (int)_length; } }

        /// <summary>
        /// Ширина.
        /// </summary>
        public int Width { get { return (int)_width; } }

        /// <summary>
        /// Поворот в радианах.
        /// </summary>
        public float RollRadians { get { return _rollRad; } }

        /// <summary>
        /// Положение и размер предполагаемого объекта.
        /// </summary>
        public Rect Rect { get { return _rect; } }

        /// <summary>
        /// Центр предполагаемого объекта.
        /// </summary>
        public Point Center { get { return _center; } }

        #endregion

        #region Методы

        /// <summary>
        /// Конвертация радиан в градусы.
        /// </summary>
        /// <param name="angle">Численное значение угла в радианах.</param>
        /// <returns>Численное значение угла в градусах.</returns>
        public float ToDegrees(float angle)
        {
            // One radian is 180/π degrees, so π gives 180.
            return (float)((180 / Math.PI) * angle);
        }

        /// <summary>
        /// Поиск моментов.
        /// </summary>
        /// <param name="image">Растровое изображение backproject.</param>
        /// <param name="roi">Область поиска объектов.</param>
        public void FindMoments(Image<byte> image, ref Rect roi)
        {
            // The sums below accumulate with +=, so they must start from zero on every call.
            Reset();

            int index = 0;
            // Roi edges are truncated to int, and right and bottom are exclusive. The roi must lie
            // inside the image or the pixel index goes out of range.
            int yMin = (int)roi.Top;
            int yMax = (int)roi.Bottom;
            int xMin = (int)roi.Left;
            int xMax = (int)roi.Right;

            ////Изображение бэкпроекции может содержать захваченный другими объектами фон,
            ////поэтому для верного отсечения области проводим расчёты моментов в заданной backproject'ом области.
            for (int y = yMin; y < yMax; y++)
            {
                for (int x = xMin; x < xMax; x++)
                {
                    // Row-major index into the flat pixel array.
                    index = x + y * image.Width;
                    // Sums are float. Over a large bright area the second-order sums lose low
                    // digits.
                    _zerothMoment += image.Pixels[index];
                    _firstMomentX += image.Pixels[index] * x;
                    _firstMomentY += image.Pixels[index] * y;
                    _secondMomentX += image.Pixels[index] * x * x;
                    _secondMomentY += image.Pixels[index] * y * y;
                    _firstMomentXY += image.Pixels[index] * x * y;
                }
            }

            CalculateParameters(image);
        }

        /// <summary>
        /// Поиск моментов.
        /// </summary>
        /// <param name="image">Растровое изображение backproject.</param>
        public void FindMoments(Image<byte> image)
        {
            Reset();

            // Here index advances with the inner loop over x, one step per pixel.
            int index = 0;

            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    _zerothMoment += image.Pixels[index];
                    _firstMomentX += image.Pixels[index] * x;
                    _firstMomentY += image.Pixels[index] * y;
                    _secondMomentX += image.Pixels[index] * x * x;
                    _secondMomentY += image.Pixels[index] * y * y;
                    _firstMomentXY += image.Pixels[index] * x * y;
                    index++;
                }
            }

            CalculateParameters(image);
        }

        private void CalculateParameters(Image<byte> image)
        {
            // Zero mass would mean dividing by zero. Returning here leaves Rect empty and Center
            // at (0,0).
            if (Math.Abs(_zerothMoment) < float.Epsilon)
            {
                return;
            }

            // Example: mass 10 with first moment X = 250 gives centre X = 25.
            float momentRatio = 1 / _zerothMoment;

            _center.X = _firstMomentX * momentRatio;
            _center.Y = _firstMomentY * momentRatio;

            // a = Σp·x² − M10·cx, which is the mass times the variance in x. b and c give the
            // covariance and the variance in y in the same way.
            float a = _secondMomentX - _firstMomentX * (float)_center.X;
            float b = _firstMomentXY - _firstMomentX * (float)_center.Y;
            float c = _secondMomentY - _firstMomentY * (float)_center.Y;

            // Dividing by the mass turns these into per-pixel variances and covariance.
            float a1 = a * momentRatio;
            float b1 = b * momentRatio;
            float c1 = c * momentRatio;

            //Тут посчитаем поворот объекта
            float d = (float)Math.Sqrt(4 * b1 * b1 + (a1 - c1) * (a1 - c1));
            // Orientation of the principal axis from the covariance, turned by π/2.
            float angle = (float)Math.Atan2(2 * b1, a1 - c1 + d) + (float)(Math.PI / 2);

            float s = (float)Math.Cos(angle);
            float s1 = (float)Math.Sin(angle);

            //Умножение матрицы и вектора в трансформации для получения длины и ширины объекта
            float length = s * s * a + 2 * s * s1 * b + s1 * s1 * c;
            float width = s1 * s1 * a - 2 * s * s1 * b + s * s * c;

            // Four times the square root of the variance along an axis, that is two standard
            // deviations each way. A variance of 25 gives 20.
            _length = (float)Math.Sqrt(length * momentRatio) * 4;
            _width = (float)Math.Sqrt(width * momentRatio) * 4;

            // Keeps length as the longer axis, and swaps cos and sin so each axis still pairs with
            // its direction.
            if (_length < _width)
            {
                float temp = _length;
                _length = _width;
                _width = temp;

                temp = s;
                s = s1;
                s1 = temp;
            }

            _rollRad = angle;

            _rect = new Rect();
            float dx = Math.Abs(_length * s);
            float dy = Math.Abs(_width * s1);
            // Axis-aligned width is the larger of the two projections plus a 2-pixel margin.
            // Length 20 at angle 0 with width 10 gives 22.
            dx = Math.Max(dx, dy) + 2;
            _rect.Width = dx;

            dx = Math.Abs(_length * s1);
            dy = Math.Abs(_width * s);
            dx = Math.Max(dx, dy) + 2;
            _rect.Height = dx;

            // The box is centred on the centroid, so it may reach past the image. Callers clip it.
            _rect.X = _center.X - _rect.Width / 2;
            _rect.Y = _center.Y - _rect.Height / 2;
        }

        /// <summary>
        /// Сброс всех вычисленных значений.
        /// </summary>
        protected void Reset()
        {
            _length = 0;
            _width = 0;
            _rollRad = 0.0f;

            _zerothMoment = 0;
            _firstMomentX = 0;
            _firstMomentY = 0;
            _secondMomentX = 0;
            _secondMomentY = 0;
            _firstMomentXY = 0;
            _rect = Rect.Empty;
            _center = new Point();
        }

        #endregion
    }
}
