namespace Calmeno.Browser
{
    /// <summary>
    /// One attribute of a node: its kind (Meta) and the text value it was given.
    /// </summary>
    public class HtmlAttribute
    {
        public HtmlMetaAttribute Meta { get; private set; }
        public string Value { get; private set; }

        public HtmlAttribute(HtmlMetaAttribute meta, string value)
        {
            Meta = meta;
            Value = value;
        }
    }
}
