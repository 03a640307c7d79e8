/*
 * Restores the other-versions window's size and position from the settings when the window loads,
 * and stores and saves them when it closes, under keys prefixed with "OtherWindow.".
 */
using System;
using System.ComponentModel;
using System.Windows;
using Cannoli.UniversalSettings;
using Cannoli.v5_0.Base.Views;

namespace Updater.WPF.Views.OtherVersionsWindow
{
	/// <summary>
	/// Interaction logic for OtherVersionsWindow.xaml
	/// </summary>
	public partial class OtherVersionsWindow : WindowViewBase
	{
		public OtherVersionsWindow() : base(false)
		{
			InitializeComponent();
		}

		public override Type GetViewModelType()
		{
			return typeof(OtherVersionsWindowViewModel);
		}

		private void OtherVersionsWindow_OnLoaded(object i_Sender, RoutedEventArgs i_E)
		{
			// The stored values are applied only when all four have a magnitude above 0.1. Each
			// Get is passed the window's current value as its second argument. If any stored value
			// is zero or near zero, the window keeps its default placement; for example, a saved
			// Left of 0 blocks the whole restore.
			if ((Math.Abs(Settings.Get<double>("OtherWindow.Width", Width)) > 0.1) &&
				(Math.Abs(Settings.Get<double>("OtherWindow.Height", Height)) > 0.1) &&
				(Math.Abs(Settings.Get<double>("OtherWindow.Top", Top)) > 0.1) &&
				(Math.Abs(Settings.Get<double>("OtherWindow.Left", Left)) > 0.1))
			{
				Width		= Settings.Get<double>("OtherWindow.Width", Width);
				Height		= Settings.Get<double>("OtherWindow.Height", Height);
				Top			= Settings.Get<double>("OtherWindow.Top", Top);
				Left		= Settings.Get<double>("OtherWindow.Left", Left);
			}
		}

		/// <summary>
		/// Settings.Save runs after all four values are set, so a single save holds all of them.
		/// </summary>
		private void OtherVersionsWindow_OnClosing(object i_Sender, CancelEventArgs i_E)
		{
			Settings.Set("OtherWindow.Width", Width);
			Settings.Set("OtherWindow.Height", Height);
			Settings.Set("OtherWindow.Top", Top);
			Settings.Set("OtherWindow.Left", Left);
			Settings.Save();
		}
	}
}
