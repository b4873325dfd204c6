/*
 * Runs end-to-end tests of the HUD and settings against the server stub. They cover map changes
 * made by walking over edges, chat, logs, zoom, draw distance, time of day, graphics toggles,
 * screen resolution, reply and error popups, and the exit dialogs. State is read from objects
 * resolved from the scene context and from Unity's static settings (QualitySettings, Screen,
 * RenderSettings, PlayerPrefs). It is also read from the stub's request list. Some tests set
 * process environment variables before starting and clear them in a finally block, because later
 * runs in the same process would otherwise see them.
 */
using System.Linq;
using System.Threading.Tasks;
using NorsaVio.Environment.Map;
using NorsaVio.Environment.Map.Object.Decoration;
using NorsaVio.Environment.Map.Object.Decoration.Castle;
using NorsaVio.Environment.Map.Object.Decoration.Mountain;
using NorsaVio.Gameplay;
using NorsaVio.Helpers;
using NorsaVio.UI;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace NorsaVio.Tests
{
    public class HudTests
    {
        [Fact]
        public async Task WorldMaps_WalkingOverAnEdgeChangesMapAndCompass_LandmarksOnlyOnMap0_CastleTab_MountainsOnMap3()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            // These are resolved once, before the loop; the checks below assume the same instances
            // remain valid on every map.
            var player = game.Resolve<LocalPlayerController>();
            var picture = game.Resolve<MapPanel>().Map.Image;
            var landmarks = new[] { game.Resolve<CastlePreparation>().Castle.gameObject, game.Resolve<PortObject>().gameObject, game.Resolve<AcademyObject>().gameObject };
            game.Wait(1); // taps in the first second after the character appears are ignored
            // A walk from a little inside an edge over it: the next map, on ground 30 units inside the facing edge (the camera
            // looks north, so a step south is short). Near the castle only map 0 shows the landmarks; the castle has its map tab.
            foreach (var (from, to, name, at) in new[] { (new Vector3(60, 0, -2478.5f), new Vector3(60, 0, -2480.5f), "South", new Vector3(60, 0, 2450)), (new Vector3(2475, 0, -60), new Vector3(2485, 0, -50), "Southeast", new Vector3(-2450, 0, -55)), (new Vector3(2470, 0, 2475), new Vector3(2470, 0, 2485), "East", new Vector3(2470, 0, -2450)), (new Vector3(-2475, 0, 200), new Vector3(-2485, 0, 210), "Center", new Vector3(2450, 0, 205)) })
            {
                game.TeleportTo(from.x, from.z);
                // Runs before the walk, on the map reached by the previous leg. So the East entry
                // checks the Southeast map, the map 3 that the login test below reaches.
                Assert.Equal(name == "East", Objects<Mountain>().Any(m => Vector3.Distance(m.transform.position, player.Position) < 80));
                game.TapWorld(to.x, to.z);
                game.Until(() => game.Shows("CompassLabel: " + name), name);
                // The top tile under the player must lie within 5 units of the expected landing
                // point.
                Assert.True(Vector3.Distance(RaycastHelper.GetTopTile(player.Position).transform.position, at) < 5, name);
                game.TeleportTo(0, 20);
                // The Center leg ends on map 0, the only map where the landmarks are active.
                Assert.All(landmarks, l => Assert.Equal(name == "Center", l.activeSelf));
                // The castle's tiles are map 0's only: no other map keeps them from an earlier one.
                Assert.Equal(name == "Center", Objects<Tile>().Any(t => t.TileType == TileType.Castle));
            }
            game.TeleportTo(-40, -20);
            // Near the castle, the map panel shows the castle picture.
            Assert.Equal("map_castle", picture.texture.name);
            Open("MinimapButton", game);
            // With the panel opened, the player's arrow sits at the middle of the picture, that
            // is, half its size.
            Assert.Equal(picture.rectTransform.rect.size / 2, game.Resolve<MapPanel>().Arrow.anchoredPosition);
        }

        [Fact]
        public async Task WorldMaps_ALoginOnMap3StartsThere()
        {
            // The first entry of pos is 3 here, where the gather tests' Auth puts 0. The test
            // expects map 3, its compass label and a chmap message.
            await using var game = await Game.StartAsync(Game.With("{\"match\":{\"a\":\"auth\"},\"send\":[{\"a\":\"auth\",\"uid\":\"1\",\"info\":{\"sex\":\"m\",\"acclvl\":8,\"rc\":1},\"walk\":[\"60\",\"10\"],\"pos\":[\"3\",\"2450\",\"0\",\"2450\"]}]}"));
            game.EnterWorld();
            Assert.True(game.Shows("CompassLabel: Southeast"));
            Assert.True(game.Sent("\"type\":\"chmap\",\"msg\":{\"map\":3}"));
            Assert.False(game.Resolve<PortObject>().gameObject.activeSelf);
        }

        [Fact]
        public async Task Chat_ListsPushedMessages_BlinksTheButton_AndSendsAComplaint()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            var button = Engine.Find("ChatButton").GetComponent<Image>();
            game.Wait(1);
            game.Push("{\"cmd\":\"chat\",\"id\":\"7\",\"fromnick\":\"Bob\",\"time\":\"12:00\",\"message\":\"Hello\"}");
            // A pushed message blinks the chat button red, and it returns to white by itself.
            game.Until(() => button.color == Color.red, "the chat button blinking red");
            game.Until(() => button.color == Color.white, "the chat button white again");

            Open("ChatButton", game);
            Assert.True(game.Shows("12:00 Bob: Hello"));
            // The host's press command acts on the chat line by its text, which opens the sender's
            // card.
            Assert.True(Host.Program.Run("press 12:00 Bob: Hello"));
            Assert.True(game.Shows("Nickname: Bob"));
            // The complaint reacts to a pointer-down and carries the message id and nickname.
            Assert.True(Engine.PointerDown("Пожаловаться"));
            game.Until(() => game.Sent("{\"a\":\"complaint\",\"id\":\"7\",\"fromnick\":\"Bob\"}"), "the complaint");
        }

        [Fact]
        public async Task Logs_ShowTheRequestsAndRepliesSoFar_AndClose()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            // Before the button is pressed, no logs panel exists.
            Assert.False(game.Shows("LogsPanel"));
            Assert.True(Engine.Click("HealButton"));
            game.Until(() => game.Shows("You are healed"), "the heal reply");

            Open("LogsButton", game);
            // The panel lists both directions, prefixed with Request: and Response:.
            Assert.True(game.Shows("Request: {\"a\":\"heal\"}"));
            Assert.True(game.Shows("Response: {\"a\":\"heal\",\"txt\":\"You are healed\"}"));
            Assert.True(Engine.Click("LogsPanel(Clone)/CloseButton"));
            Assert.False(game.Shows("LogsPanel"));
            Assert.True(game.Shows("[LogsButton]"));
        }

        [Fact]
        public async Task Settings_ZoomMovesTheCamera_DrawDistanceShowsFewerOrMoreTiles_TimeTurnsTheSky()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            game.Wait(1);
            var camera = game.Resolve<OrbitCamera>().transform;
            var player = game.Resolve<LocalPlayerController>();
            var tiles = Objects<Tile>().Length;
            Open("SettingsButton", game);

            Assert.True(Engine.SetSlider("ZoomSlider", 1));
            game.Wait(0.1f);
            // Zoom slider at 1 shows 10.00, and the camera ends 10 units from a point 1.75 above
            // the player, checked to two decimal places.
            Assert.True(game.Shows("CurrentZoomLable: 10.00"));
            Assert.Equal(10f, Vector3.Distance(camera.position, player.Position + Vector3.up * 1.75f), 2);

            var far = camera.GetComponent<Camera>().farClipPlane;
            Assert.True(Engine.SetSlider("DrawDistanceSlider", 0));
            game.Wait(0.1f);
            Assert.True(game.Shows("CurrentDrawDistanceLable: 0.05"));
            // Draw distance 0 gives fewer tiles and a nearer far clip than the start, and 1 gives
            // more of both. All three counts are taken from the same spot.
            var (fewer, nearer) = (Objects<Tile>().Length, camera.GetComponent<Camera>().farClipPlane);
            Assert.True(Engine.SetSlider("DrawDistanceSlider", 1));
            game.Wait(0.1f);
            var (more, farther) = (Objects<Tile>().Length, camera.GetComponent<Camera>().farClipPlane);
            Assert.True(fewer < tiles && tiles < more, $"{fewer} < {tiles} < {more}");
            Assert.True(nearer < far && far < farther, $"{nearer} < {far} < {farther}");

            Assert.True(Engine.Type("TimeInput", "23:30"));
            Assert.Equal("moonLight", RenderSettings.sun.name);
            Assert.True(Engine.Type("TimeInput", "12:00"));
            Assert.Equal("sunLight", RenderSettings.sun.name);
            // Text that cannot be read as a time leaves the sun as it was.
            Assert.True(Engine.Type("TimeInput", "late"));
            Assert.Equal("sunLight", RenderSettings.sun.name);
        }

        [Fact]
        public async Task GraphicsQuality_TogglesSaveAndApply_AndAnOldComputerIsWarned()
        {
            // Reporting 1024 MB of memory brings the old-computer warning. The variable is cleared
            // once the warning is seen, and again in finally in case an assertion fails first.
            System.Environment.SetEnvironmentVariable("NORSAVIO_MEMORY_MB", "1024");
            try
            {
                await using var game = await Game.StartAsync();
                game.EnterWorld();
                game.Until(() => game.Shows("Ваш компьютер очень устарел"), "the old-computer warning");
                Assert.True(Engine.Click("Ок"));
                game.Wait(0.1f);
                Assert.False(game.Shows("устарел"));
                System.Environment.SetEnvironmentVariable("NORSAVIO_MEMORY_MB", null);

                Open("SettingsButton", game);
                // On this machine, shadows start unticked and disabled.
                Assert.True(game.Shows("[ ] ShadowsToggle"));
                Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
                Assert.True(Engine.SetToggle("ShadowsToggle", true) && Engine.SetToggle("HighQualityObjectsToggle", true));
                // The toggles apply at once and store their state in PlayerPrefs under the keys as
                // spelled.
                Assert.Equal((ShadowQuality.All, 2f), (QualitySettings.shadows, QualitySettings.lodBias));
                Assert.Equal((1, 1), (PlayerPrefs.GetInt("detailingShadows"), PlayerPrefs.GetInt("hightQbjectsQuality")));
                Assert.True(Engine.SetToggle("HighQualityObjectsToggle", false));
                Assert.Equal(1f, QualitySettings.lodBias);
                // The stars object exists only while the dynamic sky is on.
                Assert.Null(Engine.Find("Stars"));
                Assert.True(Engine.SetToggle("DynamicSkyToggle", true));
                Assert.NotNull(Engine.Find("Stars"));
                Assert.True(Engine.Click("SettingsPanel(Clone)/CloseButton"));
                game.Wait(0.1f);
                Open("SettingsButton", game);
                // A reopened panel reads back the saved states.
                Assert.True(game.Shows("[x] ShadowsToggle\n    [ ] HighQualityObjectsToggle\n    [x] DynamicSkyToggle"));
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("NORSAVIO_MEMORY_MB", null);
            }
        }

        [Fact]
        public async Task ScreenResolution_ListsThe60HzModes_AndApplyPutsTheChosenOne()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            Open("SettingsButton", game);
            var options = game.Resolve<SettingsPanel>().GetComponentInChildren<TMPro.TMP_Dropdown>().options.Select(o => o.text);
            // The dropdown lists only the 60 Hz modes, and the current full-screen 1920x1080 is
            // selected.
            Assert.Equal(new[] { "1280x720", "1600x900", "1920x1080" }, options);
            Assert.True(game.Shows("Resolution = 1920x1080") && game.Shows("[x] FullScreen"));

            Assert.True(Engine.SetDropdown("Resolution", 0) && Engine.SetToggle("FullScreen", false));
            // Choosing a mode and unticking full screen changes nothing until Apply.
            Assert.Equal((1920, true), (Screen.width, Screen.fullScreen));
            Assert.True(Engine.Click("Apply"));
            Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));

            // A window size that is not listed, or a display with no 60 Hz mode: Apply keeps the size.
            Screen.SetResolution(1366, 768, false);
            Open("SettingsPanel(Clone)/CloseButton", game);
            Open("SettingsButton", game);
            Assert.True(Engine.SetToggle("FullScreen", true) && Engine.Click("Apply"));
            Assert.Equal((1366, 768, true), (Screen.width, Screen.height, Screen.fullScreen));
            // The first game is stopped before the second starts, so that the display rate set
            // next is read by a fresh run.
            await game.DisposeAsync();
            // A 75 Hz display offers no 60 Hz mode, so Apply keeps 1920x1080 and only changes full
            // screen.
            System.Environment.SetEnvironmentVariable("NORSAVIO_DISPLAY_HZ", "75");
            try
            {
                await using var other = await Game.StartAsync();
                other.EnterWorld();
                Open("SettingsButton", other);
                Assert.True(Engine.SetToggle("FullScreen", false) && Engine.Click("Apply"));
                Assert.Equal((1920, 1080, false), (Screen.width, Screen.height, Screen.fullScreen));
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("NORSAVIO_DISPLAY_HZ", null);
            }
        }

        [Fact]
        public async Task Replies_PopUpTheirText_ErrorsShowTheirConvertedText_HealIsSent()
        {
            // Every get is refused with an error text that the client shows converted.
            await using var game = await Game.StartAsync(Game.With("{\"match\":{\"a\":\"get\"},\"send\":[{\"a\":\"get\",\"err\":\"need Mushroomer license\"}]}"));
            game.EnterWorld();
            Assert.False(game.Shows("HideMessageButton"));
            Assert.True(Engine.Click("HealButton"));
            game.Until(() => game.Shows("Text: You are healed"), "the heal reply's text");
            Assert.True(game.Sent("{\"a\":\"heal\"}"));
            // The reply text hides after three seconds.
            game.Until(() => !game.Shows("You are healed"), "the text hidden after three seconds");

            game.Wait(1);
            // The tap leads to a get, and its refusal shows the converted text in a dialog closed
            // by Ok.
            game.TapWorld(40, 48);
            game.Until(() => game.Shows("Необходима лицензия грибника."), "the converted error");
            Assert.True(Engine.Click("Ok"));
            game.Wait(0.1f);
            Assert.False(game.Shows("лицензия"));
        }

        [Fact]
        public async Task Errors_ParameterErrorsPopUp_UnknownOnesAreOnlyLogged_FailedRepliesShowNoText()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            // Missed and wrong parameter errors pop up with the request's name and the parameter.
            // An unsupported type error shows its own text.
            game.Push("{\"cmd\":\"about\",\"err\":\"missed parameter\",\"err_parameter\":\"nick\"}");
            game.Until(() => game.Shows("Text: player info missed parameter: nick"), "the missed parameter");
            game.Push("{\"cmd\":\"about\",\"err\":\"wrong parameter\",\"err_parameter\":\"lvl\"}");
            game.Until(() => game.Shows("Text: player info wrong parameter: lvl"), "the wrong parameter");
            game.Push("{\"cmd\":\"about\",\"err\":\"unsupported type\"}");
            game.Until(() => game.Shows("Text: unsupported type"), "the unsupported type");
            var errors = Engine.ErrorCount;
            // An error not known to the client only raises the error count. Neither the error nor
            // the reply's txt is shown.
            game.Push("{\"a\":\"heal\",\"err\":\"no such spell\",\"txt\":\"You are healed\"}");
            game.Until(() => Engine.ErrorCount > errors, "the unknown error logged");
            Assert.False(game.Shows("no such spell"));
            Assert.False(game.Shows("You are healed"));
        }

        [Fact]
        public async Task Escape_AsksBeforeExit_CastleGate_OffersThePortal()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            Engine.PressKey(KeyCode.Escape);
            game.Wait(0.1f);
            Assert.True(game.Shows("Label: Exit?"));
            // Close dismisses the exit question and leaves the HUD in place.
            Assert.True(Engine.Click("Close"));
            game.Wait(0.1f);
            Assert.False(game.Shows("Exit?"));
            Assert.True(game.Shows("[LogsButton]"));

            game.TeleportTo(-40, -2);
            game.Wait(1);
            // A tap at the castle gate offers the portal; Отмена closes the offer, and the second
            // tap reopens it.
            game.TapWorld(-40, -8);
            game.Wait(0.1f);
            Assert.True(game.Shows("Label: Портал в 90-е (в эру модемов и BBC)"));
            Assert.True(Engine.Click("Отмена"));
            game.Wait(0.1f);
            Assert.False(game.Shows("Портал"));
            game.TapWorld(-40, -8);
            game.Wait(0.1f);
            Assert.True(Engine.Click("Выход"));
            Assert.True(Engine.QuitWasRequested);
            game.Until(() => game.Sent("{\"a\":\"logout\"}"), "the logout");
            var sent = game.Server.Requests.ToList();
            // After Выход, logout directly follows exit in the requests.
            Assert.Equal(sent.IndexOf("{\"a\":\"exit\"}") + 1, sent.IndexOf("{\"a\":\"logout\"}"));
        }

        [Fact]
        public async Task Escape_YesLogsOutAndQuits()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            Engine.PressKey(KeyCode.Escape);
            game.Wait(0.1f);
            Assert.True(Engine.Click("Yes"));
            Assert.True(Engine.QuitWasRequested);
            // The host ends the scene as the program quits: the socket's close delivers what was sent before it.
            Engine.EndScenes();
            Assert.True(game.Sent("{\"a\":\"logout\"}"));
            // The Yes path sends logout without exit.
            Assert.False(game.Sent("\"a\":\"exit\""));
        }

        /// <summary>
        /// Clicks a button, then runs 0.1 seconds of frames so that a panel it opens exists before
        /// the next step.
        /// </summary>
        private static void Open(string button, Game game)
        {
            Assert.True(Engine.Click(button));
            game.Wait(0.1f);
        }

        /// <summary>
        /// Like the gather tests' Seen: every T under any root of the loaded scenes.
        /// </summary>
        private static T[] Objects<T>() where T : Component => Engine.SceneRoots().SelectMany(r => r.GetComponentsInChildren<T>()).ToArray();
    }
}
