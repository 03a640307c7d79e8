/*
 * Drives the main updater screen. It holds the update service whose product collections the view
 * binds to, and it builds every command in the service-taking constructor. A download starts
 * through OnDownloadUpdateCommand, and on success it hands the package to InstallUpdateCommand.
 * IsBusy and IsRefreshing are shared flags that the download and refresh paths set and clear, and
 * each change re-evaluates whether RefreshCommand may run. Product actions report to the telemetry
 * client, and the selected tab is kept in settings under "LastTab". Load must run to set IsAdmin.
 */
using Cannoli.Services.MessageBox;
using Cannoli.Services.MessageBox.Types;
using Cannoli.Services.Services;
using Cannoli.UniversalSettings;
using Cannoli.v5_0.Commands;
using GarrolorUpdater.DAL.Helpers;
using GarrolorUpdater.Models;
using GarrolorUpdater.Models.Interfaces;
using NLog;
using Updater.WPF.Core;
using Updater.WPF.Properties;
using Updater.WPF.Services;
using Updater.WPF.Views.OtherVersionsWindow;
using Updater.WPF.Views.ProductEditWindow;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Cannoli.Services;

namespace Updater.WPF.Views.MainView
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Read once per instance from the ProductVersion of the executing assembly's file.
        /// </summary>
        public string Version { get; } = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
        private readonly InstallService _installService;
        private readonly UninstallService _uninstallService;
        private readonly ITelemetryClient _telemetryClient;
        public UpdateServiceViewModel UpdateService { get; set; }
        public RelayCommand RefreshCommand { get; set; }
        public RelayCommand<ProductRemote> OtherVersionsCommand { get; set; }
        public RelayCommand<AppPackage> DownloadUpdateCommand { get; set; }
        public RelayCommand<AppPackage> CancelUpdateCommand { get; set; }
        public RelayCommand<AppPackage> InstallUpdateCommand { get; set; }
        public RelayCommand<AppPackage> OpenCommand { get; set; }
        public RelayCommand<object> EditCommand { get; set; }
        public RelayCommand<AppPackage> EditPackageCommand { get; set; }
        public RelayCommand UpdateUniversalUpdaterCommand { get; set; }
        public RelayCommand<AppPackage> UninstallPackageCommand { get; set; }
        /// <summary>
        /// A new RelayCommand is created each time this property is read.
        /// </summary>
        public RelayCommand<AppPackage> ToggleWhatsNew => new RelayCommand<AppPackage>( DoToggleWhatsNew);

        /// <summary>
        /// When the release-notes value passes IsUrl, it is opened externally and the expanded flag
        /// stays as it is. Otherwise the notes are toggled inline.
        /// </summary>
        private void DoToggleWhatsNew(AppPackage i_Package)
        {
            var url = i_Package.DownloadInfo.RemoteReleaseNotes;

            if (url.IsUrl())
            {
                Process.Start(url);
                return;
            }

            i_Package.IsWhatsNewExpanded = !i_Package.IsWhatsNewExpanded;
        }

        /// <summary>
        /// The refresh predicate reads this flag, so a change must re-run CanExecute or the refresh
        /// button would keep a stale enabled state.
        /// </summary>
        public bool IsBusy
        {
            get { return Get<bool>(); }
            set
            {
                if (Set(value))
                    RaiseButtonBusyCheck();
            }
        }
        public bool IsAdmin
        {
            get { return Get<bool>(); }
            set
            {
                Set(value);
            }
        }

        public bool IsSettingsOpen
        {
            get { return Get<bool>(); }
            set
            {
                Set(value);
            }
        }
        /// <summary>
        /// This has the same re-check as IsBusy, because RefreshCommand's predicate also tests
        /// IsRefreshing.
        /// </summary>
        public bool IsRefreshing
        {
            get { return Get<bool>(); }
            set
            {
                if (Set(value))
                    RaiseButtonBusyCheck();
            }
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public Point MouseCoordinates => new Point(MouseX, MouseY);

        public double MouseX
        {
            get
            {
                return Get<double>();
            }
            set
            {
                Set(value);
            }
        }

        public double MouseY
        {
            get
            {
                return Get<double>();
            }
            set
            {
                Set(value);
            }
        }

        #region Filter Support
        public RelayCommand<string> UpdateSearch { get; set; }
        public RelayCommand UpdateAllCommand { get; set; }
        public RelayCommand<string> LaunchUrlCommand { get; set; }
        public RelayCommand LaunchHelpCommand { get; set; }
        public RelayCommand ToggleViewCommand { get; set; }
        
        #endregion

        /// <summary>
        /// This is a plain auto-property without change notification; the constructor sets it to 7.
        /// </summary>
        public int IntroSpeed { get; set; }

        void RaiseButtonBusyCheck()
        {
            RefreshCommand.RaiseCanExecuteChanged();
        }

        public GlobalSettings GlobalSettings
        {
            get
            {
                return Get<GlobalSettings>();
            }
            set
            {
                Set(value);
            }
        }
        /// <summary>
        /// The tab choice is nullable and is written under "LastTab" on every change. Toggling
        /// flips true and false, but a null value stays null, because !null is null.
        /// </summary>
        public bool? InstalledSelected
        {
            get { return Get<bool?>(); }
            set
            {
                if (Set(value))
                {
                    Settings.Set("LastTab", value);
                    Settings.Save();
                }
            }
        }

        /// <summary>
        /// Loading "LastTab" through the setter changes the initial null. On a first run with
        /// nothing stored, the default true is therefore saved straight back.
        /// </summary>
        public MainViewModel(
            UpdateServiceViewModel i_UpdateService,
            InstallService i_InstallService, 
            UninstallService i_UninstallService,
            GlobalSettings i_GlobalSettings,
            ITelemetryClient i_TelemetryClient
            )
        {
            _installService = i_InstallService;
            _uninstallService = i_UninstallService;
            _telemetryClient = i_TelemetryClient;
            GlobalSettings = i_GlobalSettings;
            
            UpdateService = i_UpdateService;

            // Refresh is allowed only when no download has marked the view busy, no refresh is
            // running, and the collection's IsBusy reports false. The lambda is evaluated lazily,
            // so UpdateService must already be set when CanExecute is first asked.
            RefreshCommand = new RelayCommand(OnRefreshCommand, () => !IsBusy && !IsRefreshing && !UpdateService.AllAppsCollections.IsBusy());
            InstallUpdateCommand = new RelayCommand<AppPackage>(OnInstallPackage);
            OpenCommand = new RelayCommand<AppPackage>(OnOpenCommand);
            EditCommand = new RelayCommand<object>(OnEditCommand);
            EditPackageCommand = new RelayCommand<AppPackage>(OnEditCommand);
            CancelUpdateCommand = new RelayCommand<AppPackage>(OnCancelUpdateCommand);
            DownloadUpdateCommand = new RelayCommand<AppPackage>(OnDownloadUpdateCommand);
            OtherVersionsCommand = new RelayCommand<ProductRemote>(OnShowOtherVersionsCommand);
            UpdateAllCommand = new RelayCommand(OnUpdateAllCommand);
            UpdateSearch = new RelayCommand<string>(OnUpdateSearch);

            UpdateUniversalUpdaterCommand = new RelayCommand(OnUpdateUniversalUpdaterCommand);
            UninstallPackageCommand = new RelayCommand<AppPackage>(OnUninstallPackageCommand);

            LaunchUrlCommand = new RelayCommand<string>(OnLaunchUrlCommand);
            LaunchHelpCommand = new RelayCommand(OnLaunchHelpCommand);

            IsSettingsOpen = false;
            InstalledSelected = Settings.Get("LastTab", true);
            ToggleViewCommand = new RelayCommand(OnToggleView);
            IntroSpeed = 7;
        }

        /// <summary>
        /// The parameterless constructor is used by the design subclass and leaves every command,
        /// service and settings value unset.
        /// </summary>
        public MainViewModel()
        {
        }

        /// <summary>
        /// The language comes from settings, defaulting to "en". It is checked through
        /// LanguageService, and its culture name goes into the help path. The address is tracked
        /// and opened only if it passes IsUrl.
        /// </summary>
        private void OnLaunchHelpCommand()
        {
            var lang = LanguageService.GetValidLanguage(Settings.Get("Language", "en")).CultureInfo.Name;
            var url = $"http://docs.vendor.example/universal_updater/1.0/{lang}/help/Universal_Updater_Help.htm";
            if (!url.IsUrl())
                return;
            _telemetryClient.TrackRequest("Launching Url (" + url + ")", DateTimeOffset.UtcNow, TimeSpan.Zero);
            Process.Start(url);
        }

        /// <summary>
        /// A null link is ignored.
        /// </summary>
        private void OnLaunchUrlCommand(string i_Link)
        {
            if (i_Link == null)
            {
                return;
            }

            // The support token is replaced by one address for English, compared
            // case-insensitively, and by another for every other language. The second string has
            // no $ prefix, so its braces stay literal and are left for DeTokenize.
            if (i_Link.Equals("::LocalizedSupport::"))
            {
                i_Link = Settings.Get("Language", "en").Equals("en", StringComparison.InvariantCultureIgnoreCase) ? "https://support.vendor.example/s/" : "https://www.vendor.example/{Culture.LongName}/service-and-support";
            }

            var url= i_Link.DeTokenize();
            if (!url.IsUrl())
                return;
            _telemetryClient.TrackRequest("Launching Url (" + url + ")", DateTimeOffset.UtcNow, TimeSpan.Zero);
            Process.Start(url);
        }

        private void OnToggleView()
        {
            InstalledSelected = !InstalledSelected;
        }

        /// <summary>
        /// The whole batch runs inside one telemetry operation. OnDownloadUpdateCommand is async
        /// void, so each call returns at its first await, and EndOperation runs once all downloads
        /// have started, not when they finish.
        /// </summary>
        private void OnUpdateAllCommand()
        {
            _telemetryClient.StartOperation(true);
            foreach (var product in UpdateService.InstalledAppsCollections)
            {
                if (product.IsFiltered)
                    continue;

                // The updater's own product is skipped here because it has its own command that
                // downloads UniversalUpdaterPackage.
                if (product.Name == "UniversalUpdater")
                    continue;

                foreach (var package in product.InstalledPackages)
                {
                    // Because && binds tighter than ||, this reads as a non-null package in either
                    // UpdateAvailable or UpdateNotCached.
                    if (package != null && package.State == ProductStates.UpdateAvailable ||
                        package != null && package.State == ProductStates.UpdateNotCached)
                        OnDownloadUpdateCommand(package);
                }
            }
            _telemetryClient.EndOperation();
        }

        /// <summary>
        /// Matching is a case-insensitive substring test done with ToLower. For example, "cal"
        /// keeps "Calendar" visible. Null or empty text clears every filter, and
        /// CalculateAvailableUpdate runs after the flags change.
        /// </summary>
        private void OnUpdateSearch(string i_SearchText)
        {
            foreach (var product in UpdateService.AllAppsCollections)
            {
                if (i_SearchText.IsNullOrEmpty() || product.Name.ToLower().Contains(i_SearchText.ToLower()))
                    product.IsFiltered = false;
                else
                    product.IsFiltered = true;
            }
            UpdateService.CalculateAvailableUpdate();
        }

        /// <summary>
        /// This is public async void so that the keys view can start it. Failures are only logged,
        /// and finally always clears IsRefreshing, which lets the refresh button enable again.
        /// </summary>
        public async void OnRefreshCommand()
        {
            try
            {
                IsRefreshing = true;
                await UpdateService.Refresh(false);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// With no products loaded yet, IsRefreshing is raised so refresh stays disabled. The
        /// download's finally block clears it again.
        /// </summary>
        private void OnUpdateUniversalUpdaterCommand()
        {
            if (!UpdateService.AllAppsCollections.Any())
            {
                IsRefreshing = true;
            }
            DownloadUpdateCommand.Execute(UpdateService.UniversalUpdaterPackage);
        }

        /// <summary>
        /// The install is queued. When its callback runs, the refresh command is re-checked and the
        /// notifications are rebuilt.
        /// </summary>
        private void OnInstallPackage(AppPackage i_Package)
        {
            _installService.SchedulePackage(i_Package, () =>
            {
                RefreshCommand.RaiseCanExecuteChanged();
                UpdateService.RefreshNotifications();
            });
        }

        /// <summary>
        /// The stored uninstall command for the package is passed in. The callback then forgets
        /// that command and runs a refresh so the lists reflect the removal.
        /// </summary>
        private async void OnUninstallPackageCommand(AppPackage i_Package)
        {
            _telemetryClient.TrackRequest("Uninstall package", i_Package);
            await UpdateService.UpdaterDal.UninstallPackage(i_Package, _uninstallService.GetUninstallCommand(i_Package),
                () =>
                {
                    _uninstallService.RemoveUninstallCommand(i_Package);
                    RefreshCommand.Execute(null);
                });
        }

        private async void OnOpenCommand(AppPackage i_Package)
        {
            _telemetryClient.TrackRequest("Launch package", i_Package);

            await UpdateService.UpdaterDal.OpenPackage(i_Package);
        }

        /// <summary>
        /// This accepts either an AppPackage or a DownloadInfo. A DownloadInfo comes from the
        /// other-versions window, so First requires that window to be open. Its selected package's
        /// properties are copied into a new package, and that package gets this DownloadInfo. The
        /// result opens in a modal edit window owned by the main window.
        /// </summary>
        private void OnEditCommand(object i_Package)
        {
            if (i_Package is DownloadInfo)
            {
                var vm = Application.Current.Windows.OfType<OtherVersionsWindow.OtherVersionsWindow>().First().DataContext as OtherVersionsWindowViewModel;
                var package = new AppPackage();
                vm.Selected.CopyPropertiesTo(package);
                package.DownloadInfo = i_Package as DownloadInfo;
                i_Package = package;
            }
            var window = new ProductEditWindow.ProductEditWindow()
            {
                Owner = WindowService.GetMainWindow()
            };
            (window.DataContext as ProductEditWindowViewModel).Package = i_Package as AppPackage;
            window.ShowDialog();
        }

        /// <summary>
        /// finally re-checks the refresh command even when the cancel call throws.
        /// </summary>
        private async void OnCancelUpdateCommand(AppPackage i_Package)
        {
            try
            {
                _telemetryClient.TrackRequest("Cancel Download", i_Package);
                await UpdateService.UpdaterDal.DownloadCancelUpdate(i_Package);
            }
            finally
            {
                RefreshCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The download runs inside a telemetry dependency operation. While it runs, the DAL
        /// callback sets IsBusy, and the install step starts only if no exception escapes.
        /// </summary>
        private async void OnDownloadUpdateCommand(AppPackage i_Package)
        {
            // The state is saved so a cancel can restore it. For example, a package in
            // UpdateAvailable that is cancelled goes back to UpdateAvailable rather than showing
            // Error.
            var previousState = i_Package.State;
            try
            {
                _telemetryClient.StartOperation(false);
                _telemetryClient.TrackEvent("Download package" , i_Package);
                await _telemetryClient.DependencyOperationAsync(async () => 
                {
                    await UpdateService.UpdaterDal.DownloadUpdate(i_Package, (bool i_Busy) =>
                    {
                        IsBusy = i_Busy;
                    });
                }, "Download package" , "Downloading package (" + i_Package.DownloadInfo.RemoteLocation + ")", i_Package);
                InstallUpdateCommand.Execute(i_Package);
            }
            catch (Exception ex) when (ex is GarrolorUpdater.DAL.Models.WebClientDownloadException)
            {
                i_Package.State = ProductStates.Error;
                i_Package.ErrorStateMessage = Updater.WPF.Properties.Resources.MainViewModel_OnDownloadUpdateCommand_Update_no_longer_available;
                Logger.Error(ex.GetBaseException(), $"Failed to download package ({i_Package.DownloadInfo?.RemoteLocation})");
            }
            catch (TaskCanceledException ex)
            {
                i_Package.State = previousState;
                Logger.Trace(String.Format("Download canceled {0}", i_Package.DownloadInfo));
            }
            catch (Exception ex)
            {
                i_Package.State = ProductStates.Error;
                i_Package.ErrorStateMessage = ex.Message;
                Logger.Error(ex.GetBaseException(), $"Fatal error in download of package ({i_Package.DownloadInfo?.RemoteLocation})");
            }
            finally
            {
                // All paths clear both flags and re-check the refresh command, including a forced
                // IsRefreshing from OnUpdateUniversalUpdaterCommand.
                IsRefreshing = false;
                IsBusy = false;
                RefreshCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// This shows the version picker as a modal dialog, and nothing happens unless it returns
        /// true.
        /// </summary>
        private void OnShowOtherVersionsCommand(ProductRemote i_Product)
        {
            var window = new OtherVersionsWindow.OtherVersionsWindow()
            {
                Owner = WindowService.GetMainWindow()
            };
            var vm = (window.DataContext as OtherVersionsWindowViewModel);
            vm.Product = i_Product;
            if (window.ShowDialog() == true)
            {
                // If the selected package's DownloadInfo.Version is lower than its Version, for
                // example 1.0 against 1.1, the user is asked to confirm, and answering No cancels.
                if (vm.Selected.DownloadInfo.Version < vm.Selected.Version)
                {
                    if (new MessageBoxService()
                        .ShowYesNo(Updater.WPF.Properties.Resources.MainViewModel_OnShowOtherVersionsCommand_SelectedVersionIsOlderThanInstalled,Updater.WPF.Properties.Resources.MainViewModel_OnShowOtherVersionsCommand_Uninstall_newer_version , DialogIcons.Info, null) == DialogResults.No)
                        return;
                }
                // The chosen package is marked active before its download starts, and the product
                // is flagged as running another version.
                vm.Selected.IsActive = true;
                DownloadUpdateCommand.Execute(vm.Selected);
                i_Product.AreOtherVersionsActive = true;
            }
        }

        /// <summary>
        /// Returns true when the current Windows identity is in the built-in Administrators role.
        /// </summary>
        private bool IsRunAsAdmin()
        {
            var id = System.Security.Principal.WindowsIdentity.GetCurrent();
            var principal = new System.Security.Principal.WindowsPrincipal(id);
            return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// IsAdmin is set before the base load runs.
        /// </summary>
        public override void Load()
        {
            IsAdmin = IsRunAsAdmin();
            base.Load();
        }
    }
}
