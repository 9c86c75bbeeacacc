/*
 * One-way binding converter that turns a link string into a BitmapImage. A null or empty string
 * yields no image.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Calmeno.Editor.Controls.Converters
{
    public class LinkToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                var str = (string)value;
                // A non-empty string that is not an absolute URI makes the Uri constructor throw a
                // UriFormatException.
                if (str != "")
                    return new BitmapImage(new Uri((string)value));
                else
                    return null;
            }
            else
                return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back is not supported, so bindings using this converter must be one-way.
            throw new NotImplementedException();
        }
    }
}
