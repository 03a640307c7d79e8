// Stand-in for the web updater's extensions (WebUpdaterExtensions), which no registry serves.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using WpfWebUpdaterMVVM.Model;

namespace WebUpdaterExtensions
{
    /// <summary>
    /// Checks and downloads updates over HTTP. Each remote folder holds an info file, e.g.
    /// {"Version": "2.0.1.0", "FileName": "x.txt", "Size": 26}, beside the package it names.
    /// The appSetting WebUpdaterServer, when present, replaces the settings' Server.
    /// </summary>
    public static class WebUpdater
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Whether a remote folder's latest version is newer than its current version.
        /// </summary>
        public static bool IsUpdateAvailable(CoreSettings i_Settings)
        {
            return i_Settings.RemoteUpdateFolders.Any(i_Folder => ReadInfo(InfoUri(i_Settings, i_Folder)).GetAwaiter().GetResult().Version > i_Folder.CurrentVersion);
        }

        /// <summary>
        /// The first remote folder's latest package.
        /// </summary>
        public static DownloadInfo GetDownloadInfo(CoreSettings i_Settings)
        {
            return ReadInfo(InfoUri(i_Settings, i_Settings.RemoteUpdateFolders.First())).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Downloads the folder's latest package, when newer than its current version, to
        /// LocalDestinationPath + Name + "\" + file name; true when downloaded.
        /// </summary>
        public static async Task<bool> DownloadLatestUpdate(UpdateObject i_Folder)
        {
            Uri infoUri = InfoUri(i_Folder.Settings, i_Folder);
            DownloadInfo info = await ReadInfo(infoUri).ConfigureAwait(false);
            if (info.Version <= i_Folder.CurrentVersion)
            {
                return false;
            }

            string path = i_Folder.LocalDestinationPath + i_Folder.Name + "\\" + info.LocalFilename;
            using (Stream remote = await Client.GetStreamAsync(new Uri(infoUri, info.LocalFilename)).ConfigureAwait(false))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream file = File.Create(path))
                {
                    await remote.CopyToAsync(file).ConfigureAwait(false);
                }
            }

            return true;
        }

        private static Uri InfoUri(CoreSettings i_Settings, UpdateObject i_Folder)
        {
            string server = ConfigurationManager.AppSettings["WebUpdaterServer"] ?? i_Settings.Server;
            return new Uri(server.TrimEnd('/') + "/" + i_Folder.RemoteFullFilename);
        }

        private static async Task<DownloadInfo> ReadInfo(Uri i_InfoUri)
        {
            byte[] json = await Client.GetByteArrayAsync(i_InfoUri).ConfigureAwait(false);
            XElement info = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(json, XmlDictionaryReaderQuotas.Max));
            return new DownloadInfo
            {
                Version = new Version((string)info.Element("Version")),
                LocalFilename = (string)info.Element("FileName"),
                RemoteSize = (long)info.Element("Size")
            };
        }
    }
}
