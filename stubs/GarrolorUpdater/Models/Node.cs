// Stand-in for the updater library's catalog tree of products and packages with their properties (no registry serves it).
using System;
using System.Collections.Generic;

namespace GarrolorUpdater.Models
{
    /// <summary>
    /// A product or package in the catalog tree. A package node's parent is its product's node; a
    /// node without a parent is a product node.
    /// </summary>
    public class Node
    {
        public string Name { get; set; }
        public Data MetaData { get; set; }
        internal Guid Guid { get; set; }
        internal Node Parent { get; set; }
        /// <summary>
        /// The node's properties file on the edit share; its downloads' files sit beside it.
        /// </summary>
        internal string Source { get; set; }

        /// <summary>
        /// The properties that apply to the node: its product's, overridden by its own. The catalog
        /// keeps properties per product and package, so every download shares them.
        /// </summary>
        public Dictionary<string, PropertyValue> GetProperties(DownloadInfo i_DownloadInfo)
        {
            var properties = Parent?.GetProperties(i_DownloadInfo) ?? new Dictionary<string, PropertyValue>();
            foreach (var property in MetaData?.Properties ?? new Dictionary<string, PropertyValue>())
                properties[property.Key] = property.Value;
            return properties;
        }

        /// <summary>
        /// The places a property of the node can come from: the product, the package and the download.
        /// </summary>
        public List<string> GetPropertyLocations(DownloadInfo i_DownloadInfo)
        {
            var locations = Parent?.GetPropertyLocations(null) ?? new List<string>();
            locations.Add(Source);
            if (i_DownloadInfo != null)
                locations.Add(Source.Substring(0, Source.LastIndexOf('\\') + 1) + i_DownloadInfo.DownloadInfoFilename);
            return locations;
        }

        public Node GetProductNode() => Parent?.GetProductNode() ?? this;
    }

    public class Data
    {
        public Dictionary<string, PropertyValue> Properties { get; set; } = new Dictionary<string, PropertyValue>();
        /// <summary>
        /// The package's downloads, newest first.
        /// </summary>
        public List<DownloadInfo> DownloadInfos { get; set; } = new List<DownloadInfo>();
    }

    public interface IPropertyValue
    {
        string Value { get; set; }
        bool? IsEditable { get; set; }
        Type Type { get; set; }
        string HelpText { get; set; }
        string Source { get; set; }
    }

    public class PropertyValue : IPropertyValue
    {
        public string Value { get; set; }
        public bool? IsEditable { get; set; }
        public Type Type { get; set; }
        public string HelpText { get; set; }
        public string Source { get; set; }
    }
}
