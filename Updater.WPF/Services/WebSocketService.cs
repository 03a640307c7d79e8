/*
 * Keeps a websocket connection to the update notification server and turns its messages into
 * download work. Initialize downloads the socket settings file from the catalog's server.
 * InitializeSocket then creates a client, forwards incoming messages to MessageReceivedAction and
 * connection status to the mediator, and hooks application exit to cancel and disconnect.
 * CheckHealth reconnects with the settings already loaded, and UnpackServerWorkPacket decodes a
 * message into download infos keyed by order identity.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Cannoli.Services.MessageBox;
using Cannoli.v5_0.Interfaces;
using GarrolorUpdater.DAL;
using GarrolorUpdater.DAL.Interfaces;
using GarrolorUpdater.DAL.Models;
using GarrolorUpdater.DAL.Services;
using GarrolorUpdater.Models;
using GarrolorUpdater.Models.Interfaces;
using GarrolorUpdater.Socket;
using Newtonsoft.Json;
using NLog;
using WebSocket4Net;
using Models = GarrolorUpdater.Models;
using Updater.WPF.Properties;

namespace Updater.WPF.Services
{
    public class WebSocketService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IMediator _mediator;
        private WebSocketConfiguration _webSocketConfiguration;

        internal Client WebSocket { get; set; }

        /// <summary>
        /// One token source serves the whole lifetime of the service; it is shared by every client
        /// the service creates and is cancelled on application exit.
        /// </summary>
        private CancellationTokenSource WebSocketCancellationSource { get; } = new CancellationTokenSource();

        public Action<string> MessageReceivedAction { private get; set; }

        public WebConfiguration ProxyConfiguration { private get; set; }

        public WebSocketService(IMediator i_Mediator)
        {
            _mediator = i_Mediator;
        }


        /// <summary>
        /// Returns false without a download when there is no update manager, and also when copying
        /// the file fails. On success the settings are read from the local copy.
        /// </summary>
        private async Task<bool> LoadConfiguration(IUpdaterDal i_UpdateService)
        {
            if (i_UpdateService.CatalogManager.UpdateManger == null)
                return false;

            var service = new IoService(i_UpdateService.HttpService);
            var socketConfiguration = new DefaultRemoteFile
            {
                Server = new DefaultRemoteServer
                {
                    Server = i_UpdateService.CatalogManager.Catalog.Server,
                },
                File = "Sockets.json",
                LocalLocation = "Sockets.json".ToAppDataFilename()
            };

            if (!await service.Copy(socketConfiguration))
            {
                Logger.Error("  Error downloadig " + socketConfiguration.File);
                return false;
            }
            _webSocketConfiguration = JsonService.Deserialize<WebSocketConfiguration>(socketConfiguration.LocalLocation);
            return true;
        }


        /// <summary>
        /// Load configuration and connect, notify on message arrival or connection status change
        /// </summary>
        /// <param name="i_UpdateService">Updater data layer</param>
        /// <param name="i_ForceReload">Reload even if a socket already exists</param>
        public async Task Initialize(IUpdaterDal i_UpdateService, bool i_ForceReload)
        {
            // An open socket is never replaced. A socket that is not open is replaced only when
            // i_ForceReload is true, and then the settings are downloaded again as well.
            if (WebSocket != null)
            {
                // If socket is running do not reload configuration
                if (WebSocket.State == WebSocketState.Open || !i_ForceReload)
                    return;
            }

            if (await LoadConfiguration(i_UpdateService))
                InitializeSocket();
            else
                new MessageBoxService().ShowWarning(Resources.WebSocketService_Initialize_Unable_to_connect_to_automatic_update_notification_server__You_will_have_to_check_for_updates_manually);
        }


        /// <summary>
        /// Async void because it is an event handler. It cancels the shared token before
        /// disconnecting the current client.
        /// </summary>
        private async void OnExit(object i_Sender, ExitEventArgs i_Args)
        {
            if (WebSocket != null)
            {
                WebSocketCancellationSource.Cancel();
                await WebSocket.Disconnect();
            }
        }


        /// <summary>
        /// Check health of websocket, reopen if it is disconnected
        /// </summary>
        public void CheckHealth()
        {
            if (WebSocket != null)
            {
                // Does nothing until Initialize has created a socket and loaded the settings;
                // those settings are reused, not downloaded again.
                if (!WebSocket.IsConnected && _webSocketConfiguration != null)
                {
                    Application.Current.Exit -= OnExit;
                    InitializeSocket();
                }
            }
        }


        private void InitializeSocket()
        {
            WebSocket = new Client();
            WebSocket.Connect(_webSocketConfiguration.WebSocketUrl, ProxyConfiguration, WebSocketCancellationSource.Token);
            // The lambda reads MessageReceivedAction when each message arrives, so a handler
            // assigned after connecting still receives messages.
            WebSocket.MessageReceivedAction = i_Message => MessageReceivedAction?.Invoke(i_Message);
            // Status changes reach the mediator under the key ConnectionStatusUpdate.
            WebSocket.ConnectionStatusChangedAction = i_State => _mediator.TriggerColleagues<string>("ConnectionStatusUpdate", i_State);

            // Unhooked first, so a forced reload adds the exit handler once, as CheckHealth does.
            Application.Current.Exit -= OnExit;
            Application.Current.Exit += OnExit;
        }


        /// <summary>
        /// Package from server in JSON string to dictionary of download infos
        /// </summary>
        /// <param name="i_Message">A JSON string with orders</param>
        /// <returns>A dictionary of download infos by identity</returns>
        public Dictionary<string, Models.DownloadInfo> UnpackServerWorkPacket(string i_Message)
        {
            var downloadInfos = new Dictionary<string, Models.DownloadInfo>();
            try
            {
                // The anonymous templates give the expected shape: an outer packet whose Orders
                // each carry an identity and a DownloadInfo that is itself a JSON string.
                var anonInstructionPacket = new
                {
                    Identity = "",
                    Orders = new[]
                    {
                        new
                        {
                            Identity = "",
                            DownloadInfo = "",
                        }
                    }
                };

                var instructionPacket = JsonConvert.DeserializeAnonymousType(i_Message, anonInstructionPacket);
                foreach (var instruction in instructionPacket.Orders)
                {
                    var anonInfo = new
                    {
                        DownloadInfo = new Models.DownloadInfo()
                    };

                    // The inner string is parsed a second time and must wrap the info in a
                    // DownloadInfo property. For example, an order with Identity "a" and
                    // DownloadInfo {"DownloadInfo":{...}} adds key "a".
                    var downloadInfo = JsonConvert.DeserializeAnonymousType(instruction.DownloadInfo, anonInfo);
                    // A repeated order identity makes Add throw. The catch then returns the
                    // entries added before it and drops the rest, and any other parse failure
                    // likewise returns the partial dictionary.
                    downloadInfos.Add(instruction.Identity, downloadInfo.DownloadInfo);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return downloadInfos;
        }
    }
}
