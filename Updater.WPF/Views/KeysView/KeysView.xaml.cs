/*
 * Code-behind for the keys view, which loads its XAML content and names KeysViewModel through
 * GetViewModelType as the view model type to use.
 */
using Cannoli.v5_0.Base;
using Cannoli.v5_0.Base.Views;
using System.Windows;

namespace Updater.WPF.Views.KeysView
{
    /// <summary>
    /// Interaction logic for KeysView.xaml
    /// </summary>
    public partial class KeysView : ViewBase
    {
        public KeysView()
        {
            InitializeComponent();
        }

        public override System.Type GetViewModelType()
        {
            return typeof(KeysViewModel);
        }
    }
}
