/*
 * Keeps the main window's size, position and state across runs through Cannoli universal settings:
 * Loaded restores the saved geometry if it overlaps any screen's working area, and otherwise
 * places the window at the bottom-right of the primary work area, while Closing saves the geometry
 * and state again. A mediator ShowMainWindow message shows and restores the window. When
 * RunInSystemTray is set, closing collapses the window instead of closing it. WindowStateChanged
 * tells a listener about state changes, the tray hide and the re-show.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Cannoli;
using SystemParameters = System.Windows.SystemParameters;

using NLog;
using Updater.WPF.Mediator;
using EnumMessages = Updater.WPF.Mediator.EnumMessages;
using Updater.WPF.Services;
using System.ComponentModel;
using Updater.WPF.Views.NewsView;
using Cannoli.v5_0.Interfaces;
using Microsoft.Expression.Interactivity.Core;
using Path = System.Windows.Shapes.Path;
using Updater.WPF.Views.MainView;
using Cannoli.v5_0;
using Cannoli.v5_0.Base.Views;
using Cannoli.v5_0.Base.Utilities;
using Updater.WPF.Views.SettingsView;

#endregion

namespace Updater.WPF.Views.MainView
{
	public partial class MainView : WindowViewBase
	{
		/// <summary>
		/// Resolved from the container only outside design mode; it supplies the RunInSystemTray
		/// flag that closing checks.
		/// </summary>
		private readonly GlobalSettings _globalSettings;

		/// <summary>
		/// Invoked on state changes, when the window collapses to the tray and when ShowMainWindow
		/// shows it again.
		/// </summary>
		public Action WindowStateChanged { get; set; }

		public MainView() : base(false)
		{
			InitializeComponent();

			if(Designer.IsInDesignModeStatic == false)
			{
				var mediator = IoC.Current.Container.GetInstance<IMediator>();
				_globalSettings = IoC.Current.Container.GetInstance<GlobalSettings>();
				// The handler puts the window back in the taskbar and makes it visible before
				// restoring it, so a window collapsed to the tray reappears.
				mediator.Register<EnumMessages.WindowEvents>(EnumMessages.WindowEvents.ShowMainWindow, 
					i_Arg =>
					{
						ShowInTaskbar = true;

						Visibility = Visibility.Visible;

						WindowStateChanged?.Invoke();

						// Restoring after it becomes visible returns a minimized or maximized
						// window to its normal state.
						SystemCommands.RestoreWindow(this);
					},
					Options.KeepTargetAlive);
			}
		}

		public override Type GetViewModelType()
		{
			return typeof(MainViewModel);
		}

		private void MainView_OnLoaded( object i_Sender, RoutedEventArgs i_E )
		{
			// Saved geometry is applied only when IsOnScreen finds it visible; with nothing saved,
			// the defaults are 800x600 at 100,100.
			if ( IsOnScreen() )
			{
				Width = Cannoli
				  .UniversalSettings
				  .Settings
				  .Get( ()                      => Width,      800 );
				Height = Cannoli
				  .UniversalSettings
				  .Settings
				  .Get( ()                      => Height,  600 );
				Top = Cannoli
				  .UniversalSettings
				  .Settings
				  .Get( ()                      => Top,  100 );
				Left = Cannoli
				  .UniversalSettings
				  .Settings
				  .Get( ()                      => Left, 100 );
				// The state is stored as a string under a fixed key, and the current state is the
				// fallback.
				WindowState = Cannoli
				  .UniversalSettings
				  .Settings
				  .Get( "WindowState", WindowState );
			}
			else
			{
				// Uses the current Width and Height, not the saved ones: with a 1920x1040 work
				// area and an 800x600 window, Left = 1120 and Top = 440.
				var workingArea = SystemParameters.WorkArea;
				Left = workingArea.Right - Width;
				Top = workingArea.Bottom - Height;
			}
		}

		public bool IsOnScreen()
		{
			// Built from the saved values truncated to int, not the live ones; any overlap with
			// any screen's working area counts as on screen.
			var windowRect = new Rectangle
						(
						 (int)Cannoli
						   .UniversalSettings
						   .Settings
						   .Get( () => Left, 100 ),
						 (int)Cannoli
						   .UniversalSettings
						   .Settings.Get( () => Top, 100 ),
						 (int)Cannoli
						   .UniversalSettings
						   .Settings.Get( () => Width, 800 ),
						 (int)Cannoli
						   .UniversalSettings
						   .Settings.Get( () => Height, 600 )
						);
			return System
			 .Windows
			 .Forms
			 .Screen
			 .AllScreens
			 .Any(i_X => i_X.WorkingArea.IntersectsWith( windowRect ));
		}

		/// <summary>
		/// Listeners are told before the base class raises StateChanged.
		/// </summary>
		protected override void OnStateChanged( EventArgs i_E )
		{
			WindowStateChanged?.Invoke();
			
			base.OnStateChanged( i_E );
		}

		private void MainView_OnClosing( object i_Sender, CancelEventArgs i_E )
		{
			// Geometry is saved on every close, including one cancelled below for tray mode, so
			// the next load sees the latest placement.
			Cannoli
			  .UniversalSettings
			  .Settings
			  .Set( () => Width );
			Cannoli
			  .UniversalSettings
			  .Settings
			  .Set( () => Height );
			Cannoli
			  .UniversalSettings
			  .Settings
			  .Set( () => Top );
			Cannoli
			  .UniversalSettings
			  .Settings
			  .Set( () => Left );
			Cannoli
			  .UniversalSettings
			  .Settings
			  .Set( "WindowState", WindowState.ToString() );
			// Persists only after all five values have been set.
			Cannoli
			  .UniversalSettings
			  .Settings.Save();

			// In tray mode the close is cancelled and the window only collapsed, so it stays alive
			// until ShowMainWindow shows it again.
			if ( _globalSettings.RunInSystemTray )
			{
				Visibility = Visibility.Collapsed;

				WindowStateChanged?.Invoke();

				i_E.Cancel = true;
			}
		}
	}
}
