/*
 * Holds four user preferences as bindable properties, each written to Settings and saved as soon
 * as it changes, plus a read-only Windows 10 check. Each setter calls Set first and stops when it
 * returns false. Otherwise it writes the value under the property's own name and saves
 * immediately. Turning RunInSystemTray on or off also creates or removes the notification-area
 * icon through SystemTrayService. The constructor loads the stored values through these same
 * setters, so a stored or default true for RunInSystemTray creates the tray icon during
 * construction.
 */
using System.Windows;
using Cannoli.UniversalSettings;
using Updater.WPF.Core;

namespace Updater.WPF.Services
{
    /// <summary>
    /// Global settings to be maintained
    /// </summary>
    public class GlobalSettings : ViewModelBase
    {
        /// <summary>
        /// Run service in background on system tray
        /// </summary>
        public bool RunInSystemTray
        {
            get => Get<bool>();
            set
            {
                // A false result from Set ends the setter before anything is written or saved, and
                // before the tray icon is touched.
                if (!Set(value))
                    return;

                Settings.Set(() => RunInSystemTray);
                Settings.Save();

                if (RunInSystemTray)
                {
                    // A current application that is not an App passes null here. ShowSystemTray
                    // returns at once when an icon already exists.
                    SystemTrayService.ShowSystemTray(Application.Current as App);
                    return;
                }

                SystemTrayService.DisposeSystemTray();
            }
        }

        /// <summary>
        /// Allow packages to be installed
        /// </summary>
        public bool AllowInstalls
        {
            get => Get<bool>();
            set
            {
                if (!Set(value))
                    return;

                Settings.Set(() => AllowInstalls);
                Settings.Save();
            }
        }

        /// <summary>
        /// Show toast notifications
        /// </summary>
        public bool ShowToast
        {
            get => Get<bool>();
            set
            {
                if (!Set(value)) return;

                Settings.Set(() => ShowToast);
                Settings.Save();
            }
        }

        /// <summary>
        /// Edit mode enabled
        /// </summary>
        public bool EditMode
        {
            get => Get<bool>();
            set
            {
                if (!Set(value)) return;

                Settings.Set(() => EditMode);
                Settings.Save();
            }
        }

        /// <summary>
        /// Is running on Windows 10
        /// </summary>
        public bool IsWin10 => global::System.Environment.OSVersion.Version.Major >= 10;

        /// <inheritdoc />
        /// <summary>
        /// ctor
        /// </summary>
        public GlobalSettings()
        {
            // Defaults apply only when nothing is stored: tray and installs on, edit mode off, and
            // toasts on only when IsWin10 holds. Tray first, so the icon exists before the other
            // values load.
            RunInSystemTray = Settings.Get(() => RunInSystemTray, true);
            AllowInstalls = Settings.Get(() => AllowInstalls, true);
            ShowToast = Settings.Get(() => ShowToast, IsWin10);
            EditMode = Settings.Get(() => EditMode, false);
        }
    }
}
