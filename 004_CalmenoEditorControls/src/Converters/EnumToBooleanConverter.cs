/*
 * Maps a bound enum value to true when it equals the converter parameter, and a true result back
 * to that parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Calmeno.Editor.Controls.Converters
{
    public class EnumToBooleanConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An unchecked value leaves the source unchanged.
            if (value.Equals(false))
                return Binding.DoNothing;

            return parameter;
        }

        #endregion
    }
}
