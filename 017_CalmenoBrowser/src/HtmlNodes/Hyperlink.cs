using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Calmeno.Browser.HtmlNodes
{
    /// <summary>
    /// The node for "a": a click raises Submited with the href as the action. An href of
    /// "data::frame=N" goes to a frame, "data::id=N" clicks an active object, any other "data::"
    /// value is a transition, and anything else is a page address.
    /// </summary>
    public class Hyperlink : HtmlNode
    {
        public Hyperlink()
        {
            Type = Calmeno.Utilities.Lazy.Create(() => GetLinkType(Href));
            Target = Calmeno.Utilities.Lazy.Create(() => GetAttributeValue(HtmlMetaAttributes.Target));
        }

        public Calmeno.Utilities.Lazy<HyperlinkType> Type { get; private set; }

        public Calmeno.Utilities.Lazy<string> Target { get; private set; }

        public event EventHandler<FormSubmitedEventArgs> Submited;

        private string Href
        {
            get { return GetAttributeValue(HtmlMetaAttributes.Href) ?? string.Empty; }
        }

        public override UIElement Render()
        {
            var element = base.Render() as FrameworkElement;
            if (element == null)
            {
                return null;
            }

            element.Cursor = Cursors.Hand;
            element.MouseLeftButtonUp += (s, e) =>
            {
                if (Submited != null)
                {
                    Submited(this, new FormSubmitedEventArgs(HttpMethod.Get, Href, string.Empty));
                }
            };
            return element;
        }

        private string GetAttributeValue(HtmlMetaAttribute meta)
        {
            var attr = Attributes.FirstOrDefault(a => a.Meta == meta);
            return attr == null ? null : attr.Value;
        }

        private static HyperlinkType GetLinkType(string href)
        {
            var value = href.ToLower();
            if (value.StartsWith("data::frame="))
            {
                return HyperlinkType.Frame;
            }
            if (value.StartsWith("data::id="))
            {
                return HyperlinkType.ActiveObject;
            }
            if (value.StartsWith("data::"))
            {
                return HyperlinkType.Avs;
            }
            return HyperlinkType.Href;
        }
    }
}
