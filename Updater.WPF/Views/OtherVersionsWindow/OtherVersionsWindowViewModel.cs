/*
 * Drives the window that lists a package's alternate downloads. Showing alternates stores the
 * package in Selected and computes AreAllBaseline. Choosing a download writes it into Selected and
 * then closes the window with a true result. The pick therefore stays in Selected after the window
 * closes.
 */
using System.Linq;
using Cannoli.v5_0.Commands;
using Cannoli.v5_0.Interfaces.Commands;
using GarrolorUpdater.Models;
using Models = GarrolorUpdater.Models;
using Updater.WPF.Core;
using Updater.WPF.Services;
using Updater.WPF.Views.MainView;

namespace Updater.WPF.Views.OtherVersionsWindow
{
	public class OtherVersionsWindowViewModel : ViewModelBase
	{
		public ProductRemote Product
		{
			get => Get<ProductRemote>();
			set => Set (value);
		}

		public AppPackage Selected
		{
			get => Get<AppPackage>();
			set => Set (value);
		}

		public IRelayCommand<AppPackage> CloseCommand { get; set; }
		public IRelayCommand<AppPackage> ShowAlterateVersionsCommand { get; set; }
		public IRelayCommand<DownloadInfo> InstallAlternateVersionCommand { get; set; }

		public GlobalSettings GlobalSettings
		{
			get => Get<GlobalSettings>();
			set => Set (value);
		}

		public MainViewModel MainViewModel
		{
			get => Get<MainViewModel>();
			set => Set (value);
		}

		public bool AreAllBaseline
		{
			get => Get<bool>();
			set => Set (value);
		}


		/// <summary>
		/// Each read of this property builds a new RelayCommand, so bindings get a fresh instance
		/// every time.
		/// </summary>
		public IRelayCommand<string> ShowWhatsNew
		{
			get
			{
				return new RelayCommand<string>(DoShowWhatsNew);
			}
		}

		/// <summary>
		/// The command acts only when the release-notes text passes IsUrl, and then hands it to the
		/// shell to open. Any other text does nothing.
		/// </summary>
		private void DoShowWhatsNew(string i_ReleaseNotes)
		{
			if (i_ReleaseNotes.IsUrl())
			{
				System.Diagnostics.Process.Start(i_ReleaseNotes);
			}
		}

		public OtherVersionsWindowViewModel(GlobalSettings i_GlobalSettings, MainViewModel i_MainViewModel)
		{
			CloseCommand					= new RelayCommand<AppPackage>(DoCloseCommand);
			ShowAlterateVersionsCommand		= new RelayCommand<AppPackage>(DoShowOtherDownloadsCommand);
			InstallAlternateVersionCommand	= new RelayCommand<DownloadInfo>(DoInstallAlternateVersionCommand);
			GlobalSettings					= i_GlobalSettings;
			MainViewModel					= i_MainViewModel;
		}

		/// <summary>
		/// This constructor sets none of the commands or services, which leaves them null; the
		/// design-time subclass uses it.
		/// </summary>
		public OtherVersionsWindowViewModel()
		{
		}

		/// <summary>
		/// Selected must already be set, normally by the show-alternates command. The chosen
		/// download is written onto that package before it is closed with it.
		/// </summary>
		private void DoInstallAlternateVersionCommand(DownloadInfo i_DownloadInfo)
		{
			Selected.DownloadInfo			= i_DownloadInfo;
			DoCloseCommand(Selected);
		}

		private void DoShowOtherDownloadsCommand(AppPackage i_Package)
		{
			Selected							= i_Package;
			// The result is true when no alternate download is a non-baseline, which includes an
			// empty OtherDownloads list.
			AreAllBaseline						= !Selected.OtherDownloads.Any(x=> !x.IsaBaseLine);
		}

		private void DoCloseCommand(AppPackage i_Package)
		{
			Selected						= i_Package;
			WindowService.CloseWindowWithResult(typeof(OtherVersionsWindow), true);
		}

		public override void Load()
		{
		}

		public override void UnLoad()
		{
		}
	}
}
