/*
 * Checks that MD5Core.GetHashString returns the digest as 32 lowercase hex characters, both for
 * empty input and for the bytes of "abc".
 */
using System.Text;
using Xunit;

namespace Calmeno.Tests.Browser
{
    public class MD5CoreTests
    {
        [Fact]
        public void HashStringIsTheLowercaseHexDigest()
        {
            Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", MD5Core.GetHashString(new byte[0]));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Core.GetHashString(Encoding.UTF8.GetBytes("abc")));
        }
    }
}
