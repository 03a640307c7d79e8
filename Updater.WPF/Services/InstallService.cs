/*
 * Runs package installs one at a time on one background loop. SchedulePackage marks a package as
 * queued and drops it into a concurrent bag. Only the first call starts ProcessQueue, together
 * with that call's completion action. The loop empties the bag, looking up an uninstall command
 * when the installed version is newer than the download. It installs through the dispatcher and
 * stores the new version's uninstall command. Once the bag is empty it runs the completion action
 * on the UI thread, then checks for new work every second.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Cannoli.Services.MessageBox;
using Cannoli.Services.Services;
using Cannoli.UniversalSettings;
using GarrolorUpdater.Models;
using GarrolorUpdater.Models.Interfaces;
using NLog;
using Updater.WPF.Utilities;
using Updater.WPF.Views.TerminateHostAppWindow;

namespace Updater.WPF.Services
{
    public class InstallService
    {
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        readonly UpdateServiceViewModel _updateService;
        readonly UninstallService _uninstallService;
	    readonly ITelemetryClient _telemetryClient;
        /// <summary>
        /// A bag keeps no order, so queued packages can be installed in a different order from the
        /// one they were scheduled in.
        /// </summary>
        readonly ConcurrentBag<AppPackage> _installQueue = new ConcurrentBag<AppPackage>();
        readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        Task _processor;

        public InstallService(UpdateServiceViewModel i_UpdateService, UninstallService i_UninstallService, ITelemetryClient i_TelemetryClient)
        {
            _updateService = i_UpdateService;
            _uninstallService = i_UninstallService;
	        _telemetryClient = i_TelemetryClient;
        }

        /// <summary>
        /// The loop reads this token only after its wait for new work has ended.
        /// </summary>
        ~InstallService()
        {
            _cancellationTokenSource.Cancel();
        }

        public void SchedulePackage(AppPackage i_Package, Action i_CompletionAction)
        {
            i_Package.State = ProductStates.InstallQueued;
            _installQueue.Add(i_Package);

            // The loop keeps the completion action from the call that started it. Later calls only
            // add to the bag.
            if (_processor == null)
                _processor = Task.Run(() => ProcessQueue(i_CompletionAction));
        }

        async Task ProcessQueue(Action i_CompletionAction)
        {
            while (true)
            {
                while (_installQueue.Any())
                {
                    if (_installQueue.TryTake(out var workPackage))
                    {
                        try
                        {
                            var uninstallCommand = "";

                            // Example: installed 2.0 and download 1.5 is a downgrade, so the
                            // installed version's command is looked up. For an upgrade the command
                            // stays an empty string.
                            if (workPackage.Version > workPackage.DownloadInfo.Version)
                                uninstallCommand = _uninstallService.GetUninstallCommand(workPackage);

                            // The callback is handed to InstallUpdate, which decides whether and
                            // when to run it. When it runs, it uninstalls with the command found
                            // above, then deletes that command's stored setting.
                            await InstallPackage(workPackage, async () =>
                            {
                                await _updateService.UpdaterDal.UninstallPackage(workPackage, uninstallCommand, () =>
                                {
                                    _uninstallService.RemoveUninstallCommand(workPackage);
                                });
                            });

                            // The new version's remove command is stored under the package key so
                            // a later run can find it, once that version is the installed one: a
                            // failed or canceled install keeps the old version's command.
                            if (workPackage.Version == workPackage.DownloadInfo.Version && workPackage.DownloadInfo.LocalUninstallCommand.IsNotNullOrEmpty())
                            {
                                Settings.Set("UninstallCommands", workPackage.ToSettingsKey(), workPackage.DownloadInfo.LocalUninstallCommand);
                                Settings.Save();
                            }
                        }
                        catch (Exception exc)
                        {
                            Logger.Error(exc);
                        }
                    }
                }

                // Invoke blocks the loop until the completion action has finished on the UI
                // thread. It runs once for each time the bag is emptied.
                Application.Current.Dispatcher.Invoke(() => i_CompletionAction?.Invoke());

                // Checks for new work once per second.
                while (!_installQueue.Any())
                    await Task.Delay(1000);

                if (_cancellationTokenSource.IsCancellationRequested)
                    break;
            }
        }

        /// <summary>
        /// Errors are handled here and not rethrown, so the loop goes on to the next package. The
        /// package is left in the Error state with a refresh message.
        /// </summary>
        async Task InstallPackage(AppPackage i_Package, Func<Task> i_UninstallCommand)
        {
            try
            {
                // The async lambda runs on the dispatcher, and the Task it returns is awaited. The
                // install therefore finishes before the loop takes the next package.
                await Application.Current.Dispatcher.Invoke(async () =>
                {
                    var mainWindow = WindowService.GetMainWindow();
                    // The window is created on the UI thread and owned by the main window.
                    // InstallUpdate receives it to use while installing.
                    var terminationWindow = new TerminateHostAppWindow() {Owner = mainWindow};

	                _telemetryClient.TrackEvent("Install package", i_Package);
                    await _telemetryClient.DependencyOperationAsync(async () =>
                        await _updateService.UpdaterDal.InstallUpdate(i_Package, i_UninstallCommand, terminationWindow),
	                    $"Install package", $"Installing ({i_Package.DownloadInfo.LocalFilename})",i_Package);
                });
            }
            catch (Exception exc)
            {
                i_Package.State = ProductStates.Error;
                i_Package.ErrorStateMessage = Properties.Resources.InstallService_InstallPackage_Refresh_and_try_again;
                new MessageBoxService().ShowError(exc.Message, null, null);
                Logger.Error(exc);
            }
        }
    }
}
