/*
 * Binding converter that maps a ContentLinkType value to its int value and back, using plain casts
 * in both directions.
 */
using System;
using System.Windows.Data;

namespace Calmeno.Editor.Controls.Converters
{
    public class ContentLinkTypeToInt :  IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing a boxed enum to int works only when the enum's underlying type is int; a
            // null value throws.
            return (int)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (Calmeno.Editor.ViewModel.ContentLinkType)value;
        }
    }
}
