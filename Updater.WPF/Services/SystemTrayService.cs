/*
 * Owns the single notification-area icon, with its Open and Exit menu, and shows or hides the main
 * window from it. The static constructor gets the mediator from the IoC container and subscribes
 * to notification-count and connection-status messages. These change the icon or its text only
 * while an icon exists. ShowSystemTray creates the icon once and hooks app exit and unhandled
 * dispatcher exceptions to DisposeSystemTray. That method clears the field, so a later
 * ShowSystemTray can create the icon again. A double-click, a balloon click or the Open item all
 * reach OnShowUiCommand.
 */
using Cannoli.v5_0;
using Cannoli.v5_0.Interfaces;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Resources;
using Cannoli.UniversalSettings;
using NLog;
using Updater.WPF.Mediator;
using Updater.WPF.Mediator.EnumMessages;
using Updater.WPF.Properties;
using Updater.WPF.Views.MainView;
using WebSocket4Net;
using MenuItem = System.Windows.Forms.MenuItem;
using Application = System.Windows.Application;

namespace Updater.WPF.Services
{
	/// <summary>
	/// System tray service
	/// </summary>
	public static class SystemTrayService
	{
		/// <summary>
		/// Null means no icon is shown. Every handler and DisposeSystemTray check this first.
		/// </summary>
		static NotifyIcon _notifyIcon;
		static readonly IMediator Mediator;
		/// <summary>
		/// Kept in a field so the window-state callback and OnShowUiCommand can switch its label
		/// between Open and Hide.
		/// </summary>
		static MenuItem _menuOpen;

		/// <summary>
		/// Ctor
		/// </summary>
		static SystemTrayService()
		{
			Mediator = IoC.Current.Container.GetInstance<IMediator>();
            Mediator.Register<string>("OnNotificationAdded", OnNotificationAdded);
            Mediator.Register<string>("ConnectionStatusUpdate", OnStatusUpdate);
        }

		static void OnNotificationAdded(object i_Count)
		{
			if (_notifyIcon == null)
				return;

			// The payload is unboxed as a nullable int, so a null payload passes null to
			// DrawNumber.
			_notifyIcon.Icon = GraphicsService.DrawNumber((int?)i_Count);
		}

		static void OnStatusUpdate(object i_State)
		{
			if (_notifyIcon == null) return;

		    // A payload that is not a WebSocketState becomes the enum's zero value here.
		    var state = (i_State as WebSocketState?).GetValueOrDefault();

            switch (state)
            {
                case WebSocketState.Connecting:
                case WebSocketState.Closed:
                    _notifyIcon.Icon = GraphicsService.DrawBang();
                    _notifyIcon.Text = Resources.SystemTrayService_OnStatusUpdate_Not_Connected___Unable_to_connect_to_update_server;
                    break;
                // Other states reset only the tooltip text. The icon keeps whatever was last drawn
                // until a count message redraws it.
                default:
                    _notifyIcon.Text = Resources.SystemTrayService_ShowSystemTray_Garrolor_Universal_Updater;
                    break;
            }
		}

        /// <summary>
        /// Creates the right-click context menu
        /// </summary>
        /// <returns></returns>
        static ContextMenu CreateContextMenu()
        {
            _menuOpen = new MenuItem
            {
                DefaultItem = true,
                Text = Resources.SystemTrayService_CreateContextMenu_Open
            };
            _menuOpen.Click += (i_Sender, i_Args) => OnShowUiCommand();

            var menuExit = new MenuItem(Resources.SystemTrayService_CreateContextMenu_Exit);
            menuExit.Click += (i_Sender, i_Args) => OnQuitCommand();

            // A WinForms menu item whose text is "-" is drawn as a separator line.
            var menuSeparator = new MenuItem("-");

            var menu = new ContextMenu
            {
                MenuItems =
                {
                    _menuOpen,
                    menuSeparator,
                    menuExit
                }
            };

            return menu;
        }

		/// <summary>
		/// Show the system tray icon
		/// </summary>
		public static void ShowSystemTray(App i_App)
		{
			if (_notifyIcon != null) return;

			_notifyIcon = new NotifyIcon
			{
				Icon = Resources.TrayIcon,
				ContextMenu = CreateContextMenu(),
				Visible = true,
				Text =  Resources.SystemTrayService_ShowSystemTray_Garrolor_Universal_Updater
			};

			_notifyIcon.DoubleClick += (i_Sender, i_Args) => OnShowUiCommand();
			_notifyIcon.BalloonTipClicked += (i_Sender, i_Args) => OnShowUiCommand();

			i_App.Exit += (i_Sender, i_Args) => DisposeSystemTray();
			i_App.DispatcherUnhandledException += (i_Sender, i_Args) => DisposeSystemTray();

			// The callback is attached only when none is set yet. It keeps the menu label in step
			// with the window: Open while the window is minimized or not visible, Hide otherwise.
			if (Application.Current.MainWindow is MainView mainView && mainView.WindowStateChanged == null) 
				mainView.WindowStateChanged = () =>
				{
					if (Application.Current.MainWindow.WindowState == WindowState.Minimized || Application.Current.MainWindow.Visibility != Visibility.Visible)
						_menuOpen.Text = Resources.SystemTrayService_CreateContextMenu_Open;
					else
						_menuOpen.Text = Resources.SystemTrayService_ShowSystemTray_Hide;
				};
		}

        /// <summary>
        /// Quits the current application
        /// </summary>
        static void OnQuitCommand()
        {
            Application.Current.Shutdown();
        }

		/// <summary>
		/// Disposes the system try icon
		/// </summary>
		public static void DisposeSystemTray()
		{
			if (_notifyIcon == null) return;

			// The icon image is disposed before the NotifyIcon. Setting the field to null lets
			// later messages skip their work and lets ShowSystemTray build a new icon.
			_notifyIcon.Icon?.Dispose();
			_notifyIcon?.Dispose();
			_notifyIcon = null;
		}

        //<summary>
        //Checks if the application is active
        //</summary>
        public static bool ApplicationIsActivated()
        {
            var activatedHandle = GetForegroundWindow();
            if (activatedHandle == IntPtr.Zero) {
                return false;       // No window is currently activated
            }

            int procId = System.Diagnostics.Process.GetCurrentProcess().Id;
            // Finds the process that owns the foreground window and compares it with this
            // process's id.
            GetWindowThreadProcessId(activatedHandle, out var activeProcId);

            return activeProcId == procId;
        }

        //<summary>
        //Open/minimize/activate the main UI
        //</summary>
        public static void OnShowUiCommand()
        {
            // Setting Topmost to true and then back to false raises the window above the others
            // without leaving it always on top.
            void Refresh()
            {
                Application.Current.MainWindow.Activate();
                Application.Current.MainWindow.Topmost = true;
                Application.Current.MainWindow.Topmost = false;
            }

            // If no main window exists, a MainView is created first, so the checks below always
            // have a window.
            if (Application.Current.MainWindow == null)
                Application.Current.MainWindow = new MainView();

            // Cases in order. Visible, inactive and minimized: restore and bring forward. Visible
            // and inactive: bring forward. Visible and active: hide it and set the label to Open.
            // Not visible: send ShowMainWindow through the mediator.
            if (Application.Current.MainWindow.Visibility == Visibility.Visible && !ApplicationIsActivated() && Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                Application.Current.MainWindow.WindowState = WindowState.Normal;
                Refresh();
            }
            else if (Application.Current.MainWindow.Visibility == Visibility.Visible && !ApplicationIsActivated())
                Refresh();
            else if (Application.Current.MainWindow.Visibility == Visibility.Visible)
            {
                _menuOpen.Text = Resources.SystemTrayService_CreateContextMenu_Open;
                Application.Current.MainWindow.Visibility = Visibility.Hidden;
            }
            else
                Mediator.TriggerColleagues(WindowEvents.ShowMainWindow);
        }

        [DllImport("USER32.DLL")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowThreadProcessId(IntPtr i_Handle, out int i_ProcessId);
	}
}
