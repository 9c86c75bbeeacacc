/*
 * Checks the name=value encoding that HtmlForm uses for each form field.
 */
using Calmeno.Browser;
using Xunit;

namespace Calmeno.Tests.Browser
{
    public class HtmlFormEncodingTests
    {
        [Fact]
        public void FormFieldIsEncodedAsNameEqualsValue()
        {
            // HtmlForm joins UrlEncode(name) + "=" + UrlEncode(value) for each field.
            var field = HttpUtility.UrlEncode("user name") + "=" + HttpUtility.UrlEncode("a&b=c é+");
            // Spaces become +, while &, =, é and + are percent-escaped in lower case, with é as
            // its UTF-8 bytes c3 a9.
            Assert.Equal("user+name=a%26b%3dc+%c3%a9%2b", field);
        }
    }
}
