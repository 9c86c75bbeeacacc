/*
 * HtmlBreaker renders an empty UIBreaker. HtmlParagrapgh renders one that stores in InnerControls
 * the StackPanel from the base HtmlNode.Render, when it returns one. The panel is only kept in
 * that property and is not set as the control's content.
 */
using System.Windows.Controls;

namespace Calmeno.Browser.HtmlNodes
{
    public class UIBreaker : UserControl
    {
        public StackPanel InnerControls { get; set; }
    }

    public class HtmlBreaker : HtmlNode
    {
        public override System.Windows.UIElement Render()
        {
            return new UIBreaker();
        }
    }

    public class HtmlParagrapgh : HtmlNode
    {
        public override System.Windows.UIElement Render()
        {
            var element = new UIBreaker();
            var sp = base.Render() as StackPanel;
            if (sp != null)
            {
                element.InnerControls = sp;
            }

            return element;
        }
    }
}
