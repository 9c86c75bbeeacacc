/*
 * Typed base for WPF value converters, plus a converter that turns null into Visible and any other
 * value into Collapsed. The base casts the incoming value to F or T and passes it to the subclass,
 * ignoring target type, parameter and culture.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Calmeno.Editor.Controls.Converters
{
    public abstract class ValueConverterBase<F, T> : IValueConverter
    {
        #region .  Interface Implementation  .

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value of the wrong type throws InvalidCastException here and never reaches
            // Convert.
            return (this.Convert((F)value));
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (this.ConvertBack((T)value));
        }

        #endregion
        #region .  Abstract Methods  .

        protected abstract T Convert(F value);
        protected abstract F ConvertBack(T value);

        #endregion
    }

    /// <summary>
    /// Значение не задано - метка отображается, значение задано - метка скрыта
    /// </summary>
    public class ObjectToInvertVisibility : ValueConverterBase<object, Visibility>
    {
        protected override Visibility Convert(object value)
        {
            if (value == null)
                return (Visibility.Visible);
            else
                return (Visibility.Collapsed);
        }

        protected override object ConvertBack(Visibility value)
        {
            throw new NotSupportedException();
        }
    }
}
