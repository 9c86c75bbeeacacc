/*
 * Checks that SignHelper.CheckSignature refuses three kinds of serial: one too short, one of forty
 * bytes that are not hex, and forty hex bytes checked after CreateKey made a key.
 */
using System.Linq;
using Calmeno.Api;
using Xunit;

namespace Calmeno.Tests.Api
{
    public class SerialCheckTests
    {
        [Fact]
        public void SerialWithFewerThanFortyBytesIsRefused()
        {
            var helper = new SignHelper();
            // Three space-separated hex bytes, well under the forty the other serials have.
            Assert.False(helper.CheckSignature("0A 1B 2C"));
        }

        [Fact]
        public void SerialThatIsNotHexIsRefused()
        {
            var helper = new SignHelper();
            Assert.False(helper.CheckSignature(string.Join(" ", Enumerable.Repeat("ZZ", 40))));
        }

        [Fact]
        public void SerialOfTheRightShapeThatNoKeySignedIsRefused()
        {
            // A throwaway public key made here for the check; it signs nothing.
            var helper = new SignHelper();
            helper.CreateKey();
            // Byte i is i*7 mod 256 in upper-case hex, so 0 gives 00, 1 gives 07 and 39 gives 11.
            var serial = string.Join(" ", Enumerable.Range(0, 40).Select(i => (i * 7 % 256).ToString("X2")));
            Assert.False(helper.CheckSignature(serial));
        }
    }
}
