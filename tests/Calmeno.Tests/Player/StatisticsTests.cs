using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Calmeno.Player.Statistics;
using Calmeno.Stubs.WebSite;
using Xunit;

namespace Calmeno.Tests.Player
{
    public class StatisticsTests
    {
        /// <summary>
        /// A record filled as the popup fills it on a click reaches the statistics address, the web site
        /// stand-in's, which keeps it.
        /// </summary>
        [Fact]
        public async Task PopupRecordIsPostedToTheStatisticsAddress()
        {
            var prefix = Loopback.FreePrefix();
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            using (var site = new WebSite(prefix, folder, new Dictionary<string, string>()))
            {
                site.Start();

                var builder = new StatisticsStringBuilder { ObjectName = "old", ObjectID = 1 };
                builder.Clear();
                builder.ObjectType = StatisticsObjectType.Popup;
                builder.ObjectName = "Hat & scarf";
                builder.ObjectID = 7;
                new StatisticsManager(new Uri(prefix + "statistics/")).Send(builder.ToString());

                // Send does not wait for the answer: the stored line is awaited.
                var stored = "";
                for (var i = 0; i < 100 && !stored.EndsWith(Environment.NewLine); i++)
                {
                    await Task.Delay(100);
                    try
                    {
                        stored = File.ReadAllText(Path.Combine(folder, "statistics.txt"));
                    }
                    catch (IOException)
                    {
                        // Not there yet, or still being written.
                    }
                }
                Assert.Equal("ObjectType=Popup&ObjectName=Hat%20%26%20scarf&ObjectID=7" + Environment.NewLine, stored);
            }
            Directory.Delete(folder, true);
        }
    }
}
