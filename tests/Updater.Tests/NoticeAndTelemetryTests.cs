// Tests of the socket notices unpacked into download infos and of the telemetry client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Cannoli.UniversalSettings;
using GarrolorUpdater.Models;
using Microsoft.ApplicationInsights.Extensibility;
using Newtonsoft.Json;
using Updater.WPF.Services;
using Updater.WPF.Utilities;
using Xunit;

namespace Updater.Tests
{
    public class NoticeAndTelemetryTests
    {
        private static readonly AppPackage Package = new AppPackage
        {
            Identity = "Editor/x64",
            DisplayName = "Editor",
            Platform = "x64",
            Version = new Version(1, 0, 0, 0),
            DownloadInfo = new DownloadInfo { Version = new Version(1, 1, 0, 0) }
        };

        [Fact]
        public void OrdersBecomeDownloadInfosByIdentity()
        {
            // Each order's DownloadInfo is a JSON string holding a DownloadInfo object, and its
            // Version comes out as a System.Version.
            var infos = Unpack(Order("Editor/x64", "1.1.0.0"), Order("Viewer/x64", "2.0.0.0"));

            // Keys come out in the order the orders arrive.
            Assert.Equal(new[] { "Editor/x64", "Viewer/x64" }, infos.Keys);
            Assert.Equal(new Version(2, 0, 0, 0), infos["Viewer/x64"].Version);
        }

        [Fact]
        public void RepeatedIdentityKeepsTheOrdersBeforeItAndMalformedJsonGivesNothing()
        {
            // The third order repeats Editor/x64. The result keeps only the two orders before it:
            // Editor's first version stays, and Tool after the repeat is dropped too.
            var infos = Unpack(Order("Editor/x64", "1.1.0.0"), Order("Viewer/x64", "2.0.0.0"), Order("Editor/x64", "1.2.0.0"), Order("Tool/x64", "3.0.0.0"));

            Assert.Equal(new[] { "Editor/x64", "Viewer/x64" }, infos.Keys);
            Assert.Equal(new Version(1, 1, 0, 0), infos["Editor/x64"].Version);
            // A packet cut off mid-object gives an empty dictionary instead of throwing.
            Assert.Empty(new WebSocketService(null).UnpackServerWorkPacket("{\"Orders\": [{\"Identity\": "));
        }

        [Fact]
        public void ToastOfAKnownPackageLeavesTheNextNewIdAlone()
        {
            // CreateToast reads the private static _appId, so it is set by reflection without
            // starting the app.
            typeof(UpdateNoticiationService).GetField("_appId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "Updater.Tests");
            Settings.Set("ToastIdStart", 7);
            // Editor.x64 is the stored toast id for the package identity Editor/x64, and 7 is the
            // next new id to hand out.
            Settings.Set("Editor.x64", 3);

            // The ids are settled before the icon is drawn, which needs a running WPF application.
            Assert.ThrowsAny<Exception>(() => UpdateNoticiationService.CreateToast(Package));
            // The call fails after the ids are settled. Both values stay the same, so a package
            // with a stored id reuses it without taking id 7.
            Assert.Equal((7, 3), (Settings.Get("ToastIdStart", 0), Settings.Get("Editor.x64", 0)));
        }

        [Fact]
        public async Task DependencyRunsOnlyInsideAnOperation()
        {
            var client = new AnalyticTelemetryClient();
            var runs = 0;
            // runs counts how often the action really executes.
            Func<Task> action = () => Task.FromResult(++runs);

            // Before StartOperation the call throws and the action is not run, which the final
            // count of 1 confirms.
            await Assert.ThrowsAsync<Exception>(() => client.DependencyOperationAsync(action, "Refresh Catalog"));
            client.StartOperation(false);
            await client.DependencyOperationAsync(action, "Refresh Catalog");
            client.EndOperation();
            // After EndOperation the guard is back, so exactly one run happened, the one inside
            // the operation.
            await Assert.ThrowsAsync<Exception>(() => client.DependencyOperationAsync(action, "Refresh Catalog"));
            Assert.Equal(1, runs);
        }

        [Fact]
        public void TrackedItemsReachTheEndpointUnderTheStoredKeyAndPackageEventsLeaveTheCallersPropertiesReusable()
        {
            var key = Guid.NewGuid().ToString();
            // The key is stored encrypted before the client is built, and the posts must carry it
            // decrypted.
            Settings.Set("AIKey", CodedHelper.Encrypt(key));
            var client = new AnalyticTelemetryClient();
            // The channel posts to the test server, which records each request as "METHOD path
            // body" and unpacks gzip bodies, so the assertions can search the JSON text.
            TelemetryConfiguration.Active.TelemetryChannel.EndpointAddress = "http://127.0.0.1:8765/track";
            TestServer.Start();
            // The caller's Identity clashes with a field that package events fill in.
            var properties = new Dictionary<string, string> { { "Reason", "test" }, { "Identity", "caller's" } };

            client.TrackEvent("Refresh catalog", null, null);
            client.TrackEvent("Install", Package, properties);
            client.TrackEvent("Update", Package, properties);
            // Flush sends the buffered items before the server's record is read.
            client.Flush();
            // The package events added their fields to a copy, so the caller's dictionary can be
            // passed again unchanged.
            Assert.Equal(new Dictionary<string, string> { { "Reason", "test" }, { "Identity", "caller's" } }, properties);
            lock (TestServer.Requests)
            {
                Assert.Contains(TestServer.Requests, i_X => i_X.StartsWith("POST /track ") && i_X.Contains("Refresh catalog") && i_X.Contains(key));
                Assert.Contains(TestServer.Requests, i_X => i_X.Contains("\"Reason\":\"test\"") && i_X.Contains("\"Identity\":\"Editor/x64\"") &&
                    i_X.Contains("\"CurrentVersion\":\"1.0.0.0\"") && i_X.Contains("\"Command\":\"Update (Editor 1.1.0.0)\""));
            }
        }

        private static object Order(string i_Identity, string i_Version)
        {
            // DownloadInfo is deliberately a serialized string, not a nested object, matching the
            // packet shape the unpacker reads.
            return new { Identity = i_Identity, DownloadInfo = JsonConvert.SerializeObject(new { DownloadInfo = new { Version = i_Version } }) };
        }

        private static Dictionary<string, DownloadInfo> Unpack(params object[] i_Orders)
        {
            // The outer packet has the sender's own Identity "server" plus the orders. The service
            // is built with null, which unpacking does not use.
            return new WebSocketService(null).UnpackServerWorkPacket(JsonConvert.SerializeObject(new { Identity = "server", Orders = i_Orders }));
        }
    }
}
