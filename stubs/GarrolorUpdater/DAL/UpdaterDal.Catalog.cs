// Stand-in for the updater library's catalog loading and package states (no registry serves it).
//
// Catalog format: the update server (appSettings "UpdateServer") serves Catalog_<Catalogs member>.json,
// asked for with "?keys=<access keys, comma-separated>" when there are keys (the server decides what they unlock):
// { "GlobalProperties": { "GlobalApplicationInsightsKey": "" },
//   "Products": [ { "Name": "P", "Description": "...", "Properties": { "key": "value" },
//     "Packages": [ { "Identity": "P/x64", "DisplayName": "...", "Platform": "x64", "Icon": "<path data>",
//       "IdentifyingFile": "{LocalAppData}/P/P.txt", "Properties": { "ApplicationInsightsKey": "" },
//       "Downloads": [ { "Version": "1.1.0.0", "DisplayName": "...", "RemoteReleaseNotes": "text or URL",
//         "RemoteLocation": "packages/x.cmd", "LocalFilename": "P_1.1.0.0.cmd", "IsaBaseLine": false,
//         "LocalRunCommand": "file to open", "LocalUninstallCommand": "shell command" } ] } ] } ] }
// An identity starts with its product's Name; the newest download is the package's DownloadInfo.
//
// ProductStates:
//   NotInstalled    the IdentifyingFile does not exist
//   UpToDate        the installed version is at least the DownloadInfo's (also after a successful install)
//   Pending         a newer version exists and nothing of it is in the download cache
//   UpdateNotCached a newer version exists and the cache holds an incomplete download of it (".part")
//   UpdateAvailable a newer version exists and its installer is complete in the cache
//   Downloading, Downloaded (DownloadUpdate), InstallQueued (InstallService), Installing (InstallUpdate),
//   Uninstalling (UninstallPackage), Error (the program, after a failed download or install)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Cannoli.UniversalSettings;
using GarrolorUpdater.DAL.LightDb;
using GarrolorUpdater.Models;
using Newtonsoft.Json;

namespace GarrolorUpdater.DAL
{
    public partial class UpdaterDal
    {
        private class CatalogFile
        {
            public Dictionary<string, string> GlobalProperties { get; set; }
            public List<ProductRemote> Products { get; set; }
        }

        /// <summary>
        /// Loads the catalog chosen by the setting "Catalog" and finds what is installed; null (logged)
        /// when it cannot be loaded.
        /// </summary>
        public async Task<AppPackageCatalog> InitializeAppPackageCatalog<T>(AccessKey i_AccessKey) where T : LiteDbDataAccessLayer, new()
        {
            try
            {
                var url = new Uri(new Uri(CatalogManager.Catalog.Server), $"Catalog_{Settings.Get("Catalog", Catalogs.Release)}.json");
                var query = i_AccessKey.AccessKeys.Any() ? "?keys=" + Uri.EscapeDataString(string.Join(",", i_AccessKey.AccessKeys)) : "";
                string json;
                using (var client = HttpService.CreateClient())
                    json = await client.GetStringAsync(url + query);
                var catalog = JsonConvert.DeserializeObject<CatalogFile>(json);

                var database = new T();
                database.Insert(new GlobalProperties { Properties = catalog.GlobalProperties ?? new Dictionary<string, string>() });
                foreach (var product in catalog.Products)
                {
                    var productNode = new Node { Name = product.Name, Source = EditSource(url, product.Name), MetaData = new Data { Properties = ToPropertyValues(product.CatalogProperties, EditSource(url, product.Name)) } };
                    database.Insert(product);
                    database.Insert(productNode);
                    foreach (var package in product.Packages)
                    {
                        var source = EditSource(url, package.Identity);
                        package.DbNode = new Node
                        {
                            Name = package.Identity,
                            Guid = new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(package.Identity))),
                            Parent = productNode,
                            Source = source,
                            MetaData = new Data
                            {
                                Properties = ToPropertyValues(package.CatalogProperties, source),
                                DownloadInfos = (package.CatalogDownloads ?? new List<DownloadInfo>()).OrderByDescending(i_X => i_X.Version).ToList()
                            }
                        };
                        package.DbNode.MetaData.DownloadInfos.ForEach(i_X => i_X.ParentGuid = package.DbNode.Guid);
                        package.DownloadInfo = package.DbNode.MetaData.DownloadInfos.FirstOrDefault();
                        Evaluate(package);
                        database.Insert(package);
                        database.Insert(package.DbNode);
                    }
                }
                CatalogManager.UpdateManger = new UpdateManager(database);
                return new AppPackageCatalog { Apps = catalog.Products };
            }
            catch (Exception e)
            {
                Logger.Error(e, "Could not load the catalog");
                return null;
            }
        }

        /// <summary>
        /// Finds again what is installed of the product's packages and their states; busy packages
        /// are left alone.
        /// </summary>
        public void GetKeyLessUpdates(ProductRemote i_Product)
        {
            foreach (var package in i_Product.Packages.Where(i_X => !i_X.State.IsBusy()))
                Evaluate(package);
        }

        /// <summary>
        /// The node's properties file on the server's edit share: \\&lt;host&gt;\Packages\&lt;name&gt;\Package.xml.
        /// </summary>
        private static string EditSource(Uri i_Catalog, string i_Name) => $@"\\{i_Catalog.Host}\Packages\{i_Name.UnixToWin()}\Package.xml";

        private static Dictionary<string, PropertyValue> ToPropertyValues(Dictionary<string, string> i_Properties, string i_Source) =>
            (i_Properties ?? new Dictionary<string, string>()).ToDictionary(i_X => i_X.Key, i_X => new PropertyValue { Value = i_X.Value, IsEditable = true, Type = typeof(string), Source = i_Source });

        /// <summary>
        /// Sets IsInstalled, Version and State from the IdentifyingFile and the download cache.
        /// </summary>
        private static void Evaluate(AppPackage i_Package)
        {
            var file = i_Package.IdentifyingFile.DeTokenize();
            i_Package.IsInstalled = File.Exists(file);
            i_Package.Version = i_Package.IsInstalled ? ReadVersion(file) : null;
            var newest = i_Package.DownloadInfo;
            if (!i_Package.IsInstalled)
                i_Package.State = ProductStates.NotInstalled;
            else if (newest == null || (i_Package.Version ?? new Version()) >= newest.Version)
                i_Package.State = ProductStates.UpToDate;
            else if (File.Exists(CacheFile(i_Package)))
                i_Package.State = ProductStates.UpdateAvailable;
            else
                i_Package.State = File.Exists(CacheFile(i_Package) + ".part") ? ProductStates.UpdateNotCached : ProductStates.Pending;
        }

        /// <summary>
        /// The file's version resource, or else the version written in its first line (null if none).
        /// </summary>
        private static Version ReadVersion(string i_File)
        {
            if (Version.TryParse(FileVersionInfo.GetVersionInfo(i_File).FileVersion, out var version))
                return version;
            Version.TryParse(File.ReadLines(i_File).FirstOrDefault()?.Trim(), out version);
            return version;
        }

        /// <summary>
        /// DownloadCache/&lt;identity parts&gt;/&lt;LocalFilename&gt; of the package's DownloadInfo.
        /// </summary>
        private static string CacheFile(AppPackage i_Package) =>
            Path.Combine(new[] { "".ToDownloadCache() }.Concat(i_Package.Identity.Split('/')).Concat(new[] { i_Package.DownloadInfo.LocalFilename }).ToArray());
    }
}
