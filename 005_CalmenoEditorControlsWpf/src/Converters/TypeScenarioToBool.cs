/*
 * Maps a scenario type string to a bool for WPF bindings: "Automatic" gives false, and any other
 * string, including null, gives true. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Calmeno.Editor.Controls.Wpf.Converters
{
    public class TypeScenarioToBool : IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            // A value that is not a string throws InvalidCastException here.
            var type = (String)value;

            if (type == "Automatic")
            {
                return false;
            }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
