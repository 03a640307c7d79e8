// Stand-in for the updater library's download model (no registry serves it).
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GarrolorUpdater.Models
{
    /// <summary>
    /// One downloadable version of a package and the progress of its download.
    /// </summary>
    public class DownloadInfo : ModelBase
    {
        private long _downloadBytesReceived;
        private long _downloadTotalBytesToReceive;
        private int _downloadProgress;
        private string _downloadRate;

        /// <summary>
        /// Guid of the package's node (see UpdateManager.FindByGuid).
        /// </summary>
        public Guid ParentGuid { get; set; }
        [JsonConverter(typeof(VersionConverter))]
        public Version Version { get; set; }
        public string RemoteVersion => Version?.ToString();
        public string DisplayName { get; set; }
        public string RemoteReleaseNotes { get; set; }
        /// <summary>
        /// The installer's address, relative to the update server or absolute.
        /// </summary>
        public string RemoteLocation { get; set; }
        /// <summary>
        /// The installer's file name in the download cache.
        /// </summary>
        public string LocalFilename { get; set; }
        public string LocalRunCommand { get; set; }
        public string LocalUninstallCommand { get; set; }
        public bool IsaBaseLine { get; set; }
        /// <summary>
        /// This download's properties file, beside its package's on the edit share.
        /// </summary>
        public string DownloadInfoFilename => $"{RemoteVersion}.xml";
        public long DownloadBytesReceived { get => _downloadBytesReceived; set => Set(ref _downloadBytesReceived, value); }
        public long DownloadTotalBytesToReceive { get => _downloadTotalBytesToReceive; set => Set(ref _downloadTotalBytesToReceive, value); }
        /// <summary>
        /// Percent done.
        /// </summary>
        public int DownloadProgress { get => _downloadProgress; set => Set(ref _downloadProgress, value); }
        public string DownloadRate { get => _downloadRate; set => Set(ref _downloadRate, value); }

        public override string ToString() => $"{LocalFilename} {Version}";
    }
}
