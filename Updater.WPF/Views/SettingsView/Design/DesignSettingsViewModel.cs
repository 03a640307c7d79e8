/*
 * Subclass of SettingsViewModel that adds nothing to its base.
 */
namespace Updater.WPF.Views.SettingsView.Design
{
    public class DesignSettingsViewModel : SettingsViewModel
    {
        public DesignSettingsViewModel()
        {
        }
    }
}
