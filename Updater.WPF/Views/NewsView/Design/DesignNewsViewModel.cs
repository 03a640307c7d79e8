/*
 * A design-time view model that relies on NewsViewModel's parameterless constructor, so it has no
 * services.
 */
namespace Updater.WPF.Views.NewsView.Design
{
	public class DesignNewsViewModel : NewsViewModel
	{
		public DesignNewsViewModel() { }
	}
}
