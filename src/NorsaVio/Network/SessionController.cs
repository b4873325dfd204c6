/*
 * Opens one WebSocket to the game server and turns its open, message, error and abnormal-close
 * callbacks into the Connected, MessageReceived and ConnectionError events. The callbacks only
 * enqueue closures, and subscribers run when Tick drains them. SendMsg writes UTF-8 text only
 * while the socket is open, and traffic in both directions is logged. Connect does nothing after
 * its first call or after Dispose, and ConnectionError fires at most once per instance.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using HybridWebSocket;
using NorsaVio.Launcher;
using Zenject;

namespace NorsaVio.Network
{
    /// <summary>
    /// The one connection to the game server. Socket callbacks come from a background thread, so they are
    /// queued and raised on the main thread in Tick. AppConfig Key travels as the query parameter key.
    /// </summary>
    public class SessionController : ITickable, IDisposable
    {
        private const string ConnectionLostMessage = "Connection lost.";

        public event Action Connected;
        public event Action<string> MessageReceived;
        public event Action<string> ConnectionError;

        /// <summary>
        /// Written from the socket thread and drained by Tick, hence a concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<Action> _events = new ConcurrentQueue<Action>();
        private IWebSocket _socket;
        private bool _failed;
        private bool _disposed;

        public void Connect()
        {
            if (_socket != null || _disposed)
            {
                return;
            }

            _socket = WebSocketFactory.CreateInstance(BuildUrl(AppConfig.Config.Host, AppConfig.Config.Key));
            _socket.OnOpen += () => _events.Enqueue(() => Connected?.Invoke());
            _socket.OnMessage += data =>
            {
                // Decoding happens on the socket thread, so the queued closure carries the
                // finished string.
                string message = Encoding.UTF8.GetString(data);
                _events.Enqueue(() =>
                {
                    LoggingManager.AddLog(LogType.Response, message);
                    MessageReceived?.Invoke(message);
                });
            };
            _socket.OnError += error => _events.Enqueue(() => Fail(error));
            _socket.OnClose += code =>
            {
                // A normal close raises nothing, and any other code reports ConnectionLostMessage.
                if (code != WebSocketCloseCode.Normal)
                {
                    _events.Enqueue(() => Fail(ConnectionLostMessage));
                }
            };
            _socket.Connect();
        }

        public void SendMsg(string message)
        {
            // Messages sent before the socket opens or after it closes are dropped with a warning,
            // not queued.
            if (_socket == null || _socket.GetState() != WebSocketState.Open)
            {
                LoggingManager.AddLog(LogType.Warning, "Not connected, not sent: " + message);
                return;
            }

            LoggingManager.AddLog(LogType.Request, message);
            _socket.Send(Encoding.UTF8.GetBytes(message));
        }

        public void Tick()
        {
            // Only what is queued now: messages that handlers cause arrive on a later frame.
            for (int count = _events.Count; count > 0 && !_disposed && _events.TryDequeue(out Action raise); count--)
            {
                raise();
            }
        }

        public void Dispose()
        {
            // Set first so that Tick stops raising anything still queued.
            _disposed = true;
            if (_socket != null && _socket.GetState() != WebSocketState.Closed)
            {
                _socket.Close();
            }
        }

        private void Fail(string error)
        {
            // A socket error is followed by its close; the user is told once.
            if (_failed)
            {
                return;
            }

            _failed = true;
            LoggingManager.AddLog(LogType.ResponseError, error);
            // An empty error text falls back to ConnectionLostMessage.
            ConnectionError?.Invoke(string.IsNullOrEmpty(error) ? ConnectionLostMessage : error);
        }

        private static string BuildUrl(string host, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return host;
            }

            return host + (host.Contains("?") ? "&" : "?") + "key=" + Uri.EscapeDataString(key);
        }
    }
}
