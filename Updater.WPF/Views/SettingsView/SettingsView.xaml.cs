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
        /// The settings page's behaviour lives in SettingsViewModel; the code-behind only hands on the
        /// proxy password, which WPF cannot bind.
        /// </summary>
        public SettingsView()
        {
            this.InitializeComponent();
        }

        public override Type GetViewModelType() => typeof(SettingsViewModel);

        private void PasswordBox_OnPasswordChanged(object i_Sender, RoutedEventArgs i_E)
        {
            ((SettingsViewModel)this.DataContext).UpdateService.ProxyConfiguration.Password = this.passwordBox.Password;
        }
    }
}
