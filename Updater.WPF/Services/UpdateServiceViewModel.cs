/*
 * A view model that loads the package catalog and keeps app lists, article feeds, update counts
 * and the updater's own update state ready for a WPF view. Refresh is the central path: it checks
 * the network, skips a call while the app collection is busy, loads the catalog inside telemetry
 * operations, starts the web socket, rebuilds the collections on the dispatcher, finds the
 * UniversalUpdater package and splits the article feed. Refresh is started by setting ViewScope,
 * by a seven-day timer and by socket messages. Socket messages also prune the download cache and
 * raise toasts for pending installed packages. An Open connection status triggers
 * RefreshNotifications, which publishes the pending-update count only while the socket is
 * connected.
 */
using Cannoli.UniversalSettings;
using GarrolorUpdater.DAL;
using GarrolorUpdater.DAL.Helpers;
using GarrolorUpdater.DAL.Interfaces;
using GarrolorUpdater.DAL.LightDb;
using GarrolorUpdater.DAL.Services;
using GarrolorUpdater.Models;
using GarrolorUpdater.Models.Enums;
using GarrolorUpdater.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Cannoli.Services.MessageBox;
using Cannoli.v5_0.Interfaces;
using Updater.WPF.Core;
using Updater.WPF.Utilities;
using Updater.WPF.ViewModels;
using NLog;
using WebSocket4Net;
using Models = GarrolorUpdater.Models;

namespace Updater.WPF.Services
{
    public class UpdateServiceViewModel : ViewModelBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly GlobalSettings _globalSettings;
        private readonly WebSocketService _webSocketService;
        private readonly IMediator _mediator;
        private readonly ITelemetryClient _telemetryClient;
        /// <summary>
        /// Fires OnHeartbeatRefresh first after seven days and then every seven days.
        /// </summary>
        private readonly System.Threading.Timer _safetyTimer;
        public IUpdaterDal UpdaterDal { get; }
        public GlobalProperties GlobalProperties { get; set; }
        /// <summary>
        /// Set only by Refresh, from the UniversalUpdater product entry that matches this build's
        /// configuration.
        /// </summary>
        public AppPackage UniversalUpdaterPackage { get => Get<AppPackage>(); private set => Set(value); }
        /// <summary>
        /// A value that Set accepts and that is not null starts Refresh without awaiting it, so
        /// failures surface through Refresh's own catch block.
        /// </summary>
        public ViewScopeViewModel ViewScope { get => Get<ViewScopeViewModel>(); set { if (!Set(value) || value == null || IsInDesignMode) return; Refresh(); } }
        public bool IsUpdateAvailable { get => Get<bool>(); set => Set(value); }
        public bool IsOffline { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// Filled in the constructor with one entry per ViewScopes value.
        /// </summary>
        public List<ViewScopeViewModel> ViewScopeViewModels { get; set; } = new List<ViewScopeViewModel>();
        public int AvailableUpdateCount { get => Get<int>(); set => Set(value); }
        public WebConfiguration ProxyConfiguration { get => Get<WebConfiguration>(); set => Set(value); }
        public ObservableCollection<ProductRemote> AllAppsCollections { get => Get<ObservableCollection<ProductRemote>>(); set => Set(value); }
        public ObservableCollection<ProductRemote> InstalledAppsCollections { get => Get<ObservableCollection<ProductRemote>>(); set => Set(value); }
        public List<Article> Articles { get => Get<List<Article>>(); set => Set(value); }
        public List<Article> HeadlineArticles { get => Get<List<Article>>(); set => Set(value); }
        public DateTime LastChecked { get => Get<DateTime>(); set => Set(value); }
        /// <summary>
        /// Written in Refresh's finally block, so it records the source of the last attempt even
        /// when that attempt failed or stopped early.
        /// </summary>
        public bool LastCheckedWasFromSocket { get => Get<bool>(); set => Set(value); }

        public UpdateServiceViewModel(GlobalSettings i_GlobalSettings, WebSocketService i_WebSocketService, IMediator i_Mediator, ITelemetryClient i_TelemetryClient)
        {
            // In the designer every field stays unset, and the timer and socket hooks are never
            // created.
            if (IsInDesignMode) return;
            _globalSettings = i_GlobalSettings;
            _webSocketService = i_WebSocketService;
            _mediator = i_Mediator;
            _telemetryClient = i_TelemetryClient;
            // The same proxy settings object is shared by the DAL created below and by the socket
            // service.
            ProxyConfiguration = Settings.Get<WebConfiguration>("webconfiguration", new WebConfiguration());
            UpdaterDal = new UpdaterDal(new LightDbCatalogManager(), ProxyConfiguration);

            AccessKeyService.Load();
            // Each enum value gets an entry labelled with its enum name.
            foreach (ViewScopes item in System.Enum.GetValues(typeof(ViewScopes)))
                ViewScopeViewModels.Add(new ViewScopeViewModel() { ViewScope = item, Label = item.ToString() });

            // Assigning ViewScope starts Refresh here, before the collections and socket hooks
            // below exist. The null check on AllAppsCollections in Refresh lets that first call
            // get past its busy test.
            ViewScope = ViewScopeViewModels.FirstOrDefault(i_X => i_X.ViewScope == ViewScopes.Available);
            AllAppsCollections = new ObservableCollection<ProductRemote>();
            InstalledAppsCollections = new ObservableCollection<ProductRemote>();

            _webSocketService.ProxyConfiguration = ProxyConfiguration;
            _webSocketService.MessageReceivedAction = OnSocketRefreshCatalog;
            _safetyTimer = new System.Threading.Timer(OnHeartbeatRefresh, null, TimeSpan.FromDays(7), TimeSpan.FromDays(7));

            // The message name is typed as string; the payload arrives as object, so the cast
            // matches the boxed WebSocketState that the socket and Refresh send.
            _mediator.Register<string>("ConnectionStatusUpdate", i_State => { if (i_State as WebSocketState? == WebSocketState.Open) RefreshNotifications(); });
        }

        private async void OnHeartbeatRefresh(object i_State)
        {
            // The timer ticks on the thread pool, but CheckHealth adds and removes Application.Exit
            // handlers, which WPF allows only on the application's thread.
            await WindowService.RunOnUi(() => { _webSocketService.CheckHealth(); return Refresh(); });
        }

        /// <summary>
        /// Unpacks the socket message into a map keyed by package identity, then refreshes with
        /// i_FromSocket set. That flag makes LastCheckedWasFromSocket true and passes false as the
        /// socket service's second Initialize argument.
        /// </summary>
        private async void OnSocketRefreshCatalog(string i_Message)
        {
            Dictionary<string, Models.DownloadInfo> updates = _webSocketService.UnpackServerWorkPacket(i_Message);
            await Refresh(true);
            try
            {
                CleanDownloadCache();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Could not properly clean past downloads");
            }

            // Toasts are raised only when the settings enable them and report Windows 10.
            if (InstalledAppsCollections == null || !_globalSettings.ShowToast || !_globalSettings.IsWin10)
                return;
            // For each identity in the packet, every installed product is searched. A toast is
            // raised only where the matching package is still Pending after the refresh.
            foreach (string identity in updates.Keys)
            {
                foreach (ProductRemote model in InstalledAppsCollections)
                {
                    // Identities are compared case-insensitively.
                    AppPackage currentPackage = model.Packages.FirstOrDefault(x => x.Identity.Equals(identity, StringComparison.InvariantCultureIgnoreCase));
                    if (currentPackage == null || currentPackage.State != ProductStates.Pending)
                        continue;
                    _telemetryClient.TrackEvent("Socket update received", currentPackage);
                    UpdateNoticiationService.CreateToast(currentPackage);
                }
            }
        }
        public async Task Refresh(bool i_FromSocket = false)
        {
            // Only a refresh that opened the telemetry operation ends it, so an offline or skipped
            // call does not close the operation of a refresh still loading.
            var operationStarted = false;
            try
            {
                // When offline, Closed is broadcast to colleagues and no catalog load is
                // attempted.
                IsOffline = !UpdaterDal.HttpService.IsNetworkLikelyAvailable();
                if (IsOffline)
                {
                    await _mediator.NotifyColleagues("ConnectionStatusUpdate", WebSocketState.Closed);
                    return;
                }
                // A refresh that arrives while the collection is busy is dropped rather than
                // queued.
                if (AllAppsCollections != null && AllAppsCollections.IsBusy())
                    return;

                _telemetryClient.StartOperation();
                operationStarted = true;
                _telemetryClient.TrackEvent("Refresh catalog");
                AppPackageCatalog appPackageCatalog = null;
                await _telemetryClient.DependencyOperationAsync(async () =>
                {
                    appPackageCatalog = await UpdaterDal.InitializeAppPackageCatalog<LiteDbDataAccessLayer>(AccessKeyLocker.AccessKey);
                }, "Refresh Catalog");

                // A null catalog ends the refresh quietly; the finally block still closes the
                // operation.
                if (appPackageCatalog == null)
                    return;

                // Only the first GlobalProperties record is read. A missing record or missing key
                // leaves the settings and analytics untouched.
                GlobalProperties = UpdaterDal.CatalogManager.UpdateManger.Database.ReadAll<GlobalProperties>().FirstOrDefault();
                string aiKey = GlobalProperties?.Properties.GetValueOrDefault("GlobalApplicationInsightsKey", string.Empty);
                if (aiKey.IsNotNullOrEmpty())
                {
                    // The key is stored encrypted. The open operation is ended before analytics is
                    // reinitialized and a new one is started afterwards, so exactly one operation
                    // is open for the finally block to end.
                    Settings.Set("AIKey", CodedHelper.Encrypt(aiKey));
                    Settings.Save();
                    _telemetryClient.EndOperation();
                    AnalyticsService.Initialize();
                    _telemetryClient.StartOperation();
                }

                await _telemetryClient.DependencyOperationAsync(async () => await _webSocketService.Initialize(UpdaterDal, !i_FromSocket), "Initialize Socket");

                // The bound collections are cleared and refilled on the UI dispatcher.
                await Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    LastChecked = DateTime.Now;
                    AllAppsCollections.Clear();
                    InstalledAppsCollections.Clear();
                    // Every product goes into AllAppsCollections. A product goes into
                    // InstalledAppsCollections at most once, as soon as any of its packages is
                    // installed; the break stops a product with two installed packages from being
                    // added twice.
                    foreach (ProductRemote model in appPackageCatalog.Apps)
                    {
                        AllAppsCollections.Add(model);
                        foreach (AppPackage package in model.Packages)
                        {
                            if (!package.IsInstalled)
                                continue;
                            InstalledAppsCollections.Add(model);
                            break;
                        }
                    }
                    // Runs after both lists are rebuilt, so the published count reflects the new
                    // catalog.
                    RefreshNotifications();
                });

                ProductRemote universalUpdater = UpdaterDal.CatalogManager.UpdateManger.GetProduct("UniversalUpdater");
                if (universalUpdater != null)
                {
                    UpdaterDal.GetKeyLessUpdates(universalUpdater);
                    // The identity is "UniversalUpdater/" followed by the build configuration
                    // passed through WinToUnix.
                    string currentIdentity = $"UniversalUpdater/{AssemblyInfoHelper.GetConfiguration().WinToUnix()}";
                    UniversalUpdaterPackage = universalUpdater.Packages.FirstOrDefault(x => x.Identity.Equals(currentIdentity, StringComparison.InvariantCultureIgnoreCase));
                    // False when no package matches. If the product itself is absent, the previous
                    // value is kept.
                    IsUpdateAvailable = UniversalUpdaterPackage?.State == ProductStates.Pending;
                }

                await _telemetryClient.DependencyOperationAsync(async () =>
                {
                    WebContentService contentService = new WebContentService();
                    await contentService.LoadFeedConfiguration(UpdaterDal);
                    List<Article> articles = await contentService.GetArticles();
                    // The first five articles become headlines and the rest become the list. For
                    // example, 8 articles give 5 headlines and 3 list items, while 3 articles give
                    // 3 headlines and an empty list.
                    if (articles.Count <= 5)
                    {
                        Articles = new List<Article>();
                        HeadlineArticles = articles;
                        return;
                    }
                    HeadlineArticles = articles.Take(5).ToList();
                    Articles = articles.Skip(5).ToList();
                }, "Initialize Articles");
            }
            catch (Exception e)
            {
                // The innermost exception's message is shown to the user and also logged.
                new MessageBoxService().ShowError(e.GetBaseException().Message);
                Logger.Error(e.GetBaseException());
            }
            finally
            {
                if (operationStarted)
                    _telemetryClient.EndOperation();
                LastCheckedWasFromSocket = i_FromSocket;
            }
        }
        /// <summary>
        /// Counts packages, not products. A visible product with two installed, pending packages
        /// adds 2, and filtered products add nothing. The total is stored in AvailableUpdateCount
        /// and also returned.
        /// </summary>
        public int CalculateAvailableUpdate()
        {
            AvailableUpdateCount = 0;
            foreach (ProductRemote item in AllAppsCollections)
            foreach (AppPackage package in item.Packages)
                if (package.IsInstalled && package.IsUpdatePending && !item.IsFiltered)
                    AvailableUpdateCount++;
            return AvailableUpdateCount;
        }
        /// <summary>
        /// Works on a background task. It collects the files to keep, then deletes every other file
        /// anywhere under the download cache. Files are matched by file name only, against
        /// LocalFilename.
        /// </summary>
        private void CleanDownloadCache()
        {
            Task.Run(() =>
            {
                // Installed packages keep their DownloadInfo and BaselineDownloadInfo files. A
                // name can be added more than once, which does not affect the Contains test below.
                List<string> safe = new List<string>();
                foreach (string file in System.IO.Directory.EnumerateFiles("".ToDownloadCache(), "*.*", System.IO.SearchOption.AllDirectories))
                    foreach (ProductRemote remote in InstalledAppsCollections)
                        foreach (AppPackage package in remote.InstalledPackages)
                        {
                            if (package.DownloadInfo != null && package.DownloadInfo.LocalFilename.Equals(System.IO.Path.GetFileName(file)))
                                safe.Add(file);
                            if (package.BaselineDownloadInfo != null && package.BaselineDownloadInfo.LocalFilename.Equals(System.IO.Path.GetFileName(file)))
                                safe.Add(file);
                        }

                ProductRemote universalUpdater = UpdaterDal.CatalogManager.UpdateManger.GetProduct("UniversalUpdater");
                if (universalUpdater != null)
                {
                    // For UniversalUpdater, only the DownloadInfo files of installed packages are
                    // kept, not baseline files.
                    UpdaterDal.GetKeyLessUpdates(universalUpdater);
                    safe.AddRange(System.IO.Directory.EnumerateFiles("".ToDownloadCache(), "*.*", System.IO.SearchOption.AllDirectories)
                                                     .SelectMany(cacheFile => universalUpdater.InstalledPackages, (cacheFile, appPackage) 
                                                                 => new { cacheFile, appPackage }).Where(e => e.appPackage.DownloadInfo != null && e.appPackage.DownloadInfo.LocalFilename.Equals(System.IO.Path.GetFileName(e.cacheFile))).Select(e => e.cacheFile));
                }

                // Also keeps the newest-named file in each folder, so a file is kept even when no
                // package references it.
                SearchPath(safe, "".ToDownloadCache());
                foreach (string file in System.IO.Directory.EnumerateFiles("".ToDownloadCache(), "*.*", System.IO.SearchOption.AllDirectories))
                {
                    if (safe.Contains(file))
                        continue;
                    Logger.Debug($"Deleting orphaned downloadCache ({file})");
                    System.IO.File.Delete(file);
                }
            });
        }
        /// <summary>
        /// Walks subfolders of i_Path. A folder with no direct files is searched deeper. A folder
        /// with files contributes the file whose path sorts last and is not descended into; for
        /// example, a folder holding a.zip and b.zip keeps b.zip.
        /// </summary>
        private static void SearchPath(List<string> i_Safe, string i_Path)
        {
            foreach (string path in System.IO.Directory.EnumerateDirectories(i_Path))
            {
                if (!System.IO.Directory.EnumerateFiles(path).Any())
                {
                    SearchPath(i_Safe, path);
                    continue;
                }

                string final = System.IO.Directory.EnumerateFiles(path).OrderByDescending(i_X => i_X).First();
                if (!i_Safe.Contains(final))
                    i_Safe.Add(final);
            }
        }
        /// <summary>
        /// Publishes through Mediator rather than the injected _mediator, and only while the socket
        /// reports a connection. The count is recalculated on each call.
        /// </summary>
        public void RefreshNotifications()
        {
            if (_webSocketService.WebSocket.IsConnected) Mediator.NotifyColleagues("OnNotificationAdded", CalculateAvailableUpdate());
        }
    }
}
