using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Calmeno.Browser.HtmlNodes;

namespace Calmeno.Browser
{
    /// <summary>
    /// A node of the parsed page. A plain node (body, li, an unknown tag) lays out its children.
    /// </summary>
    public class HtmlNode
    {
        public HtmlNode()
        {
            Attributes = HtmlAttributeCollection.Empty;
            Children = new List<HtmlNode>();
            Name = string.Empty;
        }

        public HtmlAttributeCollection Attributes { get; set; }

        public List<HtmlNode> Children { get; set; }

        public string Name { get; protected set; }

        /// <summary>
        /// Lays the rendered children out in lines, top to bottom. A UIBreaker ends the line; its
        /// InnerControls, if any, stand as a block of their own. Gives null when no child renders.
        /// </summary>
        public virtual UIElement Render()
        {
            if (Children == null)
            {
                return null;
            }

            var visualChildren = Children.Select(c => c.Render()).Where(c => c != null).ToList();
            if (!visualChildren.Any())
            {
                return null;
            }

            var panel = new StackPanel();
            var line = new List<UIElement>();
            foreach (var child in visualChildren)
            {
                var breaker = child as UIBreaker;
                if (breaker == null)
                {
                    line.Add(child);
                    continue;
                }
                AddLine(panel, line);
                line.Clear();
                if (breaker.InnerControls != null)
                {
                    panel.Children.Add(breaker.InnerControls);
                }
            }
            AddLine(panel, line);
            return panel;
        }

        /// <summary>
        /// A line of one element goes in directly, so a long text wraps at the panel's width.
        /// </summary>
        private static void AddLine(Panel panel, List<UIElement> line)
        {
            if (line.Count == 1)
            {
                panel.Children.Add(line[0]);
                return;
            }

            if (line.Count > 1)
            {
                var wrapPanel = new WrapPanel();
                foreach (var element in line)
                {
                    wrapPanel.Children.Add(element);
                }
                panel.Children.Add(wrapPanel);
            }
        }
    }
}
