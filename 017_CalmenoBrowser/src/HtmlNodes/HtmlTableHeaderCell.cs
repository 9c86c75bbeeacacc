/*
 * Renders a header cell as a table cell whose content is centered and whose descendants are all
 * marked bold.
 */
using System.Windows;

namespace Calmeno.Browser.HtmlNodes
{
    public class HtmlTableHeaderCell : HtmlTableCell
    {
        public override UIElement Render()
        {
            // The attributes are added before base.Render, because the cell reads its alignment
            // from attributes during Render.
            Attributes = Attributes.Combine(new HtmlAttributeCollection(new[]
                {
                    new HtmlAttribute(HtmlMetaAttributes.HorizontalAlign, "center"),
                    new HtmlAttribute(HtmlMetaAttributes.VerticalAlign, "middle")
                }));
            SetBoldAttrToSubChildren(this);
            return base.Render();
        }
        private void SetBoldAttrToSubChildren(HtmlNode node)
        {
            foreach (var child in node.Children)
            {
                // Every descendant, not only direct children, gets the bold attribute.
                child.Attributes = child.Attributes.Combine(new HtmlAttributeCollection(new[]{new HtmlAttribute(HtmlMetaAttributes.Bold, "1")}));
                if(child.Children != null && child.Children.Count > 0)
                    SetBoldAttrToSubChildren(child);
            }
        }
    }
}
