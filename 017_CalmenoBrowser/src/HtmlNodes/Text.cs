/*
 * Renders a text node as a wrapping TextBlock built from its Inline children, skipping all other
 * children, and registers the block with HtmlTextBlockService.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;

namespace Calmeno.Browser.HtmlNodes
{
	public class Text : HtmlNode
	{
		public override System.Windows.UIElement Render()
		{
			var text = new TextBlock {TextWrapping = TextWrapping.Wrap};
			foreach (var child in Children.OfType<Inline>())
			{
				text.Inlines.Add(child.RenderInline());
			}

			HtmlTextBlockService.AddControlInfo(new ControlInfo(this, text));
			return text;
		}
	}
}
