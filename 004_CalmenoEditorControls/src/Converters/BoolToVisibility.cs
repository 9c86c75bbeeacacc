/*
 * Converts a nullable bool to a WPF Visibility and back, with Inverse flipping the result in both
 * directions. Null and false become Collapsed and true becomes Visible, so Hidden is never
 * produced.
 */
using System;
using System.Windows;

namespace Calmeno.Editor.Controls.Converters
{
    public class BoolToVisibility : ValueConverterBase<bool?, Visibility>
    {
        public bool Inverse { get; set; }
        protected override Visibility Convert(bool? value)
        {
            Visibility ret = Visibility.Collapsed;
            // Null is treated like false, giving Collapsed before any inversion.
            if (value.HasValue && (bool)value)
            {
                ret = Visibility.Visible;
            }
            else
            {
                ret = Visibility.Collapsed;
            }
            if (Inverse)
            {
                if (ret == Visibility.Collapsed)
                {
                    ret = Visibility.Visible;
                }
                else
                {
                    ret = Visibility.Collapsed;
                }
            }
            return ret;
        }
        protected override bool? ConvertBack(Visibility value)
        {
            bool ret = false;
            // Only Visible counts as true, so Hidden and Collapsed both give false and the result
            // is never null.
            if (value == Visibility.Visible)
            {
                ret = true;
            }
            else
            {
                ret = false;
            }
            if (Inverse)
            {
                ret = !ret;
            }
            return ret;
        }
    }
}
