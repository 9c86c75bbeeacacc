using System.Net;
using System.Net.Sockets;

namespace Calmeno.Tests
{
    /// <summary>
    /// Addresses on this machine for the tests' servers and stand-ins.
    /// </summary>
    internal static class Loopback
    {
        /// <summary>
        /// http://127.0.0.1:PORT/ on a port that was free when asked.
        /// </summary>
        public static string FreePrefix()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var prefix = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            return prefix;
        }
    }
}
