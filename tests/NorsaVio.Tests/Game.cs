using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GameServer;
using Newtonsoft.Json.Linq;
using NorsaVio.Host;
using NorsaVio.Launcher;
using NorsaVio.ResourceLoading.AssetsBundle;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorsaVio.Tests
{
    /// <summary>
    /// One run of the program as the host builds it, against the server stand-in with the test's scenario.
    /// </summary>
    public sealed class Game : IAsyncDisposable
    {
        private static readonly string Repo = FindRepo();

        public StubServer Server { get; private set; }

        public static string SampleScenario => File.ReadAllText(Path.Combine(Repo, "stubs/GameServer/scenario.json"));

        /// <summary>
        /// The sample scenario with the given rules in front of its own, so they match first.
        /// </summary>
        public static string With(params string[] rules)
        {
            var sample = JToken.Parse(SampleScenario);
            var list = sample is JArray array ? array : (JArray)sample["rules"];
            return new JArray(rules.Select(JToken.Parse).Concat(list)).ToString();
        }

        public static async Task<Game> StartAsync(string scenario = null, int scene = 1, string dataDir = null, string bundles = null, string www = null)
        {
            System.Environment.SetEnvironmentVariable("NORSAVIO_DATA_DIR", dataDir ?? Directory.CreateTempSubdirectory("norsavio-test").FullName);
            Engine.ResetForTests();
            // A new process starts with no listeners on the loader's static events, no logs and the launcher choice read anew.
            foreach (var field in typeof(ProgressLoadingAssets).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            {
                field.SetValue(null, null);
            }
            // A static constructor runs once per process, even when invoked by reflection: read the stored choice as it does.
            typeof(LauncherSettings).GetProperty("Settings").SetValue(null, UnityEngine.JsonUtility.FromJson<LauncherSettings>(UnityEngine.PlayerPrefs.GetString("app_settings", "{}")));
            LoggingManager.ListLogs.Clear();
            Engine.EchoLog = System.Environment.GetEnvironmentVariable("NORSAVIO_TEST_LOG") == "1";
            var game = new Game
            {
                Server = await StubServer.StartAsync(0, scenario ?? SampleScenario, bundles ?? Path.Combine(Repo, "src/AssetBundles"), www ?? Path.Combine(Repo, "stubs/GameServer/www"))
            };
            AppConfig.Config.Host = $"ws://127.0.0.1:{game.Server.Port}/";
            System.Environment.SetEnvironmentVariable("NORSAVIO_WEB_BASE", game.Server.BaseUrl);
            Scenes.Install();
            Engine.ActiveSceneIndex = scene;
            Scenes.Build(scene);
            return game;
        }

        /// <summary>
        /// Runs frames of a thirtieth of a second until the condition holds; fails after the given seconds of real time.
        /// </summary>
        public void Until(Func<bool> condition, string what, float seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, $"timed out waiting for {what}\n{Engine.DumpScreen()}\n{string.Join("\n", Server.Requests)}");
                Frame();
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Game time passes without waiting for anything.
        /// </summary>
        public void Wait(float seconds)
        {
            for (var t = 0f; t < seconds; t += 1f / 30)
            {
                Frame();
            }
        }

        /// <summary>
        /// One frame. While a ping that the server got has no reply in the client's log yet, frames keep to real time, as
        /// in the game, so that a slow way over the loopback can't outlast the client's 30-second check in fast game time.
        /// </summary>
        private void Frame()
        {
            Engine.RunFrame();
            if (Server.Requests.Count(r => r.Contains("\"a\":\"ping\"")) > LoggingManager.ListLogs.Count(l => l.StartsWith("Response: ") && l.Contains("\"a\":\"ping\"")))
            {
                Thread.Sleep(33);
            }
        }

        public bool Shows(string text) => Engine.DumpScreen().Contains(text);

        public bool Sent(string fragment) => Server.Requests.Any(r => r.Contains(fragment));

        /// <summary>
        /// From the game scene's start: content download confirmed, login as the sample user, world entered.
        /// </summary>
        public void LogIn(string login = "hero", string password = "secret")
        {
            Until(() => Engine.Click("Продолжить") || Shows("[LoginButton]"), "the download dialog or the login panel");
            Until(() => Shows("[LoginButton]") && Server.ClientCount > 0, "the login panel and the connection");
            Wait(0.2f);
            Assert.True(Engine.Type("LoginInput", login));
            Assert.True(Engine.Type("PasswordInput", password));
            Assert.True(Engine.Click("Keys1"));
            Assert.True(Engine.Click("LoginButton"));
        }

        public void EnterWorld()
        {
            LogIn();
            Until(() => Shows("[ScanButton]") && Sent("\"a\":\"list\""), "the world");
        }

        /// <summary>
        /// A tap on the ground at a world point, through the main camera as the player sees it.
        /// </summary>
        public void TapWorld(float x, float z) => Engine.Tap(UnityEngine.Camera.main.WorldToScreenPoint(new UnityEngine.Vector3(x, 0, z)));

        /// <summary>
        /// The staff teleport of the map panel, then the map closed.
        /// </summary>
        public void TeleportTo(float x, float z)
        {
            Assert.True(Engine.Click("MinimapButton"));
            Wait(0.1f);
            Assert.True(Engine.Type("TeleportX", x.ToString()) && Engine.Type("TeleportY", z.ToString()));
            Assert.True(Engine.Click("TeleportToButton"));
            Wait(0.5f);
            Assert.True(Engine.Click("MapPanel(Clone)/CloseButton"));
            Wait(0.1f);
        }

        /// <summary>
        /// A message that the server pushes to every connected client.
        /// </summary>
        public void Push(string json) => Server.PushAsync(json).GetAwaiter().GetResult();

        /// <summary>
        /// An object of the running game scene, as the scene context holds it.
        /// </summary>
        public T Resolve<T>() => Scenes.Context.Container.Resolve<T>();

        public async ValueTask DisposeAsync()
        {
            Engine.ResetForTests();
            await Server.StopAsync();
        }

        private static string FindRepo()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "NorsaVio.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }
}
