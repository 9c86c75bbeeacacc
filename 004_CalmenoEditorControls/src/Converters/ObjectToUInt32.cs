/*
 * Converts a boxed UInt32 to a nullable UInt32 and back: null becomes 0, and ConvertBack returns
 * the value boxed, unchanged.
 */
using System;

namespace Calmeno.Editor.Controls.Converters
{
    public class ObjectToUInt32: ValueConverterBase<object, Nullable<UInt32>>
    {
        protected override UInt32? Convert(object value)
        {
            if (value == null)
            {
                return 0;
            }

            return (UInt32)value;
        }

        protected override object ConvertBack(UInt32? value)
        {
            return value;
        }
    }
}
