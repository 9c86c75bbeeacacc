/*
 * Hidden input: it draws nothing, and rendering only copies the name and value attributes into the
 * node's Name and Value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Browser.HtmlNodes
{
    public class HtmlHiddenField : HtmlInputControl
    {
        public HtmlHiddenField()
        {
            HasValue = true;
        }

        public override System.Windows.UIElement Render()
        {
            foreach (var attr in Attributes)
            {
                ApplyAttribute(attr);
            }
            // Null means no visible element, and HtmlSelect drops null child results.
            return null;
        }
        private void ApplyAttribute(HtmlAttribute attr)
        {
            // When name or value appears more than once, the last one applied wins.
            if (attr.Meta == HtmlMetaAttributes.Name)
            {
                Name = attr.Value;
            }

            if (attr.Meta == HtmlMetaAttributes.Value)
            {
                Value = attr.Value;
            }
        }

    }
}
