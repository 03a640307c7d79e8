/*
 * Wraps static WebUpdater calls for a single remote release folder, whose path is derived once in
 * the constructor from the business logic version. Availability and download-info queries build
 * fresh settings that carry the current raw build version. IsUpdateDownloaded and GetDownloadPath
 * locate the local file from the download info and the release folder. Most public methods catch
 * exceptions, log the message and return a default instead of throwing. DownloadUpdate blocks on
 * the async download and sets IsDownloading around it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cannoli.UnityBootstrap;
using WpfWebUpdaterMVVM.Model;
using Cannoli.v5_0.Interfaces;
using Core.Interfaces;
using WebUpdaterExtensions;
using NLog;
using LogHelper;

namespace WebUpdaterHelper
{
    /// <summary>
    /// IsDownloading has a public setter, so callers can change it apart from DownloadUpdate.
    /// </summary>
    [Unity(Type = UnityType.Interface)]
    public interface IWebUpdaterHelper
    {
        bool IsUpdateAvailable();
        DownloadInfo GetDownloadInformation();
        Task DownloadUpdateAsync();
        void DownloadUpdate();
        string GetDownloadPath();
        bool IsUpdateDownloaded();
        long GetUpdateFilesize();
        bool IsDownloading { get; set; }
    }

    public class WebUpdaterHelper : IWebUpdaterHelper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const string ServerPath = "https://www.updates.example/WebUpdater";
        private readonly IMediator _mediator;
        private readonly IBusinessLogic _businessLogic;
        private readonly VersionInfo _versionInfo;
        /// <summary>
        /// Serves as both the remote folder name and the local subfolder name; it is fixed at
        /// construction, so a later version change is not picked up.
        /// </summary>
        private readonly string _licenseConfiguratorReleasePath;

        public bool IsDownloading { get; set; }

        public WebUpdaterHelper(IMediator iMediator,
                                IBusinessLogic iBusinessLogic)
        {
            _mediator = iMediator;
            _businessLogic = iBusinessLogic;

            _versionInfo = new VersionInfo();
            // No try block here, so a failure in GetVersion escapes the constructor.
            _licenseConfiguratorReleasePath = _versionInfo.getLicenseConfiguratorReleasePath(_businessLogic.GetVersion());
        }

        private CoreSettings GetUpdaterSettings()
        {
            // The Version parse below throws on a malformed raw build string; callers catch and
            // log that exception.
            var settings = new CoreSettings
            {
                Server = ServerPath,
                Username = "",
                Password = "",
                RemoteUpdateFolders = new System.Collections.Generic.List<UpdateObject>
                {
                    new UpdateObject()
                    {
                        Name = _licenseConfiguratorReleasePath,
                        CurrentVersion = new Version(_businessLogic.GetBuildVersionRaw())
                    }
                }
            };

            // The list built above holds exactly one folder, so only that folder is logged.
            UpdateObject tempUpdateObject = settings.RemoteUpdateFolders.FirstOrDefault();
            if (tempUpdateObject != null) LogHelper.LogHelper.Log("GetUpdaterSettings, RemoteFilename: " + tempUpdateObject.RemoteFullFilename + ", Server: " + settings.Server, typeof(WebUpdaterHelper), LogHelper.LogHelper.Severity.Trace);

            return settings;
        }

        public bool IsUpdateAvailable()
        {
            // Stays false when the check throws, so a failed check reads as no update available.
            bool result = false;

            try
            {
                result = WebUpdater.IsUpdateAvailable(GetUpdaterSettings());
                LogHelper.LogHelper.Log($"IsUpdateAvailable: {result}", typeof(WebUpdaterHelper), LogHelper.LogHelper.Severity.Trace);
            }
            catch (Exception ex)
            {
                Logger.Error("WebUpdater.IsUpdateAvailable threw error: " + ex.Message);
            }

            return result;
        }

        public DownloadInfo GetDownloadInformation()
        {
            // Pre-initialised so that a failed lookup returns an empty DownloadInfo rather than
            // null.
            DownloadInfo result = new DownloadInfo();

            try
            {
                result = WebUpdater.GetDownloadInfo(GetUpdaterSettings());
            }
            catch (Exception ex)
            {
                Logger.Error("WebUpdater.GetDownloadInfo threw error: " + ex.Message);
            }

            return result;
        }

        public async Task DownloadUpdateAsync()
        {
            try
            {
                // Builds its own UpdateObject with only the server set in Settings, rather than
                // using GetUpdaterSettings, and leaves IsDownloading unchanged.
                await WebUpdater.DownloadLatestUpdate(new UpdateObject()
                {
                    Name = _licenseConfiguratorReleasePath,
                    CurrentVersion = new Version(_businessLogic.GetBuildVersionRaw()),
                    Settings = new CoreSettings { Server = ServerPath }
                });
            }
            catch (Exception ex)
            {
                Logger.Error("WebUpdater.DownloadLatestUpdate threw error: " + ex.Message);
            }
        }

        public void DownloadUpdate()
        {
            IsDownloading = true;

            try
            {
                // Wait blocks the calling thread until the download ends, and any failure arrives
                // wrapped in an AggregateException.
                WebUpdater.DownloadLatestUpdate(new UpdateObject()
                {
                    Name = _licenseConfiguratorReleasePath,
                    CurrentVersion = new Version(_businessLogic.GetBuildVersionRaw()),
                    Settings = new CoreSettings { Server = ServerPath }
                }).Wait();
            }
            catch (Exception ex)
            {
                Logger.Error("WebUpdater.DownloadLatestUpdate threw error: " + ex.Message);
            }

            // Placed after the catch, so the flag clears whether or not the download failed.
            IsDownloading = false;
        }

        public string GetDownloadPath()
        {
            // Stays empty if the lookup or the path building throws.
            string downloadPath = "";

            try
            {
                DownloadInfo downloadInfo = GetDownloadInformation();
                // LocalDestinationPath is joined without a separator, so it must already end with
                // a backslash for the resulting path to be valid.
                downloadPath = new UpdateObject().LocalDestinationPath + _licenseConfiguratorReleasePath + "\\" + downloadInfo.LocalFilename;
            }
            catch (Exception ex)
            {
                Logger.Error("WebUpdaterHelper.IsUpdateDownloaded threw error: " + ex.Message);
            }

            return downloadPath;
        }

        public bool IsUpdateDownloaded()
        {
            bool result = false;

            try
            {
                DownloadInfo downloadInfo = GetDownloadInformation();
                string downloadPath = new UpdateObject().LocalDestinationPath + _licenseConfiguratorReleasePath + "\\" + downloadInfo.LocalFilename;
                // A partial file whose length differs from RemoteSize counts as not downloaded, as
                // does a missing file.
                if ((File.Exists(downloadPath)) && (new FileInfo(downloadPath).Length == downloadInfo.RemoteSize))
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("WebUpdaterHelper.IsUpdateDownloaded threw error: " + ex.Message);
            }

            return result;
        }

        public long GetUpdateFilesize()
        {
            DownloadInfo downloadInfo = GetDownloadInformation();
            // Returns 0 if the info is null; a failed lookup instead yields a new DownloadInfo and
            // returns whatever RemoteSize it holds.
            return downloadInfo?.RemoteSize ?? 0;
        }
    }
}
