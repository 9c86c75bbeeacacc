namespace Calmeno.AutoTracking
{
    using System;
    using System.Windows.Media;
    using System.Runtime.InteropServices;

    // http://stackoverflow.com/questions/1939251/stack-overflow-exception
    // http://stackoverflow.com/questions/4954778/equivalent-of-c-union-in-c-sharp
    /// <summary>
    /// Представляет собой структуру, в которой в одном блоке памяти можно выделить до трёх различных цветовых компонентов.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct UnionColor
    {
        /// <summary>
        /// Explicit layout puts the RGB, HSV and YUV names on the same three bytes. Writing one
        /// name changes the others, alpha is at byte 3 and the type at byte 4.
        /// </summary>
        [FieldOffset(0)]
        public byte R;
        [FieldOffset(1)]
        public byte G;
        [FieldOffset(2)]
        public byte B;

        [FieldOffset(0)]
        public byte H;
        [FieldOffset(1)]
        public byte S;
        [FieldOffset(2)]
        public byte V;

        [FieldOffset(0)]
        public byte Y;
        [FieldOffset(1)]
        public byte U;

        [FieldOffset(3)]
        public byte A;

        [FieldOffset(4)]
        private ColorType _type;

        /// <summary>
        /// Получение значения перечислимой константы, определяющей цветовое пространство структуры.
        /// </summary>
        public ColorType Type { get { return this._type; } }

        /// <summary>
        /// Конструктор структуры с установкой разделения представления цвета на до трёх компонентов.
        /// </summary>
        /// <param name="type">Тип цветового пространства представления цвета.</param>
        /// <param name="argbPackedValue">Цвет в запакованном формате ARGB.</param>
        public UnionColor(ColorType type, int argbPackedValue)
        {
            this._type = type;

            this.A = (byte)((argbPackedValue >> 24) & 0xFF);
            // These chained assignments write the same byte three times, since the names share one
            // offset.
            this.R = this.H = this.Y = (byte)((argbPackedValue >> 16) & 0xFF);
            this.G = this.S = this.U = (byte)((argbPackedValue >> 8) & 0xFF);
            this.B = this.V = (byte)(argbPackedValue & 0xFF);

            // Conversion overwrites the shared bytes, so after HSV the R, G and B names read hue,
            // saturation and value.
            switch (this._type)
            {
                case ColorType.HSV:
                    this.ConvertToHsv();
                    break;

                case ColorType.YUV:
                    this.ConvertToYuv();
                    break;

                case ColorType.RGB:
                    break;

                default:
                    // Any other colour type throws.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Конструктор структуры с установкой разделения представления цвета на до трёх компонентов.
        /// </summary>
        /// <param name="type">Тип цветового пространства представления цвета.</param>
        /// <param name="argbValue">Цвет.</param>
        public UnionColor(ColorType type, Color argbValue)
        {
            this._type = type;

            this.A = argbValue.A;
            this.R = this.H = this.Y = argbValue.R;
            this.G = this.S = this.U = argbValue.G;
            this.B = this.V = argbValue.B;

            switch (this._type)
            {
                case ColorType.HSV:
                    this.ConvertToHsv();
                    break;

                case ColorType.YUV:
                    this.ConvertToYuv();
                    break;

                case ColorType.RGB:
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        private void ConvertToHsv()
        {
            var min = (float)Math.Min(R, Math.Min(G, B));
            float max = Math.Max(R, Math.Max(G, B));

            var diff = max - min;

            float degreesPerUnit, hue, s;

            // l is max/255 and is stored as V. Black gives saturation 0.
            var l = max / 255;
            if (l == 0)
            {
                s = 0;
            }
            else
            {
                s = diff / max;
            }

            if (diff == 0)
            {
                degreesPerUnit = 0;
            }
            else
            {
                // hue = sector base + degreesPerUnit × channel difference. Grey gives
                // degreesPerUnit = 0.
                degreesPerUnit = 60 / diff;
            }

            // Test order settles ties for max. Pure red gives hue 0, and pure green gives
            // 120/360×255 = 85.
            if (max == R && G < B)
            {
                hue = 360 + degreesPerUnit * (G - B);
                hue /= 360;
            }
            else if (max == R && G >= B)
            {
                hue = degreesPerUnit * (G - B);
                hue /= 360;
            }
            else if (max == G)
            {
                hue = 120 + degreesPerUnit * (B - R);
                hue /= 360;
            }
            else if (max == B)
            {
                hue = 240 + degreesPerUnit * (R - G);
                hue /= 360;
            }
            else
            {
                hue = 0;
            }

            this.H = (byte)(hue * 255);
            this.S = (byte)(s * 255);
            this.V = (byte)(l * 255);
        }

        private void ConvertToYuv()
        {
            // BT.601 weights. Before scaling, U can be negative down to about −0.436 and V down to
            // about −0.615, so each is shifted by its bound and scaled to 0 - 255.
            var y = (0.299f * (this.R / 255f)) + (0.587f * (this.G / 255f)) + (0.114f * (this.B / 255f));
            var u = (-0.14713f * (this.R / 255f)) - (0.28886f * (this.G / 255f)) + (0.436f * (this.B / 255f));
            var v = (0.615f * (this.R / 255f)) - (0.51499f * (this.G / 255f)) - (0.10001f * (this.B / 255f));

            this.Y = (byte)(y * 255);
            this.U = (byte)((u + 0.436f) / 0.872f * 255);
            this.V = (byte)((v + 0.615f) / 1.23f * 255);
        }
    }
}
