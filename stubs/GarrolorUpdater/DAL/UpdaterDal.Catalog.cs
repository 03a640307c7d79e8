// Stand-in for the updater library's catalog loading and package states (no registry serves it).
//
// Catalog format: the update server (appSettings "UpdateServer") serves Catalog_<Catalogs member>.json,
// asked for with "?keys=<access keys, comma-separated>" when there are keys (the server decides what they unlock):
// { "GlobalProperties": { "GlobalApplicationInsightsKey": "" },
//   "Products": [ { "Name": "P", "Description": "...",
//     "Packages": [ { "Identity": "P/x64", "DisplayName": "...", "Platform": "x64", "Icon": "<path data>",
//       "IdentifyingFile": "{LocalAppData}/P/P.txt",
//       "Downloads": [ { "Version": "1.1.0.0", "RemoteLocation": "packages/x.cmd", "LocalFilename": "P_1.1.0.0.cmd",
//         "IsaBaseLine": false } ] } ] } ] }
// The edited values come from the edit share, which the update server serves under Packages/:
// Packages/P/Package.xml (product) and Packages/P/x64/Package.xml (package) hold properties, one child
// element each, <Name Type=".NET type name" HelpText="..." IsEditable="false">value</Name> (an editable
// string without attributes); Packages/P/x64/1.1.0.0.xml holds the download's DisplayName,
// RemoteReleaseNotes (text or URL), LocalRunCommand (file to open) and LocalUninstallCommand (shell
// command). A missing file gives no values.
// An identity starts with its product's Name; the newest download is the package's DownloadInfo.
//
// ProductStates:
//   NotInstalled    the IdentifyingFile does not exist
//   UpToDate        the installed version is at least the DownloadInfo's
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
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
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
                using var client = HttpService.CreateClient();
                var catalog = JsonConvert.DeserializeObject<CatalogFile>(await client.GetStringAsync(url + query));

                var database = new T();
                database.Insert(new GlobalProperties { Properties = catalog.GlobalProperties ?? new Dictionary<string, string>() });
                foreach (var product in catalog.Products)
                {
                    var productNode = new Node { Name = product.Name, Source = EditSource(url, product.Name), MetaData = new Data { Properties = await ReadProperties(client, url, product.Name) } };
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
                                Properties = await ReadProperties(client, url, package.Identity),
                                DownloadInfos = (package.CatalogDownloads ?? new List<DownloadInfo>()).OrderByDescending(i_X => i_X.Version).ToList()
                            }
                        };
                        foreach (var info in package.DbNode.MetaData.DownloadInfos)
                        {
                            var values = await ReadProperties(client, url, package.Identity, info.DownloadInfoFilename);
                            string Value(string i_Key) => values.TryGetValue(i_Key, out var value) ? value.Value : null;
                            info.ParentGuid = package.DbNode.Guid;
                            info.DisplayName = Value(nameof(DownloadInfo.DisplayName));
                            info.RemoteReleaseNotes = Value(nameof(DownloadInfo.RemoteReleaseNotes));
                            info.LocalRunCommand = Value(nameof(DownloadInfo.LocalRunCommand));
                            info.LocalUninstallCommand = Value(nameof(DownloadInfo.LocalUninstallCommand));
                        }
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
        /// The node's file on the server's edit share: \\&lt;host&gt;\Packages\&lt;name&gt;\&lt;file&gt;.
        /// </summary>
        private static string EditSource(Uri i_Catalog, string i_Name, string i_File = "Package.xml") => $@"\\{i_Catalog.Host}\Packages\{i_Name.UnixToWin()}\{i_File}";

        /// <summary>
        /// The child elements of the node's file, served at Packages/&lt;name&gt;/&lt;file&gt;, as properties
        /// (none when the file is missing).
        /// </summary>
        private static async Task<Dictionary<string, PropertyValue>> ReadProperties(HttpClient i_Client, Uri i_Catalog, string i_Name, string i_File = "Package.xml")
        {
            using (var response = await i_Client.GetAsync(new Uri(i_Catalog, $"Packages/{i_Name}/{i_File}")))
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                    return new Dictionary<string, PropertyValue>();
                response.EnsureSuccessStatusCode();
                var source = EditSource(i_Catalog, i_Name, i_File);
                return XDocument.Parse(await response.Content.ReadAsStringAsync()).Root.Elements().ToDictionary(i_X => i_X.Name.LocalName, i_X => new PropertyValue
                {
                    Value = i_X.Value,
                    IsEditable = (bool?)i_X.Attribute("IsEditable") ?? true,
                    Type = Type.GetType((string)i_X.Attribute("Type") ?? "System.String"),
                    HelpText = (string)i_X.Attribute("HelpText"),
                    Source = source
                });
            }
        }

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
