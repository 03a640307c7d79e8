// Stand-in for the updater library's notification socket client (no registry serves it), over WebSocket4Net.
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GarrolorUpdater.Models;
using SuperSocket.ClientEngine.Proxy;
using WebSocket4Net;

namespace GarrolorUpdater.Socket
{
    /// <summary>
    /// One connection to the update server's notification socket.
    /// </summary>
    public class Client
    {
        private WebSocket _socket;

        public Action<string> MessageReceivedAction { get; set; }
        /// <summary>
        /// Called with the new state when the socket opens, closes or fails.
        /// </summary>
        public Action<WebSocketState> ConnectionStatusChangedAction { get; set; }
        public WebSocketState State => _socket?.State ?? WebSocketState.None;
        public bool IsConnected => State == WebSocketState.Open;

        /// <summary>
        /// Starts connecting (through the configured proxy unless it is bypassed); the token closes the socket.
        /// </summary>
        public void Connect(string i_Url, WebConfiguration i_Proxy, CancellationToken i_Token)
        {
            _socket = new WebSocket(i_Url);
            var proxy = i_Proxy?.CreateProxy();
            if (proxy != null && !proxy.IsBypassed(new Uri(i_Url)))
                _socket.Proxy = new HttpConnectProxy(new DnsEndPoint(proxy.Address.Host, proxy.Address.Port));
            _socket.Opened += (i_Sender, i_Args) => ConnectionStatusChangedAction?.Invoke(State);
            _socket.Closed += (i_Sender, i_Args) => ConnectionStatusChangedAction?.Invoke(State);
            _socket.Error += (i_Sender, i_Args) => ConnectionStatusChangedAction?.Invoke(State);
            _socket.MessageReceived += (i_Sender, i_Args) => MessageReceivedAction?.Invoke(i_Args.Message);
            i_Token.Register(() => _ = Disconnect());
            _socket.Open();
        }

        /// <summary>
        /// Closes the socket and waits (at most 5 s) until it is closed.
        /// </summary>
        public async Task Disconnect()
        {
            if (_socket == null || State == WebSocketState.None || State == WebSocketState.Closed)
                return;
            var closed = new TaskCompletionSource<bool>();
            _socket.Closed += (i_Sender, i_Args) => closed.TrySetResult(true);
            _socket.Close();
            await Task.WhenAny(closed.Task, Task.Delay(5000));
        }
    }
}
