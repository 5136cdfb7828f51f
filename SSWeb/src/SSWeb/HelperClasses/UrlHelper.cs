using System;
using System.Net.Sockets;
using System.Web;

using EvbeDex.Web;

namespace SSWeb.HelperClasses
{
    /// <summary>
    /// Contains helper methods for webpages
    /// </summary>
    public class UrlHelper
    {
        /// <summary>
        /// Gets the url to the Activation web service
        /// </summary>
		public static string ActivationUrl
		{
			get 
			{
				// Seeding with TickCount picks one of hosts a0 to a49, since the upper bound 50 is
				// exclusive.
				Random random = new Random(Environment.TickCount);
				int nextNumber = random.Next(0, 50);
                string url = string.Format("http://a{0}.vendor-services.example/Activation.asmx", nextNumber);
                return url;
			}
		}

        /// <summary>
        /// Gets the url to the ActivationSecure web service
        /// </summary>
        public static string ActivationUrlS
        {
            get { return "https://www.vendor-services.example/Billing/Services/Activation.asmx"; }
        }
	}
}
