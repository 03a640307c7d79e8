/*
 * Drives a headline slideshow: a threading timer advances CurrentArticleIndex every five seconds
 * and wraps at the count of the update service's HeadlineArticles. Picking an article through
 * SetCurrentCommand pushes the next advance five seconds out. Load starts the timer, UnLoad
 * disposes it, and the auto-play toggle does either one. Launching a URL records a telemetry
 * request and then opens it with Process.Start.
 */
#region Using Directives

using Cannoli.v5_0.Commands;

using GarrolorUpdater.Models;
using GarrolorUpdater.Models.Interfaces;

using NLog;

using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;

using Updater.WPF.Core;
using Updater.WPF.Services;

#endregion

namespace Updater.WPF.Views.NewsView
{
	public class NewsViewModel : ViewModelBase
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly ITelemetryClient        _telemetryClient;
		/// <summary>
		/// Set by StopTimer and cleared by StartTimer, so index changes never call Change on a
		/// disposed timer, which would throw.
		/// </summary>
		private          bool                    _timerDead;
		private          UpdateServiceViewModel  _updateService;

		public UpdateServiceViewModel UpdateService
		{
			get => _updateService;
			set => _updateService = value;
		}

		public RelayCommand<string> LaunchUrlCommand { get; set; }

		public RelayCommand<object> SetCurrentCommand { get; set; }

		public RelayCommand ToggleAutoPlayCommand { get; set; }

		private Timer SlideshowTimer { get; set; }

		public bool AutoPlaySlideShow
		{
			get => Get<bool>( "AutoPlaySlideShow" );
			set => Set( value, "AutoPlaySlideShow" );
		}

		public int CurrentArticleIndex
		{
			get => Get<int>( "CurrentArticleIndex" );
			set
			{
				Set( value, "CurrentArticleIndex" );

				if ( !_timerDead )
				{
					// A zero period makes the timer single-shot five seconds out; because each
					// tick sets this property again, it re-arms itself and the slideshow keeps
					// going.
					SlideshowTimer?.Change( TimeSpan.FromSeconds( 5 ), TimeSpan.Zero );
				}
			}
		}

		public NewsViewModel( UpdateServiceViewModel i_UpdateService, ITelemetryClient i_TelemetryClient )
		{
			_telemetryClient = i_TelemetryClient;
			_updateService   = i_UpdateService;

			LaunchUrlCommand = new RelayCommand<string>( OnLaunchUrlCommand );
			SetCurrentCommand = new RelayCommand<object>( OnSetCurrentCommand );
			ToggleAutoPlayCommand = new RelayCommand( OnToggleAutoPlayCommand );

			// No timer exists yet, so the null-conditional skips re-arming.
			CurrentArticleIndex = 0;

			// Auto-play starts on, but nothing runs until Load calls StartTimer.
			AutoPlaySlideShow = true;
		}

		private void OnToggleAutoPlayCommand()
		{
			AutoPlaySlideShow = !AutoPlaySlideShow;

			if ( AutoPlaySlideShow )
			{
				StartTimer();
			}
			else
			{
				StopTimer();
			}
		}

		public void StartTimer()
		{
			// Does nothing while auto-play is off, so a Load after toggling it off keeps the
			// slideshow paused.
			if ( AutoPlaySlideShow )
			{
				SlideshowTimer = new Timer( AdvanceSlide, null, TimeSpan.FromSeconds( 5 ), TimeSpan.FromSeconds( 5 ) );
				_timerDead = false;
			}
		}

		public void StopTimer()
		{
			SlideshowTimer?.Dispose();
			_timerDead = true;
		}

		private void AdvanceSlide( object state )
		{
			// With no service, as under the parameterless constructor, or no headline list, a tick
			// does nothing.
			if ( _updateService?.HeadlineArticles == null )
			{
				return;
			}

			// The bounds check runs before the index is published, so with three headlines it goes
			// from 2 straight to 0.
			var next = CurrentArticleIndex + 1;

			if ( next >= _updateService.HeadlineArticles.Count )
			{
				next = 0;
			}

			CurrentArticleIndex = next;
		}

		private void OnSetCurrentCommand( object i_Index )
		{
			// Convert.ToInt32 takes the bound value as an int or a numeric string, and null gives
			// 0; no range check is made.
			CurrentArticleIndex = Convert.ToInt32( i_Index );
		}

		/// <summary>
		/// Leaves the services and commands null; the design-time subclass uses this constructor.
		/// </summary>
		public NewsViewModel() { }

		private void OnLaunchUrlCommand( string i_Url )
		{
			// Only non-null strings that pass IsUrl are tracked and opened; anything else is
			// ignored without notice.
			if ( i_Url != null && i_Url.IsUrl() )
			{
				_telemetryClient.TrackRequest( "Launching Url (" + i_Url + ")", DateTimeOffset.UtcNow, TimeSpan.Zero );

				Process.Start( i_Url );
			}
		}

		public override void Load() { StartTimer(); }
		public override void UnLoad() { StopTimer(); }
	}
}
