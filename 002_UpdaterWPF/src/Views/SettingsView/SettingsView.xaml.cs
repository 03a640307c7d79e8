using System;
using System.Windows;
using Cannoli.v5_0.Base.Views;
using Cannoli.Services.Services;
using Cannoli.ThemeChanger;

namespace Updater.WPF.Views.SettingsView
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : ViewBase
    {
        /// <summary>
        /// The settings page has no code-behind logic; all behaviour lives in SettingsViewModel.
        /// </summary>
        public SettingsView()
        {
            this.InitializeComponent();
        }

        public override Type GetViewModelType() => typeof(SettingsViewModel);
    }
}
