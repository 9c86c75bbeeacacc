using System;
using System.Globalization;
using System.Windows.Controls;

namespace Calmeno.Editor.Controls.Wpf
{
    // Класс является потомком ValidationRule потомка DependencyObject. 
    // Используется для ограничения вводимых данных в WPF-форму
    public class RuleBase : ValidationRule
    {
        #region Поля

        // Признак ограничения вводимых данных.
        private uint max = UInt32.MaxValue;

        // Минимальное допустимое значение поля.
        private uint min;
        #endregion;

        #region Сеттеры и геттеры

        // Максимально допустимое значение поля
        public uint Max
        {
            // Defaults to UInt32.MaxValue, so no upper limit applies unless one is set.
            get { return max; }
            set { max = value; }
        }

        // Минимальное допустимое значение поля
        public uint Min
        {
            get { return min; }
            set { min = value; }
        }
        #endregion;
        #region Методы

        // Метод обратного вызова, отвечает за валидацию данных
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Empty input counts as 0, so it passes only when Min is 0.
            uint count = 0;
            try
            {
                // value must be a non-null string; any other type throws here.
                if (((string)value).Length > 0)
                {
                    count = UInt32.Parse((String)value, NumberStyles.Integer, cultureInfo);
                }
            }
            catch (OverflowException)
            {
                // Negative numbers such as "-5" and numbers above UInt32.MaxValue overflow and get
                // the same message as non-digits.
                return new ValidationResult(false, "Недопустимые символы");
            }
            catch (FormatException)
            {
                return new ValidationResult(false, "Недопустимые символы");
            }
            // Проверяем, попадает ли вводимое значение в допустимый диапозон.
            if (count < Min || count > Max)
            {
                // Both bounds are inclusive: with Min 1 and Max 10, both 1 and 10 pass.
                return new ValidationResult(false, "Вне Диапозона от " + Min + " до " + Max + ".");
            }

            return new ValidationResult(true, null);
        }
        #endregion;
    }
}
