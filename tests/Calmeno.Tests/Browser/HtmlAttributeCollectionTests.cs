/*
 * Checks how a child node's attributes are built: Inherite filters the parent's, and Combine
 * merges what is left with the child's own.
 */
using System.Linq;
using Calmeno.Browser;
using Xunit;

namespace Calmeno.Tests.Browser
{
    public class HtmlAttributeCollectionTests
    {
        [Fact]
        public void ChildTakesParentsInheritableAttributesAndKeepsItsOwn()
        {
            var parent = new HtmlAttributeCollection(new[]
                {
                    new HtmlAttribute(HtmlMetaAttributes.Bold, "1"),
                    new HtmlAttribute(HtmlMetaAttributes.Color, "red"),
                    new HtmlAttribute(HtmlMetaAttributes.Href, "http://localhost/")
                });
            var own = new HtmlAttributeCollection(new[] { new HtmlAttribute(HtmlMetaAttributes.Color, "blue") });

            // As HtmlParser gives a child node its attributes.
            var child = own.Combine(parent.Inherite()).ToDictionary(a => a.Meta, a => a.Value);

            // Two entries: Href does not reach the child through Inherite, and Color counts once.
            Assert.Equal(2, child.Count);
            Assert.Equal("1", child[HtmlMetaAttributes.Bold]);
            // The child's own blue wins over the parent's red.
            Assert.Equal("blue", child[HtmlMetaAttributes.Color]);
        }
    }
}
