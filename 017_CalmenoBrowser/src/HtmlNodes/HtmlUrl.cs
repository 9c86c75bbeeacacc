/*
 * Renders a node as a left-aligned TextBox. A name attribute names both the node and the box and
 * registers the box in HtmlTextBlock's shared control list, and other attributes are ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Browser.HtmlNodes
{
    public class HtmlUrl : HtmlNode
    {
        public HtmlUrl()
        {
        }

        public override UIElement Render()
        {
            var element = new TextBox
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Bottom
            };
            foreach (var attr in this.Attributes)
            {
                ApplyAttributes(element, attr);
            }
            return element;
        }

        private void ApplyAttributes(TextBox element, HtmlAttribute attr)
        {
            if (attr.Meta == HtmlMetaAttributes.Name)
            {
                Name = attr.Value;
                element.Name = attr.Value;
                // Registration is skipped when ListControls is null, and each render with a name
                // adds a new entry.
                HtmlTextBlockService.AddControlInfo(new ControlInfo(this, element, Name));
            }
        }
    }
}
