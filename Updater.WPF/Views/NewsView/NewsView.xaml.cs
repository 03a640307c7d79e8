/*
 * Code-behind for the news view; it tells the base view to pair itself with NewsViewModel.
 */
using System;
using Cannoli.v5_0.Base.Views;

namespace Updater.WPF.Views.NewsView
{
	/// <summary>
	/// Interaction logic for NewsView.xaml
	/// </summary>
	public partial class NewsView : ViewBase
	{
		public NewsView()
		{
			InitializeComponent();
		}

		public override Type GetViewModelType()
		{
			return typeof(NewsViewModel);
		}
	}
}
