// Stand-in for the updater library's small catalog, settings and content models (no registry serves it).
using System.Collections.Generic;
using System.Net;

namespace GarrolorUpdater.Models
{
    /// <summary>
    /// Package states; GarrolorUpdater.DAL.UpdaterDal (UpdaterDal.Catalog.cs) says when each is set.
    /// </summary>
    public enum ProductStates
    {
        NotInstalled,
        UpToDate,
        Pending,
        UpdateNotCached,
        UpdateAvailable,
        Downloading,
        Downloaded,
        InstallQueued,
        Installing,
        Uninstalling,
        Error
    }

    /// <summary>
    /// The catalogs of the update server; member X is the file Catalog_X.json there.
    /// </summary>
    public enum Catalogs
    {
        Release
    }

    public class AppPackageCatalog
    {
        public IEnumerable<ProductRemote> Apps { get; set; }
    }

    /// <summary>
    /// Catalog-wide values such as "GlobalApplicationInsightsKey".
    /// </summary>
    public class GlobalProperties
    {
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    public class Article
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public string Link { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>
    /// Proxy for the update server's HTTP and socket connections; no Server means the system default.
    /// </summary>
    public class WebConfiguration
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public bool BypassOnLocal { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        internal WebProxy CreateProxy() => Server.IsNullOrEmpty() ? null : new WebProxy(Server, Port)
        {
            BypassProxyOnLocal = BypassOnLocal,
            Credentials = Username.IsNullOrEmpty() ? null : new NetworkCredential(Username, Password)
        };
    }

    /// <summary>
    /// Settings of a command-server connection (the stand-in has none).
    /// </summary>
    public class Configuration
    {
    }
}
