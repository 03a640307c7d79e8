// Stand-in for the updater library's HTTP access (no registry serves it).
using System.Net.Http;
using System.Net.NetworkInformation;
using GarrolorUpdater.Models;

namespace GarrolorUpdater.DAL.Services
{
    /// <summary>
    /// HTTP clients that go through the proxy configured at the time of the request.
    /// </summary>
    public class HttpService
    {
        private readonly WebConfiguration _configuration;

        internal HttpService(WebConfiguration i_Configuration)
        {
            _configuration = i_Configuration;
        }

        /// <summary>
        /// True when a network interface is up.
        /// </summary>
        public bool IsNetworkLikelyAvailable() => NetworkInterface.GetIsNetworkAvailable();

        internal HttpClient CreateClient()
        {
            var handler = new HttpClientHandler();
            var proxy = _configuration?.CreateProxy();
            if (proxy != null)
                handler.Proxy = proxy;
            return new HttpClient(handler);
        }
    }
}
