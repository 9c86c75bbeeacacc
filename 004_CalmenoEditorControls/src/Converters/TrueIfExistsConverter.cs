/*
 * Turns any bound value into true when it is not null and false when it is null; converting back
 * always throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Calmeno.Editor.Controls.Converters
{
    public class TrueIfExistsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value != null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
