/*
 * Defines the fixed set of hyperlink kinds the browser distinguishes.
 */
namespace Calmeno.Browser.HtmlNodes
{
    public enum HyperlinkType
    {
        Href,
        Frame,
        ActiveObject,
        Avs
    }
}
