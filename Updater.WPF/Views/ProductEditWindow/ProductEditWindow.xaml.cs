/*
 * Restores this window's saved size and position when it loads, and stores them again when it
 * closes. Both go through the shared Settings store under "ProductEditWindow." keys.
 */
using System;
using System.Windows;
using Cannoli.v5_0.Base.Views;
using Cannoli.UniversalSettings;

namespace Updater.WPF.Views.ProductEditWindow
{
    /// <summary>
    /// Interaction logic for ProductEditWindow.xaml
    /// </summary>
    public partial class ProductEditWindow
    {
        public ProductEditWindow()
            : base(false)
        {
            this.InitializeComponent();
        }

        public override Type GetViewModelType() => typeof(ProductEditWindowViewModel);

        private void ProductEditWindow_OnLoaded(object i_Sender, RoutedEventArgs i_E)
        {
            // Each read falls back to the window's current value. If any of the four values,
            // stored or fallback, is within 0.1 of zero, all four stay as they are; for example, a
            // saved Left of 0 skips the whole restore.
            if (Math.Abs(Settings.Get("ProductEditWindow.Width", Width)) > 0.1 &&
                Math.Abs(Settings.Get("ProductEditWindow.Height", Height)) > 0.1 &&
                Math.Abs(Settings.Get("ProductEditWindow.Top", Top)) > 0.1 &&
                Math.Abs(Settings.Get("ProductEditWindow.Left", Left)) > 0.1)
            {
                Width = Settings.Get("ProductEditWindow.Width", Width);
                Height = Settings.Get("ProductEditWindow.Height", Height);
                Top = Settings.Get("ProductEditWindow.Top", Top);
                Left = Settings.Get("ProductEditWindow.Left", Left);
            }
        }

        private void ProductEditWindow_OnClosing(object i_Sender, System.ComponentModel.CancelEventArgs i_E)
        {
            // All four values are written before the single Save call, so they are persisted
            // together.
            Settings.Set("ProductEditWindow.Width", Width);
            Settings.Set("ProductEditWindow.Height", Height);
            Settings.Set("ProductEditWindow.Top", Top);
            Settings.Set("ProductEditWindow.Left", Left);
            Settings.Save();
        }
    }
}
