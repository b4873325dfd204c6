// Stand-in for the HybridWebSocket library's missing socket class and factory (its interface and enums are in
// src/HybridWebSocket), over System.Net.WebSockets.ClientWebSocket. Events are raised from the background receive loop.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace HybridWebSocket
{
    public class WebSocket : IWebSocket
    {
        private readonly Uri _uri;
        private readonly ClientWebSocket _socket = new ClientWebSocket();
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private readonly object _sendLock = new object();
        private Task _sendChain = Task.CompletedTask;
        private Task _run = Task.CompletedTask;
        private bool _closeRequested;

        public event WebSocketOpenEventHandler OnOpen;
        public event WebSocketMessageEventHandler OnMessage;
        public event WebSocketErrorEventHandler OnError;
        public event WebSocketCloseEventHandler OnClose;

        public WebSocket(string url)
        {
            _uri = new Uri(url);
        }

        public void Connect()
        {
            _run = Task.Run(RunAsync);
        }

        public void Close(WebSocketCloseCode code = WebSocketCloseCode.Normal, string reason = null)
        {
            _closeRequested = true;
            if (_socket.State != System.Net.WebSockets.WebSocketState.Open)
            {
                _cancel.Cancel();
                return;
            }

            var status = (WebSocketCloseStatus)(code == WebSocketCloseCode.NotSet ? WebSocketCloseCode.Normal : code);
            Enqueue(() => _socket.CloseOutputAsync(status, reason ?? string.Empty, CancellationToken.None));
            // A blocking close: what was sent before it goes out, and the server's close ends the receive loop.
            _run.Wait(TimeSpan.FromSeconds(2));
        }

        public void Send(byte[] data)
        {
            // Each Send goes out as a text frame, whereas the library sends a byte array as a
            // binary frame.
            Enqueue(() => _socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, _cancel.Token));
        }

        public WebSocketState GetState()
        {
            switch (_socket.State)
            {
                case System.Net.WebSockets.WebSocketState.None:
                case System.Net.WebSockets.WebSocketState.Connecting:
                    return WebSocketState.Connecting;
                case System.Net.WebSockets.WebSocketState.Open:
                    return WebSocketState.Open;
                case System.Net.WebSockets.WebSocketState.CloseSent:
                case System.Net.WebSockets.WebSocketState.CloseReceived:
                    return WebSocketState.Closing;
                default:
                    return WebSocketState.Closed;
            }
        }

        // Sends go out one at a time, in call order.
        private void Enqueue(Func<Task> send)
        {
            lock (_sendLock)
            {
                _sendChain = _sendChain.ContinueWith(async _ =>
                {
                    try
                    {
                        await send();
                    }
                    catch (Exception e) when (!_closeRequested)
                    {
                        OnError?.Invoke(e.Message);
                    }
                    catch (Exception)
                    {
                    }
                }, TaskScheduler.Default).Unwrap();
            }
        }

        private async Task RunAsync()
        {
            try
            {
                await _socket.ConnectAsync(_uri, _cancel.Token);
            }
            catch (Exception e)
            {
                if (!_closeRequested)
                {
                    OnError?.Invoke(e.Message);
                }

                OnClose?.Invoke(_closeRequested ? WebSocketCloseCode.Normal : WebSocketCloseCode.Abnormal);
                return;
            }

            OnOpen?.Invoke();
            var buffer = new byte[16 * 1024];
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), _cancel.Token);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (_socket.State == System.Net.WebSockets.WebSocketState.CloseReceived)
                        {
                            await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        }

                        OnClose?.Invoke((WebSocketCloseCode)(int)(result.CloseStatus ?? WebSocketCloseStatus.Empty));
                        return;
                    }

                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        byte[] data = message.ToArray();
                        message.SetLength(0);
                        OnMessage?.Invoke(data);
                    }
                }
            }
            catch (Exception e)
            {
                if (!_closeRequested)
                {
                    OnError?.Invoke(e.Message);
                }

                OnClose?.Invoke(_closeRequested ? WebSocketCloseCode.Normal : WebSocketCloseCode.Abnormal);
            }
        }
    }

    public static class WebSocketFactory
    {
        public static IWebSocket CreateInstance(string url)
        {
            return new WebSocket(url);
        }
    }
}
