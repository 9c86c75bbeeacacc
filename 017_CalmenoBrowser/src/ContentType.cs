/*
 * Distinguishes content supplied as a URL from content supplied as HTML.
 */
namespace Calmeno.Browser
{
    public enum ContentType
    {
        Url,
        Html
    }
}
