/*
 * Converts a nullable TimeSpan to its length in milliseconds as a nullable double and back. For
 * example, 1.5 seconds becomes 1500.0.
 */
using System;
using System.Runtime.CompilerServices;

namespace Calmeno.Editor.Controls.Converters
{
    public class TimeSpanToDouble : ValueConverterBase<TimeSpan?, double?>
    {
        protected override double? Convert(TimeSpan? value)
        {
            // Null never passes through: it becomes 0.0 here and a zero TimeSpan in ConvertBack.
            if (value != null)
                return value.Value.TotalMilliseconds;
            else
                return 0.0;
        }

        protected override TimeSpan? ConvertBack(double? value)
        {
            if (value != null)
                return TimeSpan.FromMilliseconds((double)value);
            else
                return TimeSpan.FromSeconds(0);
        }
    }
}
