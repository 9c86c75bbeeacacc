/*
 * Three binding converters derived from ValueConverterBase, each overriding Convert and
 * ConvertBack. ObjectToTimeSpan maps null to a zero duration and unboxes anything else, which
 * throws for a non-TimeSpan value. ObjectToBool reports only whether a value is present and cannot
 * convert back. DoubleToUInt32 maps a missing value to 0 in both directions.
 */
using System;

namespace Calmeno.Editor.Controls.Converters
{
    public class ObjectToTimeSpan : ValueConverterBase<object, TimeSpan?>
    {
        protected override TimeSpan? Convert(object value)
        {
            if (value == null)
            {
                // Zero ticks, so a null value shows as an empty duration rather than no value.
                return new TimeSpan?(new TimeSpan(0L));
            }
            return new TimeSpan?(((TimeSpan)value));
        }
        protected override object ConvertBack(TimeSpan? value)
        {
            return value;
        }
    }

    public class ObjectToBool : ValueConverterBase<object, bool>
    {
        protected override bool Convert(object value)
        {
            if (value == null)
            {
                return false;
            }

            return true;
        }
        protected override object ConvertBack(bool value)
        {
            throw new NotImplementedException();
        }
    }

    public class DoubleToUInt32 : ValueConverterBase<double?, uint?>
    {
        protected override uint? Convert(double? value)
        {
            if (value.HasValue)
            {
                // The cast drops the fraction, so 3.9 becomes 3.
                return new uint?((uint)value.Value);
            }
            return new uint?(0U);
        }

        protected override double? ConvertBack(uint? value)
        {
            if (value.HasValue)
            {
                return new double?((double)value.Value);
            }
            // A missing uint becomes 0.0, not null, so the source never receives null from this
            // converter.
            return new double?(0d);
        }
    }

}
