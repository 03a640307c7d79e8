// Example caller of the WebUpdaterHelper library: it checks for, sizes and downloads its product's update.
using System;
using System.Threading.Tasks;
using Core.Interfaces;
using WpfWebUpdaterMVVM.Model;

namespace WebUpdaterExample
{
    /// <summary>
    /// The product's version facts: release folder 2.0, installed build 2.0.0.5.
    /// </summary>
    internal class BusinessLogic : IBusinessLogic
    {
        public string GetVersion() => "2.0";

        public string GetBuildVersionRaw() => "2.0.0.5";
    }

    internal static class Program
    {
        private static async Task Main()
        {
            var helper = new WebUpdaterHelper.WebUpdaterHelper(new Cannoli.v5_0.Mediator(), new BusinessLogic());
            Console.WriteLine("IsUpdateAvailable: " + helper.IsUpdateAvailable());
            DownloadInfo info = helper.GetDownloadInformation();
            Console.WriteLine($"GetDownloadInformation: {info.LocalFilename}, {info.RemoteSize} bytes");
            Console.WriteLine("GetUpdateFilesize: " + helper.GetUpdateFilesize());
            Console.WriteLine("GetDownloadPath: " + helper.GetDownloadPath());
            Console.WriteLine("IsUpdateDownloaded: " + helper.IsUpdateDownloaded());
            // IsUpdateDownloaded is printed before and after each download, so the effect of each
            // call shows in the output.
            helper.DownloadUpdate();
            Console.WriteLine("DownloadUpdate, then IsUpdateDownloaded: " + helper.IsUpdateDownloaded());
            // Awaiting keeps Main, and so the process, alive until the asynchronous download has
            // finished.
            await helper.DownloadUpdateAsync();
            Console.WriteLine("DownloadUpdateAsync, then IsUpdateDownloaded: " + helper.IsUpdateDownloaded());
        }
    }
}
