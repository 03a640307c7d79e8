/*
 * Backs the settings page. Bound properties keep their values through the base Get/Set, and the
 * catalog, theme, advanced-settings and log-level setters write to the Settings store and save
 * only when Set reports a change. The log level is also pushed into the running NLog
 * configuration. A language change is confirmed in a dialog before it is saved and the application
 * restarts. Commands change access keys or proxy settings and then refresh the shared
 * UpdateService, and Load later sets the admin flag and theme.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using System.Windows;
using Cannoli.Services.MessageBox;
using Cannoli.Services.MessageBox.Types;
using Cannoli.v5_0.Commands;
using Cannoli.v5_0.Interfaces;
using Cannoli.v5_0.Logging;
using GarrolorUpdater.DAL.Services;
using GarrolorUpdater.Models;
using Cannoli.Services.Models;
using Cannoli.Services.Services;
using Cannoli.UniversalSettings;
using NLog.Config;
using NLog.Targets;
using System.IO;
using Cannoli.v5_0.Base.ViewModels.Dynamic;
using Cannoli.ThemeChanger;
using Updater.WPF.Core;
using Updater.WPF.Properties;
using Updater.WPF.Services;

namespace Updater.WPF.Views.SettingsView
{
    public class SettingsViewModel : ViewModelBase
    {
        public UpdateServiceViewModel UpdateService { get; }
        public GlobalSettings GlobalSettings { get; }
        public RelayCommand ApplyProxySettingsCommand { get; set; }
        public RelayCommand CopyLogCommand { get; set; }
        public RelayCommand ClearAccessKeysCommand { get; set; }
        public RelayCommand LoadAccessKeysCommand { get; set; }
        public Catalogs SelectedCatalog
        {
            get => Get<Catalogs>();
            set
            {
                if (Set(value))
                {
                    Settings.Set("Catalog", value);
                    Settings.Save();
                }
            }
        }
        public bool IsLightTheme
        {
            get => Get<bool>();
            set
            {
                if (Set(value))
                {
                    Settings.Set(() => IsLightTheme);
                    Settings.Save();
                }
            }
        }

        public bool IsAdmin { get => Get<bool>(); set => Set(value); } 

        public bool ShowAdvancedSettings
        {
            get => Get<bool>();
            set
            {
                if (Set(value))
                {
                    Settings.Set("ShowAdvancedSettings", value);
                    Settings.Save();
                }
            }
        }

        public LogLevel LogLevel 
        { 
            get => Get<LogLevel>(); 
            set 
            {
                // An unchanged value returns here, so NLog is not reconfigured and nothing is
                // saved.
                if (!Set(value)) return;

                // Only the first rule that writes to a target named asyncLog, in any letter case,
                // is adjusted; if none exists, the level is still saved below.
                var rule = NLog.LogManager.Configuration.LoggingRules.FirstOrDefault(
                    x => x.Targets.Any(y => y.Name.Equals("asyncLog", StringComparison.InvariantCultureIgnoreCase)));

                if (rule != null)
                {
                    if (value is LogLevel.Off)
                    {
                        // Off disables every level from Trace through Fatal on that rule instead
                        // of mapping to an NLog level.
                        rule.DisableLoggingForLevels(NLog.LogLevel.Trace, NLog.LogLevel.Fatal);
                    }
                    else
                    {
                        // Any other value enables the adapted level up to Fatal; for example, if
                        // the adapter yields Warn, then Warn, Error and Fatal are written.
                        rule.SetLoggingLevels(LogLevelAdapter.Adapt(value), NLog.LogLevel.Fatal);
                    }

                    NLog.LogManager.ReconfigExistingLoggers();
                }

                Settings.Set(nameof(LogLevel), value);
                Settings.Save();
            } 
        } 

        public List<Language> AvailableLanguages
        {
            get => Get<List<Language>>();
            set => Set(value);
        }
        public Language SelectedLanguage
        {
            get => Get<Language>();
            set
            {
                if (IsInDesignMode) return;
                if (SelectedLanguage == value) return;

                var previousLanguage = SelectedLanguage;

                Set(value);

                // The first assignment, made by the constructor, has no previous language, so it
                // never prompts or restarts.
                if (previousLanguage is null) return;

                // The question is queued on the UI dispatcher, so it appears only after this
                // setter has returned.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var answer = new MessageBoxService().ShowYesNo(Resources.SettingsViewModel_SelectedLanguage_Do_you_want_to_switch_languages_, SelectedLanguage.CultureInfo.DisplayName,
                        DialogIcons.Question);
                    if (answer == DialogResults.Yes)
                    {
                        Settings.Set(nameof(Language), SelectedLanguage.Code);
                        Settings.Save();
                        // The restart asks for elevation only when the current process already
                        // runs as administrator.
                        RestartApplication(IsAdmin);
                    }
                    else
                    {
                        // Reverts through Set directly rather than this setter, so declining does
                        // not raise a second prompt.
                        Set(previousLanguage);
                    }
                }));
            }
        }

        private static void RestartApplication(bool i_RunAsAdmin = true)
        {
            SingleInstance<App>.Cleanup();

            var processInfo = new ProcessStartInfo(Application.ResourceAssembly.Location);

            var proc = new Process { StartInfo = processInfo };

            // The runas verb makes Windows request elevation for the new process; it is applied
            // only on major version 6 and later.
            if (i_RunAsAdmin && Environment.OSVersion.Version.Major >= 6)
            {
                proc.StartInfo.Verb = "runas";
            }
            proc.Start();

            Application.Current.Shutdown();
        }

        public SettingsViewModel(UpdateServiceViewModel i_UpdateService, GlobalSettings i_GlobalSettings)
        {
            this.UpdateService = i_UpdateService;
            this.GlobalSettings = i_GlobalSettings;

            this.ApplyProxySettingsCommand = new RelayCommand(this.OnApplyProxySettings);

            AvailableLanguages = LanguageService.AvailableLanguages;
            SelectedLanguage = LanguageService.GetValidLanguage(Settings.Get("Language", "en"));

            CopyLogCommand = new RelayCommand(OnCopyLogCommand);

            ClearAccessKeysCommand = new RelayCommand(OnClearAccessKeys);
            LoadAccessKeysCommand = new RelayCommand(OnLoadAccessKeys);
            // Going through the setters applies the stored log level to NLog at construction, not
            // only when the user changes it later.
            LogLevel = Settings.Get(nameof(LogLevel), LogLevel.Debug);
            ShowAdvancedSettings = Settings.Get(nameof(ShowAdvancedSettings), false);
        }

        private async void OnClearAccessKeys()
        {
            // Clears the in-memory access keys, then refreshes the update service so the change
            // takes effect.
            GarrolorUpdater.Models.AccessKeyLocker.AccessKey.AccessKeys.Clear();
            await UpdateService.Refresh(false);
        }
        private async void OnLoadAccessKeys()
        {
            AccessKeyService.Load();
            await UpdateService.Refresh(false);
        }

        private void OnCopyLogCommand()
        {
            // Opens the folder that holds the application-data log file; any failure to start it
            // is ignored.
            DynamicViewModelBase.Dispatcher.Invoke(() =>
            {
                try
                {
                    Process.Start(Path.GetDirectoryName("UniversalUpdater.log".ToAppDataFilename()));
                }
                catch {}
            });
        }

        private async void OnApplyProxySettings()
        {
            // Saves the whole proxy configuration under "webconfiguration", including the password
            // that SettingsView copies in on every PasswordBox change, before refreshing.
            Settings.Set("webconfiguration", UpdateService.ProxyConfiguration);
            Settings.Save();
            await UpdateService.Refresh(false);
        }

        private static bool IsRunAsAdmin()
        {
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Leaves UpdateService, GlobalSettings and the commands null and reads no settings;
        /// DesignSettingsViewModel is built through this constructor.
        /// </summary>
        public SettingsViewModel()
        {
        }

        public override void Load()
        {
            IsAdmin = IsRunAsAdmin();
            // Light is the default when nothing is stored, and assigning through the setter saves
            // the value back if it changed.
            IsLightTheme = Settings.Get(() => IsLightTheme, true);

            if (!IsLightTheme)
            {
                // The theme is swapped only for the dark setting; a light setting leaves the
                // loaded resources alone.
                ThemeChanger.ApplyTheme(new Uri("/Resources/DarkColors.xaml", UriKind.RelativeOrAbsolute),
                            new Uri("/Resources/LightColors.xaml", UriKind.RelativeOrAbsolute));
            }
        }

        public override void UnLoad()
        {
        }
    }
}
