/*
 * End-to-end tests of startup, the bundle download and login. Each test starts a Game against a
 * scripted server and drives the screen with Engine clicks, typing and toggles. It then polls with
 * game.Until until the screen text or the sent requests match. Server replies are scenario rules
 * that pair a match object with the messages sent back, and Auth and Hero build the rule and
 * player record for the auth request. Some tests start the game twice on one data directory to see
 * what survives a restart, and two capture Console.Out to read the OpenURL lines the game prints.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine.StandIn;
using Xunit;

namespace NorsaVio.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// Builds a rule that answers every request whose a field is auth with the given replies.
        /// The reply text is spliced in raw, so it must be one or more complete JSON objects
        /// separated by commas.
        /// </summary>
        private static string Auth(string reply) => "{\"match\":{\"a\":\"auth\"},\"send\":[" + reply + "]}";

        /// <summary>
        /// Fields of a successful auth reply without braces or a position, so tests can wrap it and
        /// append pos, bid or client_last_ver. The uid 7 here is why the player's object is later
        /// found as User 7.
        /// </summary>
        private const string Hero = "\"a\":\"auth\",\"uid\":\"7\",\"info\":{\"sex\":\"f\",\"acclvl\":3,\"rc\":2},\"walk\":[\"30\",\"10\"]";

        /// <summary>
        /// Gets past the download prompt when there is one: the first wait ends once Продолжить was
        /// clicked or the login panel is already up. The second wait also needs a client connected
        /// to the server, and the short pause lets the form settle before it is read.
        /// </summary>
        private static void ShowsLoginForm(Game game)
        {
            game.Until(() => Engine.Click("Продолжить") || game.Shows("[LoginButton]"), "the download dialog or the login panel");
            game.Until(() => game.Shows("[LoginButton]") && game.Server.ClientCount > 0, "the login panel and the connection");
            game.Wait(0.2f);
        }

        [Fact]
        public async Task Download_AsksTheSize_ShowsProgress_AndTheNextStartLoadsFromTheCache()
        {
            // One temp directory serves both starts, so the second game finds what the first one
            // downloaded.
            var dataDir = Directory.CreateTempSubdirectory("norsavio-test").FullName;
            await using (var game = await Game.StartAsync(dataDir: dataDir))
            {
                game.Until(() => game.Shows("Требуется скачать"), "the size dialog");
                Assert.True(Engine.Click("Продолжить"));
                // The first start must show the download progress naming prefab/ bundles before
                // the login panel.
                game.Until(() => game.Shows("_progressText: Download: prefab/"), "the download progress");
                game.Until(() => game.Shows("[LoginButton]"), "the login panel");
            }

            await using (var game = await Game.StartAsync(dataDir: dataDir))
            {
                // The flags are OR-accumulated on every poll because the loading text and any
                // dialog can appear and vanish before the login panel does, and a single check at
                // the end would miss them. The assertion needs Loading progress seen and neither
                // the size question nor Download progress.
                bool asked = false, loading = false, downloading = false;
                game.Until(() =>
                {
                    asked |= game.Shows("Требуется скачать");
                    loading |= game.Shows("_progressText: Loading: ");
                    downloading |= game.Shows("_progressText: Download: ");
                    return game.Shows("[LoginButton]");
                }, "the login panel");
                Assert.True(loading && !asked && !downloading);
            }
        }

        [Fact]
        public async Task Download_AFailedManifestShowsItsDialog_AndItsButtonQuits()
        {
            // No manifest bundle at all, then a manifest bundle without the manifest in it.
            var empty = Directory.CreateTempSubdirectory("norsavio-bundles").FullName;
            // This directory gets a windows file whose assets object is empty.
            var broken = Directory.CreateTempSubdirectory("norsavio-bundles").FullName;
            File.WriteAllText(Path.Combine(broken, "windows"), "{\"assets\":{}}");
            // Each bundles directory runs in its own game, disposed at the end of the iteration by
            // await using. Each expects its own dialog text, and its Хорошо button must request a
            // quit.
            foreach (var (bundles, text) in new[] { (empty, "Не вышло получить данные пакета загрузки"), (broken, "Нарушена целостность подгрузки") })
            {
                await using var game = await Game.StartAsync(bundles: bundles);
                game.Until(() => game.Shows(text), text);
                Assert.True(Engine.Click("Хорошо"));
                Assert.True(Engine.QuitWasRequested);
            }
        }

        [Fact]
        public async Task LoginForm_ShuffledKeypad_Reset_PasswordShown_AndRememberedLoginButNoPasswordNorCode()
        {
            var dataDir = Directory.CreateTempSubdirectory("norsavio-test").FullName;
            var prefs = Path.Combine(dataDir, "playerprefs.json");
            await using (var game = await Game.StartAsync(dataDir: dataDir))
            {
                ShowsLoginForm(game);
                // Collects the keypad button lines in screen order. The next check fails if they
                // come out as plain 0 to 9, so a shuffle that happens to give that order would
                // also fail the test.
                var keypad = Engine.DumpScreen().Split('\n').Where(l => l.Contains("[Keys")).Select(l => l.Trim()).ToArray();
                Assert.Equal(10, keypad.Length);
                Assert.NotEqual(Enumerable.Range(0, 10).Select(i => $"[Keys{i}]"), keypad);

                // Ten digits are clicked, but the indication shows only the first eight, 98765432,
                // so the code field holds at most eight digits.
                foreach (var key in "9876543210")
                {
                    Assert.True(Engine.Click("Keys" + key));
                }
                Assert.True(game.Shows("DigPwdIndication = 98765432\n"));
                Assert.True(Engine.Click("ResetButton"));
                Assert.True(game.Shows("DigPwdIndication = \n"));

                // The password field is masked at first, and each TogglePwdButton click flips it
                // between masked and plain text.
                Assert.True(Engine.Type("PasswordInput", "secret"));
                Assert.True(game.Shows("PasswordInput = ******"));
                Assert.True(Engine.Click("TogglePwdButton"));
                Assert.True(game.Shows("PasswordInput = secret"));
                Assert.True(Engine.Click("TogglePwdButton"));
                Assert.True(game.Shows("PasswordInput = ******"));

                // Login hero with the keypad code 42, while the password field still holds secret
                // from above.
                Assert.True(Engine.Type("LoginInput", "hero"));
                Assert.True(Engine.Click("Keys4"));
                Assert.True(Engine.Click("Keys2"));
                // Both save toggles are on, yet the prefs checked below keep only the login:
                // neither password nor code is written.
                Assert.True(Engine.SetToggle("saveLogin", true));
                Assert.True(Engine.SetToggle("saveCode", true));
                Assert.True(Engine.Click("LoginButton"));
                // The prefs file is read only once the login request with the code has gone out.
                game.Until(() => game.Sent("\"digpwd\":\"42\""), "the login");
                var kept = JObject.Parse(File.ReadAllText(prefs));
                Assert.True((string)kept["login"] == "hero" && kept["password"] == null && kept["code"] == null);
            }

            // A password and a code as an earlier version kept them, in plain text.
            var old = JObject.Parse(File.ReadAllText(prefs));
            old["password"] = "secret";
            old["code"] = "42";
            File.WriteAllText(prefs, old.ToString());

            // The third start must use the plain-text values: the form shows the login and a
            // masked password, and the request carries the old password and code. Afterwards the
            // file again holds only the login.
            await using (var game = await Game.StartAsync(dataDir: dataDir))
            {
                ShowsLoginForm(game);
                Assert.True(game.Shows("LoginInput = hero") && game.Shows("PasswordInput = ******"));
                Assert.True(Engine.SetToggle("saveLogin", true) && Engine.SetToggle("saveCode", true));
                Assert.True(Engine.Click("LoginButton"));
                game.Until(() => game.Sent("\"login\":\"hero\",\"pwd\":\"secret\",\"digpwd\":\"42\""), "the login an earlier version kept");
                var kept = JObject.Parse(File.ReadAllText(prefs));
                Assert.True((string)kept["login"] == "hero" && kept["password"] == null && kept["code"] == null);
            }
        }

        [Fact]
        public async Task LoginReply_EntersTheWorldOnThePlayersMapAndPlace_OrTheSpawnPointWhenNoneIsSaved()
        {
            // pos is map, x, y, z as strings: map 1 sends chmap for map 1, shows the South compass
            // and puts User 7 at (45, 0, 2440.5).
            await using (var game = await Game.StartAsync(Game.With(Auth("{" + Hero + ",\"pos\":[\"1\",\"45\",\"0\",\"2440.5\"]}"))))
            {
                game.EnterWorld();
                Assert.True(game.Sent("\"type\":\"chmap\",\"msg\":{\"map\":1}"));
                game.Until(() => game.Shows("CompassLabel: South") && Engine.Find("User 7")?.transform.position == new UnityEngine.Vector3(45, 0, 2440.5f), "the player on the south map");
            }

            // This position counts as none saved, so the player appears on the center map at the
            // spawn point (40, 0, 40).
            await using (var game = await Game.StartAsync(Game.With(Auth("{" + Hero + ",\"pos\":[\"0\",\"0\",\"0\",\"140\"]}"))))
            {
                game.EnterWorld();
                game.Until(() => game.Shows("CompassLabel: Center") && Engine.Find("User 7")?.transform.position == new UnityEngine.Vector3(40, 0, 40), "the player at the spawn point");
            }
        }

        [Fact]
        public async Task LoginReply_Errors_ShowTheirDialogs_CloseReturnsToTheForm_TownAndUpdateOpenTheirPages()
        {
            // OpenURL is observed as a line written to the console, so output is captured. The
            // finally block restores the writer even when an assertion fails.
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                await using var game = await Game.StartAsync();
                // With no scenario given, these credentials are refused, and the client shows a
                // converted text and hides the form.
                game.LogIn("nobody", "guess");
                game.Until(() => game.Shows("Неверный логин или пароль."), "the converted error");
                Assert.False(game.Shows("[LoginButton]"));
                Assert.True(Engine.Click("Закрыть"));
                // The error handler shows its own copy of a converted error, with an Ok button.
                Engine.Click("Ok");
                game.Until(() => game.Shows("[LoginButton]") && !game.Shows("Неверный логин"), "the login form again");

                // SetScenario replaces the rules for later requests in the same session. A wrong
                // teleport error shows the server's err_teleport text as written.
                game.Server.SetScenario("[" + Auth("{\"a\":\"auth\",\"err\":\"wrong teleport\",\"err_teleport\":\"The portal is closed\"}") + "]");
                Assert.True(Engine.Click("LoginButton"));
                game.Until(() => game.Shows("Label: The portal is closed"), "the teleport error as the server wrote it");
                Assert.True(Engine.Click("Закрыть"));
                game.Until(() => game.Shows("[LoginButton]"), "the login form again");

                // A wrong town error adds a button named after err_town_name, clicked here through
                // the host command, and it opens err_town_url.
                game.Server.SetScenario("[" + Auth("{\"a\":\"auth\",\"err\":\"wrong town\",\"err_town_name\":\"Oakvale\",\"err_town_url\":\"https://oakvale.example/\"}") + "]");
                Assert.True(Engine.Click("LoginButton"));
                game.Until(() => game.Shows("Вы находитесь в другом городе."), "the town error");
                Assert.True(Host.Program.Run("click В Oakvale"));
                Assert.Contains("OpenURL: https://oakvale.example/", output.ToString());
                Assert.True(Engine.Click("Закрыть"));
                Engine.Click("Ok");
                game.Until(() => game.Shows("[LoginButton]"), "the login form again");

                // A wrong version error offers Обновить, which opens the Windows download page,
                // and Выйти, which requests a quit.
                game.Server.SetScenario("[" + Auth("{\"a\":\"auth\",\"err\":\"wrong version\"}") + "]");
                Assert.True(Engine.Click("LoginButton"));
                game.Until(() => game.Shows("Данная версия приложения больше не поддерживается."), "the version error");
                Assert.True(Engine.Click("Обновить"));
                Assert.Contains("OpenURL: https://game.example/download/windows", output.ToString());
                Assert.True(Engine.Click("Выйти"));
                Assert.True(Engine.QuitWasRequested);
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public async Task LoginReply_TeleportInProgress_IsRetried_UntilTheServerLetsThePlayerIn()
        {
            // Until the scenario is swapped below, every auth is answered with a
            // teleport-in-progress error.
            await using var game = await Game.StartAsync(Game.With(Auth("{\"a\":\"auth\",\"err\":\"teleport\"}")));
            // The server lets the player in once the first try is answered; the client retries after five seconds, frames going on.
            game.LogIn();
            game.Until(() => game.Shows("Процесс телепортации"), "the first try's answer");
            game.Server.SetScenario(Game.SampleScenario);
            // Time.time is game time, and the retry must come more than five seconds of it after
            // the first answer.
            var answered = UnityEngine.Time.time;
            // The stopwatch times the real interval between polls. The longest must stay under a
            // second, so the five-second wait must not stall frames.
            var frame = Stopwatch.StartNew();
            var longest = 0L;
            game.Until(() =>
            {
                longest = Math.Max(longest, frame.ElapsedMilliseconds);
                frame.Restart();
                return game.Shows("[ScanButton]") && game.Sent("\"a\":\"list\"");
            }, "the world after the retry", 20);
            Assert.True(longest < 1000 && UnityEngine.Time.time - answered > 5, $"the longest frame took {longest} ms");
            // Exactly two auth requests: the first try and one retry.
            Assert.Equal(2, game.Server.Requests.Count(r => r.Contains("\"a\":\"auth\"")));
        }

        [Fact]
        public async Task LoginReply_TeleportPastTheRetries_ShowsItsDialog_CloseReturnsToTheForm()
        {
            await using var game = await Game.StartAsync(Game.With(Auth("{\"a\":\"auth\",\"err\":\"teleport\"}")));
            game.LogIn();
            // The server keeps answering teleport, so the wait runs to seven auth requests, the
            // first try and six retries.
            game.Until(() => game.Server.Requests.Count(r => r.Contains("\"a\":\"auth\"")) == 7, "six retries", 45);
            // The error handler shows its own copy of each reply's error, with an Ok button.
            game.Until(() => Engine.Click("Ok") && game.Shows("Label: Закрыть"), "the dialog");
            Assert.True(Engine.Click("Закрыть"));
            // A poll that still finds an Ok clicks it and fails, so the loop also clears leftover
            // copies before the form counts as back.
            game.Until(() => !Engine.Click("Ok") && game.Shows("[LoginButton]") && !game.Shows("Процесс телепортации"), "the login form again");
        }

        [Fact]
        public async Task LoginReply_NewerVersion_Warns_UpdateOpensThePage_ContinueEntersTheWorld()
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // client_last_ver makes the reply warn before entering the world. ScanButton, part
                // of the world screen, must stay hidden until Продолжить is clicked.
                await using var game = await Game.StartAsync(Game.With(Auth("{" + Hero + ",\"pos\":[\"0\",\"40\",\"0\",\"40\"],\"client_last_ver\":\"1.1.0\"}")));
                game.LogIn();
                game.Until(() => game.Shows("Есть более новая версия приложения."), "the update warning");
                Assert.False(game.Shows("[ScanButton]"));
                Assert.True(Engine.Click("Обновить"));
                Assert.Contains("OpenURL: https://game.example/download/windows", output.ToString());
                Assert.True(Engine.Click("Продолжить"));
                game.Until(() => game.Shows("[ScanButton]") && !game.Shows("Есть более новая версия"), "the world");
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public async Task LoginReply_SavedBattle_AsksItsStatus_AndShowsTheBattle()
        {
            // bid names a saved battle: after login the client sends status_battle with that id
            // and then shows the battle panel's CapitulateButton.
            await using var game = await Game.StartAsync(Game.With(Auth("{" + Hero + ",\"pos\":[\"0\",\"40\",\"0\",\"40\"],\"bid\":\"b1\"}")));
            game.LogIn();
            game.Until(() => game.Sent("{\"a\":\"status_battle\",\"bid\":\"b1\"}"), "the battle status request");
            game.Until(() => game.Shows("[CapitulateButton]"), "the battle panel");
        }
    }
}
