// Command line of the game server stand-in (see StubServer.cs):
//   dotnet run --project stubs/GameServer -- [--port 5123] [--scenario FILE] [--bundles DIR] [--www DIR]
// Port: --port, else env GAMESERVER_PORT, else 5123. Defaults: scenario.json and www/ beside the program,
// bundles src/AssetBundles under the current folder. Stops on Ctrl+C.
using GameServer;

string Option(string name, string fallback)
{
    int index = Array.IndexOf(args, "--" + name);
    return index >= 0 && index + 1 < args.Length ? args[index + 1] : fallback;
}

int port = int.Parse(Option("port", Environment.GetEnvironmentVariable("GAMESERVER_PORT") ?? "5123"));
string scenario = Option("scenario", Path.Combine(AppContext.BaseDirectory, "scenario.json"));
string bundles = Option("bundles", Path.Combine("src", "AssetBundles"));
string www = Option("www", Path.Combine(AppContext.BaseDirectory, "www"));

var server = await StubServer.StartAsync(port, File.ReadAllText(scenario), bundles, www);
Console.WriteLine($"Game server stand-in on {server.BaseUrl} (WebSocket ws://127.0.0.1:{server.Port}/), scenario {scenario}, " +
                  $"bundles {Path.GetFullPath(bundles)} at {StubServer.BundlesPath}/, www {Path.GetFullPath(www)}");
await server.WaitForShutdownAsync();
await server.StopAsync();
