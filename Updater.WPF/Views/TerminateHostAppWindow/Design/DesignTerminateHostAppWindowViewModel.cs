/*
 * Subclass of TerminateHostAppWindowViewModel that adds nothing to its base.
 */
namespace Updater.WPF.Views.TerminateHostAppWindow.Design
{
    public class DesignTerminateHostAppWindowViewModel : TerminateHostAppWindowViewModel
    {
        public DesignTerminateHostAppWindowViewModel()
        {
        }
    }
}
