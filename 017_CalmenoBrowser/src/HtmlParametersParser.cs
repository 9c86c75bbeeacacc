using System.Linq;
using System.Xml.Linq;
using Calmeno.Browser.HtmlNodes;

namespace Calmeno.Browser
{
    /// <summary>
    /// Takes from the element what a node needs before it renders and its attributes do not
    /// carry: a text area's text, the sizes of an xhtml box and a text box.
    /// </summary>
    public static class HtmlParametersParser
    {
        public static void ParseTextAreaParams(ref HtmlTextArea node, XElement xml)
        {
            node.Text = xml.Value;
        }

        /// <summary>
        /// A size that is absent or not a number leaves the node's size as it is.
        /// </summary>
        public static void ParseXHtmlParams(ref HtmlXhtml node, XElement xml)
        {
            node.Width = GetIntValue(xml, "width") ?? node.Width;
            node.Height = GetIntValue(xml, "height") ?? node.Height;
        }

        public static void ParseTextBoxParams(ref HtmlTextBox node, XElement xml)
        {
            node.Width = GetIntValue(xml, "width");
            node.Height = GetIntValue(xml, "height");
        }

        private static int? GetIntValue(XElement xml, string name)
        {
            XAttribute attr = xml.Attributes().FirstOrDefault(a => a.Name.LocalName.ToLower() == name);
            int value;
            if (attr == null || !int.TryParse(attr.Value, out value))
            {
                return null;
            }
            return value;
        }
    }
}
