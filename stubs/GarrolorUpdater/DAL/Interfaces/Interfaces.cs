// Stand-in for the updater library's data-layer interfaces (no registry serves it).
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using GarrolorUpdater.DAL.LightDb;
using GarrolorUpdater.DAL.Services;
using GarrolorUpdater.Models;

namespace GarrolorUpdater.DAL.Interfaces
{
    /// <summary>
    /// Catalog, downloads, installs, uninstalls and launches of packages.
    /// </summary>
    public interface IUpdaterDal
    {
        LightDbCatalogManager CatalogManager { get; }
        HttpService HttpService { get; }
        Task<AppPackageCatalog> InitializeAppPackageCatalog<T>(AccessKey i_AccessKey) where T : LiteDbDataAccessLayer, new();
        void GetKeyLessUpdates(ProductRemote i_Product);
        Task DownloadUpdate(AppPackage i_Package, Action<bool> i_BusyChanged);
        Task DownloadCancelUpdate(AppPackage i_Package);
        Task InstallUpdate(AppPackage i_Package, Func<Task> i_Uninstall, IProcessTerminateWindow i_Window);
        Task UninstallPackage(AppPackage i_Package, string i_Command, Action i_Uninstalled);
        Task OpenPackage(AppPackage i_Package);
    }

    /// <summary>
    /// Window that asks the user to close a running host application before an install.
    /// </summary>
    public interface IProcessTerminateWindow
    {
        void Show();
        void Close();
        Process ProcessToTerminate { get; set; }
        /// <summary>
        /// Set by the window when the user closed it without terminating the process.
        /// </summary>
        bool WasCanceled { get; set; }
    }
}
