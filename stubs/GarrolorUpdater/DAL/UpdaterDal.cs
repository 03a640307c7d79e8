// Stand-in for the updater library's data layer (no registry serves it): downloads, installs, uninstalls and launches packages.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GarrolorUpdater.DAL.Interfaces;
using GarrolorUpdater.DAL.LightDb;
using GarrolorUpdater.DAL.Models;
using GarrolorUpdater.DAL.Services;
using GarrolorUpdater.Models;
using NLog;

namespace GarrolorUpdater.DAL
{
    public partial class UpdaterDal : IUpdaterDal
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly ConcurrentDictionary<AppPackage, CancellationTokenSource> _downloads = new ConcurrentDictionary<AppPackage, CancellationTokenSource>();

        public UpdaterDal(LightDbCatalogManager i_CatalogManager, WebConfiguration i_WebConfiguration)
        {
            CatalogManager = i_CatalogManager;
            HttpService = new HttpService(i_WebConfiguration);
        }

        public LightDbCatalogManager CatalogManager { get; }
        public HttpService HttpService { get; }

        /// <summary>
        /// Fetches the DownloadInfo's installer into the download cache (kept as "&lt;file&gt;.part" until
        /// complete; a complete one is not fetched again). A failure throws WebClientDownloadException,
        /// a cancel TaskCanceledException after the partial file is removed.
        /// </summary>
        public async Task DownloadUpdate(AppPackage i_Package, Action<bool> i_BusyChanged)
        {
            var info = i_Package.DownloadInfo;
            var file = CacheFile(i_Package);
            var part = file + ".part";
            var cancel = _downloads[i_Package] = new CancellationTokenSource();
            i_BusyChanged(true);
            try
            {
                i_Package.State = ProductStates.Downloading;
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    try
                    {
                        await Fetch(new Uri(new Uri(CatalogManager.Catalog.Server), info.RemoteLocation), part, info, cancel.Token);
                    }
                    catch (Exception e) when (cancel.IsCancellationRequested)
                    {
                        File.Delete(part);
                        throw new TaskCanceledException($"Download of {info.RemoteLocation} canceled", e);
                    }
                    catch (Exception e)
                    {
                        throw new WebClientDownloadException($"Download of {info.RemoteLocation} failed", e);
                    }
                    File.Move(part, file);
                }
                i_Package.State = ProductStates.Downloaded;
            }
            finally
            {
                _downloads.TryRemove(i_Package, out _);
                i_BusyChanged(false);
            }
        }

        private async Task Fetch(Uri i_Uri, string i_File, DownloadInfo i_Info, CancellationToken i_Token)
        {
            using (var client = HttpService.CreateClient())
            using (var response = await client.GetAsync(i_Uri, HttpCompletionOption.ResponseHeadersRead, i_Token))
            {
                response.EnsureSuccessStatusCode();
                var total = response.Content.Headers.ContentLength ?? 0;
                i_Info.DownloadTotalBytesToReceive = total;
                using (var source = await response.Content.ReadAsStreamAsync())
                using (var target = File.Create(i_File))
                {
                    var buffer = new byte[65536];
                    var watch = Stopwatch.StartNew();
                    long received = 0;
                    int read;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length, i_Token)) > 0)
                    {
                        i_Token.ThrowIfCancellationRequested();
                        await target.WriteAsync(buffer, 0, read, i_Token);
                        received += read;
                        i_Info.DownloadBytesReceived = received;
                        i_Info.DownloadProgress = total > 0 ? (int)(received * 100 / total) : 0;
                        i_Info.DownloadRate = $"{received / 1024.0 / Math.Max(watch.Elapsed.TotalSeconds, 0.001):0.0} KB/s";
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the package's running download, if any.
        /// </summary>
        public Task DownloadCancelUpdate(AppPackage i_Package)
        {
            if (_downloads.TryGetValue(i_Package, out var cancel))
                cancel.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Waits (showing the window) until the package's host process, a process named like the
        /// IdentifyingFile without extension, has exited, and stops if the window was canceled; then
        /// uninstalls, runs the cached installer and, on exit code 0, finds again what is installed.
        /// </summary>
        public async Task InstallUpdate(AppPackage i_Package, Func<Task> i_Uninstall, IProcessTerminateWindow i_Window)
        {
            var host = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(i_Package.IdentifyingFile.DeTokenize()))
                              .FirstOrDefault(i_X => i_X.Id != Process.GetCurrentProcess().Id);
            if (host != null)
            {
                i_Window.ProcessToTerminate = host;
                i_Window.Show();
                while (!host.HasExited && !i_Window.WasCanceled)
                    await Task.Delay(500);
                if (i_Window.WasCanceled)
                {
                    Logger.Info($"Install of {i_Package} canceled while {host.ProcessName} runs");
                    i_Package.State = ProductStates.Downloaded;
                    return;
                }
                i_Window.Close();
            }

            await i_Uninstall();
            i_Package.State = ProductStates.Installing;
            var installer = CacheFile(i_Package);
            var exitCode = await Run(new ProcessStartInfo(installer) { UseShellExecute = true });
            if (exitCode != 0)
                throw new InvalidOperationException($"Installer {Path.GetFileName(installer)} exited with code {exitCode}");
            Evaluate(i_Package);
        }

        /// <summary>
        /// Runs the command in the shell (nothing when empty), finds again what is installed and
        /// calls back.
        /// </summary>
        public async Task UninstallPackage(AppPackage i_Package, string i_Command, Action i_Uninstalled)
        {
            i_Package.State = ProductStates.Uninstalling;
            if (i_Command.IsNotNullOrEmpty())
            {
                var command = i_Command.DeTokenize();
                var windows = Path.DirectorySeparatorChar == '\\';
                var exitCode = await Run(new ProcessStartInfo(windows ? "cmd.exe" : "/bin/sh", windows ? $"/c {command}" : $"-c \"{command.Replace("\"", "\\\"")}\"") { UseShellExecute = false, CreateNoWindow = true });
                Logger.Info($"Uninstall of {i_Package} ({command}) exited with code {exitCode}");
            }
            Evaluate(i_Package);
            i_Uninstalled?.Invoke();
        }

        /// <summary>
        /// Starts the DownloadInfo's LocalRunCommand (a file or address) through the shell.
        /// </summary>
        public Task OpenPackage(AppPackage i_Package)
        {
            var command = i_Package.DownloadInfo?.LocalRunCommand.DeTokenize();
            if (command.IsNotNullOrEmpty())
                Process.Start(new ProcessStartInfo(command) { UseShellExecute = true });
            return Task.CompletedTask;
        }

        private static async Task<int> Run(ProcessStartInfo i_StartInfo)
        {
            using (var process = Process.Start(i_StartInfo))
            {
                await Task.Run(() => process.WaitForExit());
                return process.ExitCode;
            }
        }
    }
}
