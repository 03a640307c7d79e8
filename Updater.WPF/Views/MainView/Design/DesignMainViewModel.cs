/*
 * A design-time main view model that fills UpdateService.AllAppsCollections with four fixed sample
 * products, so the designer can lay out each product and package state. It uses the parameterless
 * base constructor, so no commands, services or settings are set up. Only the update service and
 * its collection exist.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using GarrolorUpdater.Models;
using Updater.WPF.Services;

namespace Updater.WPF.Views.MainView.Design
{
    public class DesignMainViewModel : MainViewModel
    {
        public DesignMainViewModel()
        {
            // All four constructor arguments are null here. The collection is assigned directly
            // afterwards instead of being loaded by a refresh.
            UpdateService = new UpdateServiceViewModel(null, null, null, null);
            UpdateService.AllAppsCollections = new ObservableCollection<ProductRemote>
                (
                new List<ProductRemote>()
                {
                    new ProductRemote
                    {
                        // Each of the first three products has one package in a different state:
                        // Downloaded, UpToDate and UpdateAvailable.
                        Name = "Sample application",
                        Description ="This is a sample description",
                        Packages = new List<AppPackage>
                        {
                            new AppPackage
                            {
                                DisplayName = "V 1.0",
                                State = ProductStates.Downloaded
                            }
                        }
                    },
                    new ProductRemote
                    {
                        Name = "Sample Current application",
                        Description ="This is a sample description",
                        Packages = new List<AppPackage>
                        {
                            new AppPackage
                            {
                                DisplayName = "V 1.0",
                                State = ProductStates.UpToDate,
                            }
                        }
                    },
                    new ProductRemote
                    {
                        Name = "Old Application",
                        Description ="This is a sample description",
                        Packages = new List<AppPackage>
                        {
                            new AppPackage
                            {
                                DisplayName = "V 1.1",
                                State = ProductStates.UpdateAvailable
                            }
                        }
                    },

                    new ProductRemote
                    {
                        Name = "Inspect",
                        Description ="This is a sample description",
                        Packages = new List<AppPackage>
                        {
                            new AppPackage
                            {
                                // The last product has two packages. The first is an installed V
                                // 1.0 in the Installing state, with fixed DownloadInfo figures for
                                // the progress display. The second is a V 1.1 that is not
                                // installed and is in UpdateAvailable, which covers a product with
                                // more than one version.
                                State = ProductStates.Installing,
                                DisplayName = "V 1.0",
                                IsInstalled = true,
                                DownloadInfo = new DownloadInfo
                                {
                                    DownloadBytesReceived=21312,
                                    DownloadProgress=21,
                                    DownloadTotalBytesToReceive = 3242343,
                                    DownloadRate ="22 bytes"

                                }
                            },
                            new AppPackage
                            {
                                State = ProductStates.UpdateAvailable,
                                DisplayName = "V 1.1",
                                IsInstalled = false
                            }
                        }
                    },

                });
        }
    }
}
