using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Calmeno.Browser.HtmlNodes
{
    /// <summary>
    /// Base of table, row and cell: reads their attributes. An attribute that is absent gives
    /// null (default(T) from GetAttribute).
    /// </summary>
    public class HtmlTableNode : HtmlNode
    {
        public virtual Color? BorderColor
        {
            get { return GetAttribute(HtmlMetaAttributes.BorderColor, Parse.Color); }
        }

        public virtual int? BorderWidth
        {
            get { return GetIntAttribute(HtmlMetaAttributes.BorderWidth); }
        }

        public Color? BackgroundColor
        {
            get { return GetAttribute(HtmlMetaAttributes.BackgroundColor, Parse.Color); }
        }

        public GridLength? Width
        {
            get { return GetAttribute(HtmlMetaAttributes.Width, Parse.Length); }
        }

        public GridLength? Height
        {
            get { return GetAttribute(HtmlMetaAttributes.Height, Parse.Length); }
        }

        /// <summary>
        /// Text that is not a number gives null too.
        /// </summary>
        protected int? GetIntAttribute(HtmlMetaAttribute meta)
        {
            return GetAttribute(meta, value =>
            {
                int result;
                return int.TryParse(value, out result) ? result : (int?)null;
            });
        }

        protected T GetAttribute<T>(HtmlMetaAttribute meta, Func<string, T> parse)
        {
            var attr = Attributes.FirstOrDefault(a => a.Meta == meta);
            return attr == null ? default(T) : parse(attr.Value);
        }

        /// <summary>
        /// Runs process on the attribute's value; does nothing when the attribute is absent.
        /// </summary>
        protected void ProcessAttribute(HtmlMetaAttribute meta, Action<string> process)
        {
            var attr = Attributes.FirstOrDefault(a => a.Meta == meta);
            if (attr != null)
            {
                process(attr.Value);
            }
        }
    }
}
