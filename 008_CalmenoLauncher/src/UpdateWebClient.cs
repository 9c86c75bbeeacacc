/*
 * Applies its Timeout, 10000 ms unless changed, to every request the WebClient creates.
 */
using System;
using System.Net;

namespace Calmeno.Launcher
{
	public class UpdateWebClient : WebClient
	{
		public int Timeout { get; set; }

		public UpdateWebClient()
		{
			Timeout = 10000;
		}

		protected override WebRequest GetWebRequest(Uri address)
		{
			WebRequest w = base.GetWebRequest(address);
			w.Timeout = Timeout;
			return w;
		}
	}
}
