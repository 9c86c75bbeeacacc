/*
 * Measures the on-screen size of a string by laying it out as WPF FormattedText in the given font
 * family and size, with normal style, weight and stretch, left to right, in the current culture.
 */
using System.Windows;
using System.Windows.Media;
using Calmeno.Api;

namespace Calmeno.Editor.Api.Implementation
{
  /// <summary>
  /// Реализация провайдера измерения длины строки
  /// </summary>
  public class StringMeasurer : IStringMeasurer
  {
    #region IStringMeasurer Members

    /// <summary>
    /// Измерение размеров строки
    /// </summary>
    public Size MeasureString(string text, double fontSize, FontFamily fontFamily)
    {
      // The brush only satisfies the constructor and does not change the measured size.
      FormattedText formattedText = new FormattedText(
        text
        , System.Globalization.CultureInfo.CurrentCulture
        , FlowDirection.LeftToRight
        , new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal)
        , fontSize
        , new SolidColorBrush(Colors.Black));

      return new Size(formattedText.Width, formattedText.Height);
    }

    #endregion
  }
}
