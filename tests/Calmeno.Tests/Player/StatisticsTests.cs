using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Calmeno.Player.Statistics;
using Xunit;

namespace Calmeno.Tests.Player
{
    public class StatisticsTests
    {
        /// <summary>
        /// A record filled as the popup fills it on a click reaches the statistics address.
        /// </summary>
        [Fact]
        public async Task PopupRecordIsPostedToTheStatisticsAddress()
        {
            var prefix = Loopback.FreePrefix() + "statistics/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                Task<HttpListenerContext> received = listener.GetContextAsync();

                var builder = new StatisticsStringBuilder { ObjectName = "old", ObjectID = 1 };
                builder.Clear();
                builder.ObjectType = StatisticsObjectType.Popup;
                builder.ObjectName = "Hat & scarf";
                builder.ObjectID = 7;
                new StatisticsManager(new Uri(prefix)).Send(builder.ToString());

                Assert.Same(received, await Task.WhenAny(received, Task.Delay(TimeSpan.FromSeconds(10))));
                HttpListenerContext context = await received;
                HttpListenerRequest request = context.Request;
                Assert.Equal("POST", request.HttpMethod);
                using (var reader = new StreamReader(request.InputStream))
                {
                    Assert.Equal("ObjectType=Popup&ObjectName=Hat%20%26%20scarf&ObjectID=7", reader.ReadToEnd());
                }
                context.Response.Close();
            }
        }
    }
}
