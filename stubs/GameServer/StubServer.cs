// Stand-in for the game server: no game rules. It answers each WebSocket request by the first matching rule of a
// scenario, relays player messages ("a":"msg") to the other clients, logs every request, and serves static files
// (the asset bundles, pictures, and "/" whose Date header starts the client's world clock). Loopback only.
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.FileProviders;

namespace GameServer;

/// <summary>
/// Scenario: a JSON array of rules (or {"rules":[...]}), e.g.
/// [{"match":{"a":"auth","login":"x"},"send":[{"a":"auth","uid":"1"},{"cmd":"list","users":[]}]}].
/// A rule matches when every field of "match" equals the request's top-level field of that name (compared as JSON
/// text, strings without quotes; a pattern ending in * matches by prefix; an empty or missing match takes every request).
/// "send" lists the messages sent back to the requester in order; a message with "_delay": seconds waits that long
/// after the previous one (the key is removed before sending).
/// A player's uid (the relay's fid) is the "uid" of the auth reply sent to it, else its connection number.
/// </summary>
public sealed class StubServer
{
    public const string BundlesPath = "/download/1063/windows";

    private readonly List<string> _requests = new List<string>();
    private readonly ConcurrentDictionary<Client, bool> _clients = new ConcurrentDictionary<Client, bool>();
    private readonly CancellationTokenSource _stopping = new CancellationTokenSource();
    private WebApplication _app;
    private JsonArray _rules = new JsonArray();
    private int _connections;

    public int Port { get; private set; }

    public string BaseUrl => $"http://127.0.0.1:{Port}";

    public int ClientCount => _clients.Count;

    /// <summary>Every request received so far, as its raw JSON, in order.</summary>
    public IReadOnlyList<string> Requests
    {
        get
        {
            lock (_requests)
            {
                return _requests.ToArray();
            }
        }
    }

    /// <summary>Starts listening on 127.0.0.1:port (0 picks a free port; see Port). Missing folders are skipped.</summary>
    public static async Task<StubServer> StartAsync(int port, string scenarioJson, string bundlesDir, string wwwDir)
    {
        var server = new StubServer();
        server.SetScenario(scenarioJson);
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
        builder.Services.Configure<HostOptions>(options => options.ShutdownTimeout = TimeSpan.FromSeconds(2));
        var app = builder.Build();
        app.UseWebSockets();
        app.Use(async (context, next) =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                await next();
                return;
            }

            Console.WriteLine("CONNECT " + context.Request.Path + context.Request.QueryString);
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            await server.ServeAsync(socket);
        });
        AddFiles(app, BundlesPath, bundlesDir);
        AddFiles(app, "", wwwDir);
        app.MapMethods("/", new[] { "GET", "HEAD" }, () => Results.Text("game server stand-in\n"));
        await app.StartAsync();
        server._app = app;
        string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        server.Port = new Uri(address).Port;
        return server;
    }

    public void SetScenario(string scenarioJson)
    {
        JsonNode node = string.IsNullOrWhiteSpace(scenarioJson) ? null : JsonNode.Parse(scenarioJson);
        _rules = (node as JsonArray) ?? (node?["rules"] as JsonArray) ?? new JsonArray();
    }

    /// <summary>Sends a message (a push) to every connected client.</summary>
    public Task PushAsync(string json)
    {
        return Task.WhenAll(_clients.Keys.Select(client => client.SendAsync(json)));
    }

    public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

    public async Task StopAsync()
    {
        if (_stopping.IsCancellationRequested)
        {
            return;
        }

        foreach (Client client in _clients.Keys)
        {
            await client.CloseAsync();
        }

        // Clients answer the close; any that do not within a second are cut off.
        for (int wait = 0; wait < 20 && !_clients.IsEmpty; wait++)
        {
            await Task.Delay(50);
        }

        _stopping.Cancel();
        await _app.StopAsync();
        await _app.DisposeAsync();
    }

    private static void AddFiles(WebApplication app, string requestPath, string dir)
    {
        if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
        {
            return;
        }

        app.UseStaticFiles(new StaticFileOptions
        {
            RequestPath = requestPath,
            FileProvider = new PhysicalFileProvider(Path.GetFullPath(dir)),
            ServeUnknownFileTypes = true,
            DefaultContentType = "application/octet-stream"
        });
    }

    private async Task ServeAsync(WebSocket socket)
    {
        var client = new Client(socket, Interlocked.Increment(ref _connections).ToString());
        _clients[client] = true;
        try
        {
            string text;
            while ((text = await ReceiveAsync(socket, _stopping.Token)) != null)
            {
                await HandleAsync(client, text);
            }
        }
        catch (Exception)
        {
            // A client that drops the connection, or the server stopping.
        }
        finally
        {
            _clients.TryRemove(client, out _);
        }
    }

    private async Task HandleAsync(Client client, string text)
    {
        Console.WriteLine("REQ " + text);
        lock (_requests)
        {
            _requests.Add(text);
        }

        JsonObject request;
        try
        {
            request = JsonNode.Parse(text) as JsonObject;
        }
        catch (JsonException)
        {
            request = null;
        }

        if (request == null)
        {
            return;
        }

        if (Text(request["a"]) == "msg")
        {
            var relayed = new JsonObject { ["cmd"] = "msg", ["fid"] = client.Uid };
            foreach (var field in request.Where(field => field.Key != "a" && field.Key != "cmd" && field.Key != "fid"))
            {
                relayed[field.Key] = field.Value?.DeepClone();
            }

            string json = relayed.ToJsonString();
            await Task.WhenAll(_clients.Keys.Where(other => other != client).Select(other => other.SendAsync(json)));
        }

        JsonObject rule = _rules.OfType<JsonObject>().FirstOrDefault(r => Matches(r["match"] as JsonObject, request));
        if (rule?["send"] is JsonArray send)
        {
            await SendAllAsync(client, send.Select(message => message?.DeepClone()).OfType<JsonObject>().ToList());
        }
    }

    // Messages before the first delayed one go out at once; the rest follow in the background, in order.
    private async Task SendAllAsync(Client client, List<JsonObject> messages)
    {
        int delayed = messages.FindIndex(message => message.ContainsKey("_delay"));
        foreach (JsonObject message in delayed < 0 ? messages : messages.Take(delayed))
        {
            await SendAsync(client, message);
        }

        if (delayed >= 0)
        {
            _ = Task.Run(async () =>
            {
                foreach (JsonObject message in messages.Skip(delayed))
                {
                    if (message.TryGetPropertyValue("_delay", out JsonNode delay))
                    {
                        await Task.Delay(TimeSpan.FromSeconds(double.Parse(Text(delay), System.Globalization.CultureInfo.InvariantCulture)));
                    }

                    await SendAsync(client, message);
                }
            });
        }
    }

    private static async Task SendAsync(Client client, JsonObject message)
    {
        message.Remove("_delay");
        if (Text(message["a"]) == "auth" && message["uid"] != null && string.IsNullOrEmpty(Text(message["err"])))
        {
            client.Uid = Text(message["uid"]);
        }

        await client.SendAsync(message.ToJsonString());
    }

    private static bool Matches(JsonObject match, JsonObject request)
    {
        return match == null || match.All(field => request.TryGetPropertyValue(field.Key, out JsonNode value)
                                                   && Like(Text(value), Text(field.Value)));
    }

    private static bool Like(string value, string pattern)
    {
        return pattern != null && pattern.EndsWith('*')
            ? value != null && value.StartsWith(pattern[..^1], StringComparison.Ordinal)
            : value == pattern;
    }

    private static string Text(JsonNode node)
    {
        if (node == null)
        {
            return null;
        }

        return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
    }

    private static async Task<string> ReceiveAsync(WebSocket socket, CancellationToken token)
    {
        var buffer = new byte[16 * 1024];
        using var message = new MemoryStream();
        while (true)
        {
            WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, token);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                if (socket.State == WebSocketState.CloseReceived)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                }

                return null;
            }

            message.Write(buffer, 0, result.Count);
            if (result.EndOfMessage)
            {
                return Encoding.UTF8.GetString(message.ToArray());
            }
        }
    }

    private sealed class Client
    {
        private readonly WebSocket _socket;
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

        public Client(WebSocket socket, string uid)
        {
            _socket = socket;
            Uid = uid;
        }

        public string Uid { get; set; }

        public async Task SendAsync(string json)
        {
            await _sendLock.WaitAsync();
            try
            {
                if (_socket.State == WebSocketState.Open)
                {
                    await _socket.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None);
                }
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                _sendLock.Release();
            }
        }

        public async Task CloseAsync()
        {
            await _sendLock.WaitAsync();
            try
            {
                if (_socket.State == WebSocketState.Open)
                {
                    using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(1));
                    // 1001, going away: what a server that goes down tells its clients.
                    await _socket.CloseOutputAsync(WebSocketCloseStatus.EndpointUnavailable, "server stopping", timeout.Token);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
            {
            }
            finally
            {
                _sendLock.Release();
            }
        }
    }
}
