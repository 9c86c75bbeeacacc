/*
 * Renders an ordered list as a vertical StackPanel of rows, each a horizontal StackPanel with a
 * number TextBlock beside the rendered child.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Calmeno.Browser.HtmlNodes
{
    public class HtmlOrderedList : HtmlNode
    {
        public override UIElement Render()
        {
            if (Children == null) return null;

            // Children that render to null are dropped before numbering, so numbers stay
            // consecutive: if the second of three children yields null, the others are labelled
            // "1. " and "2. ".
            var children = 
                Children
                    .Select(c => c.Render())
                        .Where(c => c != null)
                            .ToList();

            // An empty result renders nothing rather than an empty panel.
            if (!children.Any()) return null;

            var panel = new StackPanel();

            var items = children.Select(
                (c, i) => new StackPanel
                    {
                        Children =
                            {
                                new TextBlock
                                {
                                    Text = (i + 1) + ". "
                                },
                                c
                            },
                        Orientation = Orientation.Horizontal
                    })
                    .ToList();

            foreach(var item in items)
            {
                panel.Children.Add(item);
            }

            return panel;
        }
    }


}
