/*
 * Finds and removes the uninstall command for the version of a package that is currently
 * installed. GetUninstallCommand first looks in the catalog for the parent guid and takes the
 * download info that matches the installed version. If that gives no command, it falls back to the
 * UninstallCommands setting keyed by package and version, or an empty string. It returns null only
 * if the lookup throws. RemoveUninstallCommand deletes that stored setting and saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Cannoli.UniversalSettings;
using GarrolorUpdater.Models;
using NLog;
using Updater.WPF.Utilities;
using Settings = Cannoli.UniversalSettings.Settings;

namespace Updater.WPF.Services
{
    public class UninstallService
    {
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        readonly UpdateServiceViewModel _updateService;

        public UninstallService(UpdateServiceViewModel i_UpdateService)
        {
            _updateService = i_UpdateService;
        }

        public string GetUninstallCommand(AppPackage i_Package)
        {
            try
            {
                // With no node for the guid (the parent left the catalog), the stored setting is
                // used.
                var node = _updateService.UpdaterDal.CatalogManager.UpdateManger.FindByGuid(i_Package.DownloadInfo.ParentGuid).FirstOrDefault();
                var downloadInfo = node?.MetaData.DownloadInfos.FirstOrDefault(i_X => i_X.Version == i_Package.Version);

                // The stored setting is also used when the node exists but has no download info
                // for this version, or when the matching command is null.
                return downloadInfo?.LocalUninstallCommand ?? Settings.Get("UninstallCommands", i_Package.ToSettingsKey(i_Package.Version), string.Empty);
            }
            catch (Exception exc)
            {
                Logger.Error(exc, $"Could not resolve uninstall command for ({i_Package})");
            }

            // Reached only after an exception. This null is separate from the empty-string
            // fallback above.
            return null;
        }

        public void RemoveUninstallCommand(AppPackage i_Package)
        {
            // The key uses the installed Version, the same key GetUninstallCommand reads.
            // InstallService calls this after the uninstall callback runs.
            Settings.Remove("UninstallCommands", i_Package.ToSettingsKey(i_Package.Version));
            Settings.Save();
        }
    }
}
