// Stand-in for the updater library's catalog store (no registry serves it); records stay in memory.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using GarrolorUpdater.Models;

namespace GarrolorUpdater.DAL.LightDb
{
    public class LightDbCatalogManager
    {
        public CatalogServer Catalog { get; } = new CatalogServer();
        /// <summary>
        /// The loaded catalog; null until one has been loaded.
        /// </summary>
        public UpdateManager UpdateManger { get; internal set; }
    }

    public class CatalogServer
    {
        /// <summary>
        /// The update server's address: appSettings "UpdateServer" of the program's config, ending with "/".
        /// </summary>
        public string Server { get; } = ConfigurationManager.AppSettings["UpdateServer"];
    }

    public class UpdateManager
    {
        internal UpdateManager(LiteDbDataAccessLayer i_Database)
        {
            Database = i_Database;
        }

        public LiteDbDataAccessLayer Database { get; }

        public ProductRemote GetProduct(string i_Name) => Database.ReadAll<ProductRemote>().FirstOrDefault(i_X => i_X.Name == i_Name);

        /// <summary>
        /// The package node with that Guid (DownloadInfo.ParentGuid).
        /// </summary>
        public IEnumerable<Node> FindByGuid(Guid i_Guid) => Database.ReadAll<Node>().Where(i_X => i_X.Guid == i_Guid);
    }

    /// <summary>
    /// The records of one loaded catalog.
    /// </summary>
    public class LiteDbDataAccessLayer
    {
        private readonly List<object> _records = new List<object>();

        public IEnumerable<T> ReadAll<T>() => _records.OfType<T>();

        internal void Insert(object i_Record) => _records.Add(i_Record);
    }
}
