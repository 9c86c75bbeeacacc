/*
 * Renders an xhtml element as a multi-line, wrapping, scrollable TextBox whose size comes from
 * Width and Height, which the parser fills from the element before rendering. A value attribute
 * sets the initial text and a name attribute registers the box with HtmlTextBlockService.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Browser.HtmlNodes
{
    public class HtmlXhtml : HtmlNode
    {
        private int _height;
        private int _width;
        private TextBox _textBox;

        public string Value
        {
            get; protected set;
        }

        public int Height 
        { 
            get 
            { 
                return _height; 
            } 
            set 
            { 
                _height = value; 
            } 
        }

        public int Width 
        {
            get 
            { 
                return _width;
            } 
            set 
            { 
                _width = value; 
            } 
        }

        public override UIElement Render()
        {
            // Width and Height are applied as both fixed and maximum size, so the box neither
            // grows with its text nor stretches with its container and scroll bars appear instead;
            // a Width or Height left at 0 gives a box of zero size.
            _textBox = new TextBox
                           {
                               HorizontalAlignment = HorizontalAlignment.Left,
                               VerticalAlignment = VerticalAlignment.Bottom,
                               TextWrapping = TextWrapping.Wrap,
                               AcceptsReturn = true,
                               VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                               HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                               MaxWidth = this.Width,
                               MaxHeight = this.Height,
                               Width = this.Width,
                               Height = this.Height
                           };

            foreach (var attr in Attributes)
            {
                ApplyTextBoxAttribute(_textBox, attr);
            }

            return _textBox;
        }

        private void ApplyTextBoxAttribute(TextBox element, HtmlAttribute attr)
        {
            if (attr.Meta == HtmlMetaAttributes.Value)
            {
                element.Text = attr.Value;
                // Value keeps the attribute's text; edits typed into the box change only
                // element.Text.
                Value = attr.Value;
            }
            if (attr.Meta == HtmlMetaAttributes.Name)
            {
                Name = attr.Value;
                // _textBox is assigned before the attribute loop, so the registered info holds the
                // live control.
                HtmlTextBlockService.AddControlInfo(new ControlInfo(this, _textBox, Name));
            }
        }        
    }
}
