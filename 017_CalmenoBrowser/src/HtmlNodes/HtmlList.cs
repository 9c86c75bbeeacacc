/*
 * Renders a ul element as a vertical stack in which each child that produces a visual sits in a
 * horizontal row after a small black round bullet. Children that render to null are dropped, and
 * the list itself renders to null when nothing remains, so an empty list takes no space.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Calmeno.Browser.HtmlNodes
{
    public class HtmlList : HtmlNode
    {
        public override UIElement Render()
        {
            if (Children == null)
            {
                return null;
            }

            // Render is called once per child here and the resulting elements are reused below, so
            // each child element gets a single visual parent.
            var visualChildren = Children.Select(c => c.Render()).Where(c => c != null).ToList();
            if (!visualChildren.Any())
            {
                return null;
            }

            var panel = new StackPanel();

            // Each row holds a 5 by 5 ellipse with a margin of 3 on every side, so the bullet
            // occupies an 11 by 11 area before the item.
            var listItems = visualChildren.Select(c => new StackPanel
                                                           {
                                                               Children =
                                                                   {
                                                                       (new Ellipse
                                                                            {
                                                                                Fill = new SolidColorBrush(Colors.Black),
                                                                                Height = 5.0,
                                                                                Width = 5.0,
                                                                                Margin = new Thickness(3.0)
                                                                            }),
                                                                       c
                                                                   },
                                                               Orientation = Orientation.Horizontal
                                                           })
                .ToList();

            foreach (var child in listItems)
            {
                panel.Children.Add(child);
            }
            return panel;
        }
    }
}
