/*
 * Turns an XML element tree into an HtmlNode tree in three passes that must run in order. The
 * first builds one node per element or text node, giving each node its own, its tag's implicit and
 * its parent's inheritable attributes. The second removes inline formatting nodes, pushing their
 * attributes down onto the text pieces they contain, and the third wraps each run of adjacent text
 * pieces in a Text node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;
using Calmeno.Browser.HtmlNodes;

namespace Calmeno.Browser
{
    public class HtmlParser
    {
        private XElement _root;

        public HtmlParser(XElement root)
        {
            _root = root;
        }

        public HtmlNode GetRootNode()
        {
            HtmlNode root = ParseNode(_root, HtmlAttributeCollection.Empty);
            // FlattenInlines yields the root itself unless the root is an inline element, so First
            // normally takes the processed root before CombineInlines groups its child runs.
            HtmlNode flattened = FlattenInlines(root, HtmlAttributeCollection.Empty).First();
            return CombineInlines(flattened);
        }

        private static HtmlNode ParseNode(XNode xml, HtmlAttributeCollection parentAttributes)
        {
            // Text nodes become Inline leaves with line breaks removed and whitespace collapsed.
            if (xml is XText)
                return new Inline {Text = GetInlineText(((XText)xml).Value)};

            var xmlElement = xml as XElement;

            if (xmlElement != null)
            {
                HtmlAttributeCollection implicitAttrs = ImplicitAttributes(xmlElement);
                // Merged in the order explicit, implicit, then the parent's inheritable set, so a
                // b element gets bold from ImplicitAttributes unless the element states its own.
                HtmlAttributeCollection attributes = ParseAttributes(xmlElement).Combine(implicitAttrs).Combine(parentAttributes.Inherite());
                HtmlNode n = CreateNode(xmlElement);
                n.Attributes = attributes;
                n.Children =
                    xmlElement.Nodes()
                        .Select(delegate (XNode node)
                        {
                            // Children receive this element's merged attributes as their parent
                            // set. Comments and other node kinds come back as null and stay in the
                            // list until FlattenInlines drops them.
                            return ParseNode(node, attributes);
                        })
                        .ToList();
                
                return n;
            }

            return null;
        }

        private static HtmlNode CombineInlines(HtmlNode node)
        {
            node.Children = CombineInlines(node.Children).ToList();
            return node;
        }

        /// <summary>
        /// Groups runs of consecutive Inline nodes into Text nodes and recurses into every other
        /// node. Example: children [Inline "a", Inline "b", img, Inline "c"] become [Text{a, b},
        /// img, Text{c}].
        /// </summary>
        private static IEnumerable<HtmlNode> CombineInlines(IEnumerable<HtmlNode> nodes)
        {
            var list = new List<HtmlNode>();
            foreach (HtmlNode item in nodes)
            {
                Inline inline = item as Inline;
                if (inline != null)
                {
                    list.Add(inline);
                    continue;
                }
                if (list.Count > 0)
                {
                   // The run is copied before list is cleared, since the Text node would otherwise
                   // share the list that is emptied and refilled.
                   yield return new Browser.HtmlNodes.Text {Children = list.ToArray().ToList()};
                   list.Clear();
                }
                item.Children = CombineInlines(item.Children).ToList();
                yield return item;
            }

            // A trailing run has no later node to flush it, so it is emitted here.
            if (list.Count > 0)
            {
                yield return new Browser.HtmlNodes.Text { Children = list.ToArray().ToList() };
            }
        }

        /// <summary>
        /// Replaces every Inline node by the flat sequence of text pieces it contains, each
        /// carrying its own attributes merged with those of all enclosing inlines; non-inline nodes
        /// keep their place and have their children flattened. Example:
        /// &lt;b&gt;x&lt;i&gt;y&lt;/i&gt;&lt;/b&gt; yields "x" with the bold set and "y" with bold
        /// and italic, and the b and i nodes disappear.
        /// </summary>
        private static IEnumerable<HtmlNode> FlattenInlines(HtmlNode node, HtmlAttributeCollection parentAttributes)
        {
            // Null entries left by ParseNode for comments and similar nodes yield nothing, which
            // removes them.
            if (node == null)
            {
                yield break;
            }

            var inline = node as Inline;
            if (inline != null)
            {
                if (!String.IsNullOrEmpty(inline.Text))
                {
                    yield return new Inline
                                     {
                                         Text = inline.Text, 
                                         Attributes = inline.Attributes.Combine(parentAttributes)
                                     };
                }
                if (inline.Children == null)
                {
                    yield break;
                }
                // Non-inline children of an inline, such as an img inside a b, come out as
                // siblings of the text pieces at the inline's level.
                foreach (HtmlNode child in inline.Children.SelectMany<HtmlNode, HtmlNode>(i => FlattenInlines(i, inline.Attributes.Combine(parentAttributes))))
                {
                    yield return child;
                }
            }
            else
            {
                node.Children =
                    node.Children.SelectMany(n => FlattenInlines(n, node.Attributes.Combine(parentAttributes)))
                        .ToList();

                yield return node;
            }
        }

        private static string GetInlineText(string text)
        {
            // Line breaks are deleted rather than replaced, then whitespace runs become one space:
            // "a \r\n  b" gives "a b", while "a\nb" gives "ab".
            text = text.Replace("\n", "").Replace("\r", "");
            return Regex.Replace(text, @"\s+", " ");
        }

        private static HtmlNode CreateNode(XElement xml)
        {
            // Element names map to node types; li and any unrecognised tag become a plain
            // HtmlNode, and the formatting tags become Inline so FlattenInlines dissolves them.
            string tag = xml.Tag();
            switch (tag)
            {
                case "frame":
                    return new HtmlFrame();
                case "set":
                    return new HtmlSet();
                case "url":
                    return new HtmlUrl();
                case "table":
                    return new HtmlTable();
                case "tr":
                    return new HtmlTableRow();
                case "td":
                    return new HtmlTableCell();
                case "th":
                    return new HtmlTableHeaderCell();
                case "a":
                    return new Hyperlink();
                case "img":
                    return new Image();
                case "ul":
                    return new HtmlList();
                case "ol":
                    return new HtmlOrderedList();
                case "li":
                    return new HtmlNode();
                case "font":
                case "i":
                case "em":
                case "b":
                case "strong":
                case "u":
                    return new Inline();
                case "br":
                    return new HtmlBreaker();
                case "p":
                    return new HtmlParagrapgh();
                case "input":
                    return CreateInput(xml);
                case "form":
                    return new HtmlForm();
                case "select":
                    return new HtmlSelect();
                case "option":
                    return new HtmlSelectOption();
                case "textarea":
                    var textArea = new HtmlTextArea();
                    // textarea and xhtml read extra parameters from the element while it is still
                    // available as XML.
                    HtmlParametersParser.ParseTextAreaParams(ref textArea, xml);
                    return textArea;
                case "xhtml":
                    var xhtml = new HtmlXhtml();
                    HtmlParametersParser.ParseXHtmlParams(ref xhtml, xml);
                    return xhtml;
                default:
                    return new HtmlNode();
            }
        }

        /// <summary>
        /// An input without a type attribute is a text box, as in HTML. Unknown types fall back to
        /// a plain HtmlNode, so the input is not shown as a control.
        /// </summary>
        private static HtmlNode CreateInput(XElement xml)
        {
            // The type attribute is found by local name regardless of case, and its value is
            // lowercased, so TYPE="Submit" still yields a SubmitButton.
            XAttribute typeAttr = xml.Attributes().FirstOrDefault(attr => attr.Name.LocalName.ToLower() == "type");
            switch (typeAttr == null ? "text" : typeAttr.Value.ToLower())
            {
                case "submit":
                    return new SubmitButton() ;
                case "text":
                    var textBox = new HtmlTextBox();
                    HtmlParametersParser.ParseTextBoxParams(ref textBox, xml);
                    return textBox;
                case "checkbox":
                    return new HtmlCheckBox();
                case "radio":
                    return new HtmlRadioButton();
                case "hidden":
                    return new HtmlHiddenField();
                case "password":
                    return new HtmlPasswordBox();
                case "file":
                    return new HtmlInputLocalFile();
                default:
                    return new HtmlNode();
            }
        }

        /// <summary>
        /// Gives b/strong, i/em and u their style as an attribute with value "1", which can then be
        /// overridden by explicit attributes.
        /// </summary>
        private static HtmlAttributeCollection ImplicitAttributes(XElement xml)
        {
            Func<HtmlMetaAttribute, string, HtmlAttributeCollection> singleAttribute = delegate (HtmlMetaAttribute meta, string value)
            {
                HtmlAttribute[] attributes = { meta.CreateInstance(value) };
                return new HtmlAttributeCollection(attributes);
            };
            switch(xml.Tag())
            {
                case "i":
                case "em":
                    return singleAttribute(HtmlMetaAttributes.Italic, "1");
                case "b":
                case "strong":
                    return singleAttribute(HtmlMetaAttributes.Bold, "1");
                case "u":
                    return singleAttribute(HtmlMetaAttributes.Underline, "1");
            }

            return HtmlAttributeCollection.Empty;
        }

        private static HtmlAttributeCollection ParseAttributes(XElement xml)
        {
            // Attributes for which GetByName returns null are dropped. The lookup uses the full
            // XName string, so a namespaced attribute is looked up as {namespace}localname.
            IEnumerable<HtmlAttribute> attributes = xml.Attributes().Select(xmlAttr => new 
                {xmlAttr, meta = HtmlMetaAttributes.GetByName(xmlAttr.Name.ToString())})
                .Where(a => a.meta != null)
                .Select(a => a.meta.CreateInstance(a.xmlAttr.Value));

            return new HtmlAttributeCollection(attributes);
        }
    }
}
