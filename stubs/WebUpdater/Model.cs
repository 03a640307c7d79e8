// Stand-in for the web updater's model (WpfWebUpdaterMVVM.Model), which no registry serves.
using System;
using System.Collections.Generic;
using System.IO;

namespace WpfWebUpdaterMVVM.Model
{
    /// <summary>
    /// Where updates come from: the server, its login and the remote folders to check.
    /// </summary>
    public class CoreSettings
    {
        public string Server { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public List<UpdateObject> RemoteUpdateFolders { get; set; }
    }

    /// <summary>
    /// One remote update folder (a path under the server) and the version installed from it.
    /// </summary>
    public class UpdateObject
    {
        public string Name { get; set; }
        public Version CurrentVersion { get; set; }
        public CoreSettings Settings { get; set; }

        /// <summary>
        /// The folder's info file (latest version, package file name and size) relative to the server.
        /// </summary>
        public string RemoteFullFilename => Name?.Replace('\\', '/') + "/latest.json";

        /// <summary>
        /// The local folder that downloads go to: WebUpdater under local application data.
        /// </summary>
        public string LocalDestinationPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WebUpdater") + Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// A remote folder's latest package: its version, file name and size in bytes.
    /// </summary>
    public class DownloadInfo
    {
        public Version Version { get; set; }
        public string LocalFilename { get; set; }
        public long RemoteSize { get; set; }
    }
}
