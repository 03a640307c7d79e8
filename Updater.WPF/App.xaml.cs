using System.Globalization;
using System.Threading;
using System.Windows;
using Cannoli.Services.Services;
using Cannoli.UniversalSettings;
using Cannoli.v5_0;
using Cannoli.v5_0.Interfaces;
using GarrolorUpdater.Models.Interfaces;
using Unity;
using Updater.WPF.Services;
using Updater.WPF.Utilities;
using Updater.WPF.Views.MainView;

namespace Updater.WPF
{
    /// <summary>
    /// The program's start: one instance only, the UI language from the settings, the shared
    /// services in the container, then the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs i_Args)
        {
            base.OnStartup(i_Args);

            if (!SingleInstance<App>.InitializeAsFirstInstance("Garrolor.UniversalUpdater"))
            {
                Shutdown();
                return;
            }

            var culture = LanguageService.GetValidLanguage(Settings.Get("Language", "en")).CultureInfo;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;

            // Singletons are built on first use: the main window's view model pulls them in, after
            // the window has become Application.MainWindow, which the tray icon hooks into.
            var container = IoC.Current.Container;
            container.RegisterInstance<IMediator>(new Cannoli.v5_0.Mediator());
            container.RegisterInstance<ITelemetryClient>(AnalyticsService.Client);
            container.RegisterSingleton<GlobalSettings>();
            container.RegisterSingleton<WebSocketService>();
            container.RegisterSingleton<UpdateServiceViewModel>();
            container.RegisterSingleton<InstallService>();
            container.RegisterSingleton<UninstallService>();
            container.RegisterSingleton<MainViewModel>();

            UpdateNoticiationService.Initialize("Garrolor.UniversalUpdater");

            MainWindow = new MainView();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs i_Args)
        {
            SingleInstance<App>.Cleanup();
            base.OnExit(i_Args);
        }
    }
}
