using System.Linq;
using Calmeno.Browser;
using Xunit;

namespace Calmeno.Tests.Browser
{
    public class HtmlExtensionsTests
    {
        [Fact]
        public void WalkDoesNotGoBelowANodeThePredicateStopsAtAnyDepth()
        {
            // As HtmlTextBlock collects the forms: a form's own descendants are not walked.
            var inner = new HtmlNode();
            var form = new HtmlNode { Children = { inner } };
            var body = new HtmlNode { Children = { new HtmlNode { Children = { form } } } };
            Assert.DoesNotContain(inner, body.GetChildrenRecursive(n => n != form));
        }
    }
}
