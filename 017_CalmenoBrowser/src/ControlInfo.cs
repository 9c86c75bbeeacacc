using System.Collections.Generic;
using System.Windows;

namespace Calmeno.Browser
{
    /// <summary>
    /// A rendered control registered under its node's name, so a form editor can find it by name.
    /// A set keeps its rows in ListControls, each row holding its own controls.
    /// </summary>
    public class ControlInfo
    {
        public ControlInfo()
        {
        }

        public ControlInfo(HtmlNode htmlNode, UIElement htmlControl)
            : this(htmlNode, htmlControl, htmlNode.Name)
        {
        }

        public ControlInfo(HtmlNode htmlNode, UIElement htmlControl, string name)
        {
            HtmlNode = htmlNode;
            HtmlControl = htmlControl;
            Name = name;
        }

        public HtmlNode HtmlNode { get; set; }

        public UIElement HtmlControl { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public List<ControlInfo> ListControls { get; set; }
    }
}
