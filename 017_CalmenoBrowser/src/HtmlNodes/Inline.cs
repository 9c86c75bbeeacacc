using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Calmeno.Browser.HtmlNodes
{
    /// <summary>
    /// A run of text, or a styling tag (b, i, u, font) whose style the parser folds into the text
    /// beneath it. Text renders the runs together in one TextBlock.
    /// </summary>
    public class Inline : HtmlNode
    {
        /// <summary>
        /// Pixel sizes of the HTML font sizes 1 to 7.
        /// </summary>
        private static readonly double[] FontSizes = { 10, 13, 16, 18, 24, 32, 48 };

        public string Text { get; set; }

        public System.Windows.Documents.Inline RenderInline()
        {
            var run = new Run(Text);
            foreach (var attr in Attributes)
            {
                ApplyAttribute(run, attr);
            }
            return run;
        }

        private static void ApplyAttribute(Run run, HtmlAttribute attr)
        {
            if (attr.Meta == HtmlMetaAttributes.Bold && attr.Value == "1")
            {
                run.FontWeight = FontWeights.Bold;
            }

            if (attr.Meta == HtmlMetaAttributes.Italic && attr.Value == "1")
            {
                run.FontStyle = FontStyles.Italic;
            }

            if (attr.Meta == HtmlMetaAttributes.Underline && attr.Value == "1")
            {
                run.TextDecorations = TextDecorations.Underline;
            }

            if (attr.Meta == HtmlMetaAttributes.Color)
            {
                Color? color = Parse.Color(attr.Value);
                if (color.HasValue)
                {
                    run.Foreground = new SolidColorBrush(color.Value);
                }
            }

            // size="1" to size="7" as in HTML; a size out of that range takes the nearest.
            if (attr.Meta == HtmlMetaAttributes.Size)
            {
                int size = Parse.Int(attr.Value, 3);
                run.FontSize = FontSizes[System.Math.Max(1, System.Math.Min(size, 7)) - 1];
            }
        }
    }
}
