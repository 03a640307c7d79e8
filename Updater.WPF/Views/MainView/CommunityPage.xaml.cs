/*
 * Plays the CommunityIntro storyboard each time the Grid raising the event becomes hit-testable,
 * so the intro animation reruns whenever that Grid is made interactive again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Updater.WPF.Views.MainView
{
	/// <summary>
	/// Interaction logic for CommunityPage.xaml
	/// </summary>
	public partial class CommunityPage : UserControl
	{
		public CommunityPage()
		{
			InitializeComponent();
		}
		
		private void CommunityView_IsHitTestVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Only the switch to hit-testable starts the animation; turning hit testing off
			// returns at once.
			if ( ! ( sender as Grid ).IsHitTestVisible )
			{
				return;
			}

			var intro =
				(Storyboard)FindResource( "CommunityIntro" );

			BeginStoryboard( intro );
		}
	}
}
