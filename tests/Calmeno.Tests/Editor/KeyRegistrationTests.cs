using System.Linq;
using Calmeno.Api;
using Xunit;

namespace Calmeno.Tests.Editor
{
    public class KeyRegistrationTests
    {
        /// <summary>
        /// Registering a serial (SerialCheck's Register) checks it first with a SignHelper that, with the
        /// key resource absent, holds no key: a serial of the right shape is refused there, so it never
        /// goes on to register_key.php.
        /// </summary>
        [Fact]
        public void SerialIsRefusedWithoutTheKey()
        {
            var serial = string.Join(" ", Enumerable.Range(0, 40).Select(i => (i * 7 % 256).ToString("X2"))) + " ";

            Assert.False(new SignHelper().CheckSignature(serial));
        }
    }
}
