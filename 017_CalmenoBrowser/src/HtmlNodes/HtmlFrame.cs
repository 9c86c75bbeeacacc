namespace Calmeno.Browser.HtmlNodes
{
    /// <summary>
    /// The node for "frame": lays out its content like any plain node.
    /// </summary>
    public class HtmlFrame : HtmlNode
    {
    }
}
