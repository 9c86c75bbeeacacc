using System;
using System.Net;
using Calmeno.Api;

namespace Calmeno.Player.Statistics
{
    /// <summary>
    /// Posts each statistics record to the statistics address (the StatisticsUri setting) without
    /// waiting for the answer.
    /// </summary>
    public class StatisticsManager : IStatisticsManager
    {
        private readonly Uri _address;

        public StatisticsManager(Uri address)
        {
            _address = address;
        }

        public void Send(string data)
        {
            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            client.UploadStringCompleted += (sender, e) => client.Dispose();
            client.UploadStringAsync(_address, data);
        }
    }
}
