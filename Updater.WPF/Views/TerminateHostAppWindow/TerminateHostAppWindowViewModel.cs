/*
 * Stateless view model for the terminate window; both the Load and UnLoad overrides are empty.
 */
using Updater.WPF.Core;

namespace Updater.WPF.Views.TerminateHostAppWindow
{
    public class TerminateHostAppWindowViewModel : ViewModelBase
    {
        public TerminateHostAppWindowViewModel()
        {
            
        }


        public override void Load()
        {
        }

        public override void UnLoad()
        {
        }
    }
}
