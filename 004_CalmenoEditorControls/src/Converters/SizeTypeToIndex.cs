using Calmeno.Editor.ViewModel;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Calmeno.Editor.Controls.Converters
{
    /// <summary>
    /// Maps VisualObjectSizeType to a selector index: Pixel is 0 and Percent is 1. Any
    /// other size type becomes 0.
    /// </summary>
    public class SizeTypeToIndex : IValueConverter
    {
        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch((VisualObjectSizeType)value)
            {
                case VisualObjectSizeType.Pixel:
                    return 0;
                case VisualObjectSizeType.Percent:
                    return 1;
                default:
                    return 0;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int. Any index other than 0 or 1, such as -1, maps back to
            // Pixel.
            switch ((int)value)
            {
                case 0:
                    return VisualObjectSizeType.Pixel;
                case 1:
                    return VisualObjectSizeType.Percent;
                default:
                    return VisualObjectSizeType.Pixel;
            }
        }

        #endregion
    }
}
