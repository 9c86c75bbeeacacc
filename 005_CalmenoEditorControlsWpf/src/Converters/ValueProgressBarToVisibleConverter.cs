/*
 * Turns a float progress value into a visibility for WPF bindings: values from 0 to 1 inclusive
 * show the element, and anything else collapses it.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Calmeno.Editor.Controls.Wpf.Converters
{
    public class ValueProgressBarToVisibleConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing needs a boxed float, so a boxed double, an int or null throws here instead
            // of converting.
            var progress = (float)value;
            if(progress >= 0 && progress <= 1)
            {
                // For example, 0.5 gives Visible, while -1 or 1.2 gives Collapsed.
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
