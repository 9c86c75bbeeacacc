namespace Calmeno.Browser.HtmlNodes
{
    /// <summary>
    /// Base of the form inputs: a form sends Name=Value for each named input whose HasValue is
    /// true.
    /// </summary>
    public class HtmlInputControl : HtmlNode, IInput
    {
        public virtual string Value { get; protected set; }

        public virtual bool HasValue { get; protected set; }
    }
}
