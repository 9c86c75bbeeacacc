/*
 * Renders a textarea as a wrapping, multi-line TextBox and reports the box's live text as the
 * input value. Render must run before Value is read, because the getter reads the TextBox that
 * Render creates.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calmeno.Browser.HtmlNodes
{
    public class HtmlTextArea : HtmlInputControl
    {
        public string Text { get; set; }

        public HtmlTextArea()
        {
            HasValue = true;
        }

        private TextBox _textBox;

        public override UIElement Render()
        {
            _textBox = new TextBox {AcceptsReturn = true, FontFamily = new FontFamily("Courier New"), HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Visible, TextWrapping = TextWrapping.Wrap, Text = Text};
            _textBox.HorizontalAlignment = HorizontalAlignment.Left;
            _textBox.VerticalAlignment = VerticalAlignment.Top;
            // Attributes are applied after the Text property, so a value attribute overrides Text.
            foreach (var attr in Attributes)
            {
                ApplyTextAreaAttribute(_textBox, attr);
            }

            return _textBox;
        }

        public override string Value
        {
            get
            {
                // Reads the control rather than the stored value, so text the user has typed is
                // returned.
                return _textBox.Text;
            }
            protected set
            {
                base.Value = value;
            }
        }

        private void ApplyTextAreaAttribute(TextBox element, HtmlAttribute attr)
        {
            if (attr.Meta == HtmlMetaAttributes.Value)
            {
                element.Text = attr.Value;
                Value = attr.Value;
            }

            if (attr.Meta == HtmlMetaAttributes.Name)
            {
                Name = attr.Value;
            }

            int rows;
            if (attr.Meta == HtmlMetaAttributes.Rows && int.TryParse(attr.Value, out rows))
            {
                // rows=4 gives 4*14+5 = 61; a non-numeric value leaves the height unset.
                element.Height = rows*14 + 5;
            }

            int cols;
            if (attr.Meta == HtmlMetaAttributes.Cols && int.TryParse(attr.Value, out cols))
            {
                // cols=40 gives 40*7+25 = 305; a non-numeric value leaves the width unset.
                element.Width = cols*7 + 25;
            }
        }
    }
}
