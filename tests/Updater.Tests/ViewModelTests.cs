// Tests of the view models that run without WPF: product edit, access keys, and the main view's search and tab.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Cannoli.v5_0.Base.ViewModels.Simple;
using GarrolorUpdater.DAL;
using GarrolorUpdater.DAL.LightDb;
using GarrolorUpdater.DAL.Services;
using GarrolorUpdater.Models;
using Updater.WPF.Services;
using Updater.WPF.Utilities;
using Updater.WPF.Views.KeysView;
using Updater.WPF.Views.MainView;
using Updater.WPF.Views.ProductEditWindow;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// Runs view models without starting WPF, against the local test server. LoadCatalog puts a
    /// one-product catalog and its edit-share files on the server and loads them through a real
    /// UpdaterDal. NewUpdateService gives an UpdateServiceViewModel whose own constructor is
    /// skipped. MainViewModelWithCatalog joins the two for the download, cancel and uninstall
    /// cases. Several cases persist through settings or files (access keys, the selected tab,
    /// uninstall commands), relying on the assembly's disabled test parallelization and on
    /// TestServer's fresh app-data folder.
    /// </summary>
    public class ViewModelTests
    {
        public ViewModelTests()
        {
            TestServer.Start();
        }

        /// <summary>
        /// Puts a catalog of product Editor with package Editor/x64 (download 1.1.0.0) and their edit-share files on the
        /// server and loads it as Refresh does.
        /// </summary>
        internal static async Task<(UpdaterDal, AppPackageCatalog)> LoadCatalog()
        {
            File.WriteAllText(Path.Combine(TestServer.Root, "Catalog_Release.json"), @"{ ""Products"": [ { ""Name"": ""Editor"", ""Packages"": [ { ""Identity"": ""Editor/x64"",
                ""DisplayName"": ""Editor"", ""Platform"": ""x64"", ""IdentifyingFile"": ""{LocalAppData}/Editor/Editor.txt"",
                ""Downloads"": [ { ""Version"": ""1.1.0.0"", ""RemoteLocation"": ""Editor.cmd"", ""LocalFilename"": ""Editor_1.1.0.0.cmd"" } ] } ] } ] }");
            // The edit-share files sit at three levels, each read back by the edit case in this
            // order: product Package.xml (Vendor), package Package.xml (Channel, Instances) and
            // the version file 1.1.0.0.xml.
            Directory.CreateDirectory(Path.Combine(TestServer.Root, "Packages", "Editor", "x64"));
            File.WriteAllText(Path.Combine(TestServer.Root, "Packages", "Editor", "Package.xml"), "<Package><Vendor>Example</Vendor></Package>");
            File.WriteAllText(Path.Combine(TestServer.Root, "Packages", "Editor", "x64", "Package.xml"),
                @"<Package><Channel>beta</Channel><Instances Type=""System.Int32"" HelpText=""Copies at once."">2</Instances></Package>");
            File.WriteAllText(Path.Combine(TestServer.Root, "Packages", "Editor", "x64", "1.1.0.0.xml"), "<DownloadInfo><DisplayName>Editor 1.1</DisplayName>" +
                "<RemoteReleaseNotes>Faster.</RemoteReleaseNotes><LocalRunCommand>editor</LocalRunCommand><LocalUninstallCommand>rm editor</LocalUninstallCommand></DownloadInfo>");
            var dal = new UpdaterDal(new LightDbCatalogManager(), new WebConfiguration());
            // The shared AccessKeyLocker.AccessKey is passed in, the same object the key case
            // clears and reloads.
            var catalog = await dal.InitializeAppPackageCatalog<LiteDbDataAccessLayer>(AccessKeyLocker.AccessKey);
            return (dal, catalog);
        }

        /// <summary>
        /// UpdateServiceViewModel's constructor touches WPF, so it is left out and only the base constructor runs.
        /// </summary>
        internal static UpdateServiceViewModel NewUpdateService()
        {
            // GetUninitializedObject runs no constructor and no field initializer. Invoking
            // SimpleViewModelBase's parameterless constructor on the existing object then sets up
            // only the base part, so UpdateServiceViewModel's own fields and properties start at
            // their defaults.
            var service = (UpdateServiceViewModel)FormatterServices.GetUninitializedObject(typeof(UpdateServiceViewModel));
            typeof(SimpleViewModelBase).GetConstructor(Type.EmptyTypes).Invoke(service, null);
            return service;
        }

        [Fact]
        public async Task EditedPackageListsNodeAndDownloadPropertiesAndMarksChanges()
        {
            var package = (await LoadCatalog()).Item2.Apps.Single().Packages.Single();
            // Properties are read straight after Package is set.
            var properties = new ProductEditWindowViewModel { Package = package }.Properties;

            // The order is product node, then package node, then download file. Among the download
            // entries RemoteReleaseNotes comes before DisplayName, though the XML lists
            // DisplayName first.
            Assert.Equal(new[] { "Vendor", "Channel", "Instances", "RemoteReleaseNotes", "DisplayName", "LocalRunCommand", "LocalUninstallCommand" }, properties.Keys);
            Assert.Equal(new[] { "Example", "beta", "2", "Faster.", "Editor 1.1", "editor", "rm editor" }, properties.Values.Select(i_X => i_X.Value));
            // Source is a UNC path built from the server host and the file's path on the share.
            Assert.Equal(@"\\127.0.0.1\Packages\Editor\x64\Package.xml", properties["Channel"].Source);
            // An element without a Type attribute is typed string and has no help text.
            // Type="System.Int32" gives int, and the HelpText attribute becomes the help text.
            Assert.Equal((typeof(string), false), (properties["Channel"].Type, properties["Channel"].HasHelpText));
            Assert.Equal((typeof(int), "Copies at once."), (properties["Instances"].Type, properties["Instances"].HelpText));
            // Skip(3) passes over the three node entries, so the remaining four must all come from
            // the version file.
            foreach (var entry in properties.Values.Skip(3))
            {
                Assert.StartsWith(@"\\127.0.0.1\Packages\", entry.Source);
                Assert.EndsWith(@"\Editor\x64\1.1.0.0.xml", entry.Source);
            }

            Assert.DoesNotContain(properties.Values, i_X => i_X.IsModified);
            // Assigning the value already loaded does not count as a change.
            properties["DisplayName"].Value = "Editor 1.1";
            Assert.False(properties["DisplayName"].IsModified);
            properties["DisplayName"].Value = "Editor 1.1 beta";
            // Only the entry given a new value reports IsModified.
            Assert.Equal(new[] { "DisplayName" }, properties.Where(i_X => i_X.Value.IsModified).Select(i_X => i_X.Key));
        }

        [Fact]
        public void AddedKeyIsShownDecryptedAndPersistsUntilRemoved()
        {
            var key = CodedHelper.Encrypt("made-up key");
            // The main view model gets nulls for all its services; the key commands do not use
            // them.
            var keys = new KeysViewModel(null, new MainViewModel(null, null, null, null, null));

            var announced = new List<string>();
            // announced captures Keys at each change notification, showing that adding a key
            // raises it.
            keys.PropertyChanged += (i_Sender, i_Args) =>
            {
                if (i_Args.PropertyName == nameof(KeysViewModel.Keys))
                    announced = keys.Keys.Keys.ToList();
            };

            keys.AddKeyString = key;
            // The stored key is the encrypted string itself.
            keys.AddKeyCommand.Execute(key);
            Assert.Equal(new[] { key }, announced);
            // Adding the same key with spaces around it is trimmed and adds no second entry, or
            // Single would throw. The shown value is the decrypted "made-up key".
            keys.AddKeyCommand.Execute(" " + key + " ");
            Assert.Equal("made-up key", keys.Keys.Single(i_X => i_X.Key == key).Value);
            Assert.Empty(keys.AddKeyString);
            // Clearing the in-memory list and reloading proves the key was written to storage, not
            // only kept in memory.
            AccessKeyLocker.AccessKey.AccessKeys.Clear();
            AccessKeyService.Load();
            Assert.Equal(new[] { key }, AccessKeyLocker.AccessKey.AccessKeys);

            keys.RemoveKeyCommand.Execute(key);
            Assert.Empty(keys.Keys);
            // The reload after removal finds nothing, so removal is persisted too.
            AccessKeyService.Load();
            Assert.Empty(AccessKeyLocker.AccessKey.AccessKeys);
        }

        [Fact]
        public async Task DownloadOfAMissingInstallerEndsInErrorAsNoLongerAvailable()
        {
            var (main, package) = await MainViewModelWithCatalog();

            main.DownloadUpdateCommand.Execute(package);
            // The server answers 404 for Editor.cmd, and the download ends in Error with this
            // message.
            await Until(() => package.ErrorStateMessage != null);
            Assert.Equal((ProductStates.Error, "Update no longer available"), (package.State, package.ErrorStateMessage));
        }

        [Fact]
        public async Task CancelledDownloadGetsBackItsStateAndLeavesNoPartialFile()
        {
            var (main, package) = await MainViewModelWithCatalog();
            // 4 << 20 gives 4,194,304 zero bytes. That is large enough that the download is still
            // running when the first progress change fires the cancel below.
            File.WriteAllBytes(Path.Combine(TestServer.Root, "Editor.cmd"), new byte[4 << 20]);
            package.DownloadInfo.PropertyChanged += (i_Sender, i_Args) =>
            {
                if (i_Args.PropertyName == nameof(DownloadInfo.DownloadBytesReceived))
                    main.CancelUpdateCommand.Execute(package);
            };

            // The state before downloading, which cancelling must restore.
            var state = package.State;
            main.DownloadUpdateCommand.Execute(package);
            await Until(() => package.State != ProductStates.Downloading);
            // The installer is removed again so later cases still see it missing.
            File.Delete(Path.Combine(TestServer.Root, "Editor.cmd"));
            Assert.Equal(state, package.State);
            Assert.Empty(Directory.GetFiles("".ToDownloadCache(), "*", SearchOption.AllDirectories));
        }

        [Fact]
        public async Task StoredUninstallCommandServesAPackageWhoseParentLeftTheCatalog()
        {
            var (main, _) = await MainViewModelWithCatalog();
            // Gone/x64 is in no catalog, and its random ParentGuid matches no product.
            var package = new AppPackage { Identity = "Gone/x64", Version = new Version(1, 0, 0, 0), DownloadInfo = new DownloadInfo { ParentGuid = Guid.NewGuid() } };
            Cannoli.UniversalSettings.Settings.Set("UninstallCommands", package.ToSettingsKey(), "rm gone");

            // The command stored under the package's settings key is returned, although its parent
            // product cannot be found.
            Assert.Equal("rm gone", new UninstallService(main.UpdateService).GetUninstallCommand(package));
        }

        /// <summary>
        /// A main view model as the program builds it, with a real telemetry client, over the catalog of LoadCatalog.
        /// </summary>
        private static async Task<(MainViewModel, AppPackage)> MainViewModelWithCatalog()
        {
            var (dal, catalog) = await LoadCatalog();
            var service = NewUpdateService();
            // The constructor was skipped, so the UpdaterDal auto-property is set through its
            // compiler-generated backing field.
            typeof(UpdateServiceViewModel).GetField("<UpdaterDal>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, dal);
            return (new MainViewModel(service, null, null, null, new AnalyticTelemetryClient()), catalog.Apps.Single().Packages.Single());
        }

        /// <summary>
        /// Waits until the condition holds, for ten seconds at most.
        /// </summary>
        private static async Task Until(Func<bool> i_Condition)
        {
            // 500 polls of 20 ms give ten seconds. On timeout it returns quietly and the
            // assertions that follow report the failure.
            for (var i = 0; i < 500 && !i_Condition(); i++)
                await Task.Delay(20);
        }

        [Fact]
        public void SearchHidesOtherProductsAndCountsOnlyTheirInstalledPendingPackages()
        {
            var service = NewUpdateService();
            // Editor has one installed pending, one installed up-to-date and one uninstalled
            // pending package. Viewer has one installed package with an update available.
            service.AllAppsCollections = new ObservableCollection<ProductRemote>
            {
                Product("Editor", Package(true, ProductStates.Pending), Package(true, ProductStates.UpToDate), Package(false, ProductStates.Pending)),
                Product("Viewer", Package(true, ProductStates.UpdateAvailable))
            };
            var main = new MainViewModel(service, null, null, null, null);

            // "EDIT" matches Editor despite the case. IsFiltered marks the hidden product, so only
            // Viewer is true.
            main.UpdateSearch.Execute("EDIT");
            Assert.Equal(new[] { false, true }, service.AllAppsCollections.Select(i_X => i_X.IsFiltered));
            // With Viewer hidden, only Editor's installed pending package counts, not its
            // up-to-date one or its uninstalled pending one.
            Assert.Equal(1, service.AvailableUpdateCount);
            main.UpdateSearch.Execute("");
            Assert.DoesNotContain(service.AllAppsCollections, i_X => i_X.IsFiltered);
            // With no filter, Viewer's installed package with an available update raises the count
            // to 2.
            Assert.Equal(2, service.AvailableUpdateCount);
        }

        [Fact]
        public void ToggledTabIsRestoredByTheNextMainView()
        {
            var main = new MainViewModel(NewUpdateService(), null, null, null, null);
            var installed = main.InstalledSelected;

            // The toggle is persisted, so a main view model built afterwards starts on the other
            // tab.
            main.ToggleViewCommand.Execute(null);
            Assert.Equal(!installed, new MainViewModel(NewUpdateService(), null, null, null, null).InstalledSelected);
            main.ToggleViewCommand.Execute(null);
            Assert.Equal(installed, new MainViewModel(NewUpdateService(), null, null, null, null).InstalledSelected);
        }

        private static ProductRemote Product(string i_Name, params AppPackage[] i_Packages)
        {
            return new ProductRemote { Name = i_Name, Packages = i_Packages.ToList() };
        }

        private static AppPackage Package(bool i_Installed, ProductStates i_State)
        {
            return new AppPackage { IsInstalled = i_Installed, State = i_State };
        }
    }
}
