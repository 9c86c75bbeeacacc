/*
 * Measures the width and height a string would take when drawn left to right with the given font
 * family and size, at normal style, weight and stretch, using the current culture.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Calmeno.Api;

namespace Calmeno.Editor.Api.Implementation
{
    public class StringMeasurer : IStringMeasurer
    {
        public Size MeasureString(string text, double fontSize, FontFamily fontFamily)
        {
            var formattedText = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                                  new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), fontSize, Brushes.Black);
            return new Size(formattedText.Width, formattedText.Height);
        }
    }
}
