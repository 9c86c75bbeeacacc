using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Browser.HtmlNodes
{
    /// <summary>
    /// An item of a select: its text in a TextBlock, which is what the combo box item holds.
    /// </summary>
    public class HtmlSelectOption : HtmlNode
    {
        public override UIElement Render()
        {
            return new TextBlock
            {
                Text = string.Concat(this.GetChildrenRecursive().OfType<Inline>().Select(i => i.Text)).Trim()
            };
        }
    }
}
