// Stand-in for the updater library's package model (no registry serves it).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace GarrolorUpdater.Models
{
    /// <summary>
    /// One installable package of a product: its catalog entry, what is installed and its state.
    /// </summary>
    public class AppPackage : ModelBase
    {
        private ProductStates _state;
        private string _errorStateMessage;
        private DownloadInfo _downloadInfo;
        private Version _version;
        private bool _isInstalled;
        private bool _isWhatsNewExpanded;
        private bool _isActive;

        /// <summary>
        /// "&lt;product name&gt;/&lt;variant&gt;", e.g. "UniversalUpdater/Release".
        /// </summary>
        public string Identity { get; set; }
        public string DisplayName { get; set; }
        public string Platform { get; set; }
        /// <summary>
        /// File whose presence means installed (tokens allowed, see DeTokenize); its file version,
        /// or else the version written in its first line, is the installed version.
        /// </summary>
        public string IdentifyingFile { get; set; }
        /// <summary>
        /// WPF path-geometry data of the package's icon.
        /// </summary>
        public string Icon { get; set; }
        public Node DbNode { get; set; }
        public ProductStates State { get => _state; set { if (Set(ref _state, value)) OnPropertyChanged(nameof(IsUpdatePending)); } }
        public string ErrorStateMessage { get => _errorStateMessage; set => Set(ref _errorStateMessage, value); }
        /// <summary>
        /// The download that an update or install uses: the newest one unless another is chosen.
        /// </summary>
        public DownloadInfo DownloadInfo { get => _downloadInfo; set => Set(ref _downloadInfo, value); }
        public Version Version { get => _version; set => Set(ref _version, value); }
        public bool IsInstalled { get => _isInstalled; set => Set(ref _isInstalled, value); }
        public bool IsWhatsNewExpanded { get => _isWhatsNewExpanded; set => Set(ref _isWhatsNewExpanded, value); }
        public bool IsActive { get => _isActive; set => Set(ref _isActive, value); }
        public bool IsUpdatePending => State == ProductStates.Pending || State == ProductStates.UpdateAvailable || State == ProductStates.UpdateNotCached;
        /// <summary>
        /// Every download of the package except DownloadInfo.
        /// </summary>
        public IEnumerable<DownloadInfo> OtherDownloads => AllDownloads.Where(i_X => i_X != DownloadInfo);
        /// <summary>
        /// The newest download marked as a baseline.
        /// </summary>
        public DownloadInfo BaselineDownloadInfo => AllDownloads.FirstOrDefault(i_X => i_X.IsaBaseLine);

        [JsonProperty("Downloads")]
        internal List<DownloadInfo> CatalogDownloads { get; set; }

        private IEnumerable<DownloadInfo> AllDownloads => DbNode?.MetaData?.DownloadInfos ?? new List<DownloadInfo>();

        /// <summary>
        /// Settings key of the package at a version (default: the installed one).
        /// </summary>
        public string ToSettingsKey(Version i_Version = null) => $"{Identity}/{i_Version ?? Version}";

        /// <summary>
        /// The value of a catalog property of the package or its product.
        /// </summary>
        public string TryGetProperty(string i_Key, string i_DefaultValue) =>
            DbNode != null && DbNode.GetProperties(DownloadInfo).TryGetValue(i_Key, out var value) ? value.Value : i_DefaultValue;

        public override string ToString() => $"{Identity} {Version}";
    }
}
