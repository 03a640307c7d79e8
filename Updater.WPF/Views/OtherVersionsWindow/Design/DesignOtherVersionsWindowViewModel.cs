/*
 * A parameterless subclass of the other-versions view model for the designer.
 */
using GarrolorUpdater.Models;

namespace Updater.WPF.Views.OtherVersionsWindow.Design
{
	public class DesignOtherVersionsWindowViewModel : OtherVersionsWindowViewModel
	{
		public DesignOtherVersionsWindowViewModel()
		{
		}
	}
}
