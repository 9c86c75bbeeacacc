/*
 * Negates a bool in both directions, so ConvertBack undoes Convert exactly.
 */
namespace Calmeno.Editor.Controls.Converters
{
    public class BoolToInvertBoolConverter : ValueConverterBase<bool, bool>
    {
        protected override bool Convert(bool value)
        {
            return !value;
        }

        protected override bool ConvertBack(bool value)
        {
            return !value;
        }
    }
}
