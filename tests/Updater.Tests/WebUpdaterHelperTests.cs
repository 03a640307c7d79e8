// Tests of WebUpdaterHelper against TestServer: the update check, the download and an unreachable server.
using System.IO;
using System.Threading.Tasks;
using Core.Interfaces;
using WpfWebUpdaterMVVM.Model;
using Xunit;

namespace Updater.Tests
{
    public class WebUpdaterHelperTests
    {
        /// <summary>
        /// Server folder for the published build; its "3.1" segment matches the stub's GetVersion.
        /// </summary>
        private static readonly string Folder = Path.Combine(TestServer.Root, "WebUpdater", "LicenseConfigurator", "3.1", "release", "x64");

        public WebUpdaterHelperTests()
        {
            TestServer.Start();
            Publish("12345");
        }

        [Fact]
        public void OlderBuildSeesTheUpdateAndCurrentBuildDoesNot()
        {
            Assert.True(Helper("3.1.0.5").IsUpdateAvailable());
            Assert.False(Helper("3.1.2.0").IsUpdateAvailable());
        }

        [Fact]
        public async Task DownloadLandsWhereGetDownloadPathSays()
        {
            var helper = Helper("3.1.0.5");
            string path = helper.GetDownloadPath();
            // Deleting first keeps a file left by an earlier test from making IsUpdateDownloaded
            // true.
            File.Delete(path);
            Assert.False(helper.IsUpdateDownloaded());

            helper.DownloadUpdate();
            Assert.Equal("12345", File.ReadAllText(path));
            Assert.True(helper.IsUpdateDownloaded());
            Assert.Equal(5, helper.GetUpdateFilesize());

            File.Delete(path);
            await helper.DownloadUpdateAsync();
            Assert.True(helper.IsUpdateDownloaded());

            // Six bytes now sit on the server, so the five-byte local file is expected to count as
            // not downloaded.
            Publish("123456");
            Assert.False(helper.IsUpdateDownloaded());
            Assert.Equal(6, helper.GetUpdateFilesize());
        }

        [Fact]
        public void UnreachableServerGivesFalseZeroAndEmpty()
        {
            var helper = Helper("3.1.0.5");
            // The file is fetched while the server is up, yet after Stop IsUpdateDownloaded is
            // still expected to be false.
            helper.DownloadUpdate();
            TestServer.Stop();

            Assert.False(helper.IsUpdateAvailable());
            Assert.False(helper.IsUpdateDownloaded());
            Assert.Equal(0, helper.GetUpdateFilesize());
            DownloadInfo info = helper.GetDownloadInformation();
            Assert.Null(info.LocalFilename);
            Assert.Equal(0, info.RemoteSize);
        }

        /// <summary>
        /// Puts build 3.1.2.0 with the given package content on the server.
        /// </summary>
        private static void Publish(string i_Package)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "pkg.bin"), i_Package);
            // Size is the string length, which matches the byte count for these ASCII digits:
            // "12345" gives 5.
            File.WriteAllText(Path.Combine(Folder, "latest.json"), $"{{\"Version\": \"3.1.2.0\", \"FileName\": \"pkg.bin\", \"Size\": {i_Package.Length}}}");
        }

        private static WebUpdaterHelper.WebUpdaterHelper Helper(string i_Build)
        {
            return new WebUpdaterHelper.WebUpdaterHelper(new Cannoli.v5_0.Mediator(), new BusinessLogic(i_Build));
        }

        private class BusinessLogic : IBusinessLogic
        {
            private readonly string _build;

            public BusinessLogic(string i_Build)
            {
                _build = i_Build;
            }

            public string GetVersion() => "3.1";

            /// <summary>
            /// Returns the build given to the constructor, the value compared with the manifest's
            /// Version.
            /// </summary>
            public string GetBuildVersionRaw() => _build;
        }
    }
}
