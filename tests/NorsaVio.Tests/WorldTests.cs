/*
 * Drives the running game against a scripted server to test the world round the player. Each test
 * starts a game, sometimes with extra canned replies passed through Game.With, and enters the
 * world. It then acts through clicks, taps on the ground, input commands and messages pushed from
 * the server. Results are read from scene objects and from the requests the game sent, which are
 * counted or matched as JSON text. The helpers here build those replies and messages and collect
 * the hero's position, the spawned map items and the name labels.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorsaVio.Environment.Map;
using NorsaVio.Environment.Pools;
using NorsaVio.Gameplay;
using NorsaVio.Helpers;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace NorsaVio.Tests
{
    /// <summary>
    /// The world round the player: entering it, map items, walking, auto-move and the other players.
    /// Characters move on the wall clock (MyTime), so walks here take real seconds and are kept short.
    /// </summary>
    public class WorldTests
    {
        /// <summary>
        /// Canned reply to the auth request for the player with uid 1 on map 0. LVL and RUN are
        /// placeholders that Player fills in before use.
        /// </summary>
        private const string Auth = "{\"match\":{\"a\":\"auth\"},\"send\":[{\"a\":\"auth\",\"uid\":\"1\",\"info\":{\"sex\":\"m\",\"acclvl\":LVL,\"rc\":1},\"walk\":[\"RUN\",\"2\"],\"pos\":[\"0\",\"40\",\"0\",\"40\"]}]}";

        // One item of each kind off the road, and a mushroom on the road (tile z=8), which is dropped.
        private const string Items = "{\"match\":{\"a\":\"map\"},\"send\":[{\"a\":\"map\",\"items\":[{\"x\":42,\"y\":44,\"type\":\"w1\"},{\"x\":32,\"y\":45,\"type\":\"k1\"},{\"x\":40,\"y\":48,\"type\":\"m1\"},{\"x\":34,\"y\":34,\"type\":\"h1\"},{\"x\":46,\"y\":50,\"type\":\"s1\"},{\"x\":60,\"y\":40,\"type\":\"m2\"}]}]}";

        /// <summary>
        /// Tests pass level 7 to fall below the staff rights and run 1 to reach the run limit after
        /// about a second.
        /// </summary>
        private static string Player(int level = 8, int run = 60) => Auth.Replace("LVL", level.ToString()).Replace("RUN", run.ToString());

        /// <summary>
        /// The local character is the scene object named after uid 1.
        /// </summary>
        private static Vector3 Hero => Engine.Find("User 1").transform.position;

        /// <summary>
        /// Tiles are left out so that only map items count. With all set, items parked inactive in
        /// their pools count too, which lets tests tell reuse from new objects.
        /// </summary>
        private static PoolingObject[] Spawned(bool all = false) =>
            Engine.SceneRoots().SelectMany(r => r.GetComponentsInChildren<PoolingObject>(all)).Where(p => !(p is Tile)).ToArray();

        /// <summary>
        /// Tests compare this count before and after an action to tell whether a tap started a
        /// walk.
        /// </summary>
        private static int Moves(Game game) => game.Server.Requests.Count(r => r.Contains("\"type\":\"upd\""));

        /// <summary>
        /// True when any text mesh in the scene, such as a player's name label, shows exactly this
        /// text.
        /// </summary>
        private static bool Label(string name) => Engine.SceneRoots().SelectMany(r => r.GetComponentsInChildren<TextMesh>()).Any(t => t.text == name);

        /// <summary>
        /// A walk update pushed from player fid on map 0, from x,z towards tx,tz, with string
        /// coordinates like the ones the game sends itself.
        /// </summary>
        private static string Upd(string fid, float x, float z, float tx, float tz) =>
            $"{{\"cmd\":\"msg\",\"fid\":\"{fid}\",\"type\":\"upd\",\"msg\":{{\"coords\":[\"{x}\",\"0\",\"{z}\"],\"target\":[\"{tx}\",\"0\",\"{tz}\"],\"action\":1,\"map\":0}}}}";

        /// <summary>
        /// Any other message from player 2; msg is inserted as raw JSON.
        /// </summary>
        private static string Msg(string type, string msg) => $"{{\"cmd\":\"msg\",\"fid\":\"2\",\"type\":\"{type}\",\"msg\":{msg}}}";

        /// <summary>
        /// Uses the staff teleport fields on the open minimap; the field named Y takes the world z.
        /// </summary>
        private static void TeleportTo(string x, string z)
        {
            Assert.True(Engine.Type("TeleportX", x));
            Assert.True(Engine.Type("TeleportY", z));
            Assert.True(Engine.Click("TeleportToButton"));
        }

        [Fact]
        public async Task EnterWorld_BuildsTilesRoundThePlayer_TheCharacter_AsksMapAndList_AndShowsStaffRights()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            Assert.Equal(new Vector3(40, 0, 40), Hero);
            // On entry, nine map requests go out, one of them for 35,35, plus a request for the
            // player list.
            Assert.Equal(9, game.Server.Requests.Count(r => r.StartsWith("{\"a\":\"map\",\"id\":0,\"pos\":[")));
            Assert.True(game.Sent("{\"a\":\"map\",\"id\":0,\"pos\":[35.0,0.0,35.0]}") && game.Sent("{\"a\":\"msg\",\"type\":\"reqlst\"}"));
            // The view circle: 15 tiles of 5 units each way, and no further.
            foreach (var (x, z) in new[] { (40, 40), (115, 40), (-35, 40), (40, 115), (40, -35) })
            {
                // These points are 75 units, that is 15 tiles of 5, from the player at 40,40 on
                // each axis. At 125 the distance is 85, so there is no tile there.
                Assert.NotNull(RaycastHelper.GetTopTile(new Vector3(x, 0, z)));
            }
            Assert.Null(RaycastHelper.GetTopTile(new Vector3(125, 0, 40)));

            game.Until(() => game.Shows("BuildNumberLabel: 1.0.0 x: 40 y: 40 [101 101]"), "the build info of staff");
            Assert.True(Engine.Click("MinimapButton"));
            Assert.True(game.Shows("[TeleportToButton]"));
        }

        [Fact]
        public async Task EnterWorld_BelowStaffLevel_ShowsNoBuildInfoNorTeleport()
        {
            await using var game = await Game.StartAsync(Game.With(Player(level: 7)));
            game.EnterWorld();
            // A fixed wait rather than Until, because the check is that something never appears.
            game.Wait(1);
            Assert.NotNull(Engine.Find("User 1"));
            Assert.False(game.Shows("BuildNumberLabel"));
            Assert.True(Engine.Click("MinimapButton"));
            Assert.True(game.Shows("MapPanel") && !game.Shows("TeleportTo"));
        }

        [Fact]
        public async Task MapItems_OfEachKind_SpawnFromTheMapAndThePush_AndGoBackToTheirPoolsOutOfRange()
        {
            await using var game = await Game.StartAsync(Game.With(Items));
            game.EnterWorld();
            game.Until(() => Spawned().Length == 5, "the five items");
            // Sorting the text makes the check independent of spawn order; Vector3 prints two
            // decimals.
            Assert.Equal(new[] { "Chest (46.00, 0.00, 50.00)", "Herb (34.00, 0.00, 34.00)", "Mushroom (40.00, 0.00, 48.00)", "Stone (32.00, 0.00, 45.00)", "Tree (42.00, 0.00, 44.00)" },
                Spawned().Select(p => $"{p.GetType().Name} {p.transform.position}").OrderBy(s => s));
            // The last two are told apart though their coordinates run together to the same text.
            game.Push("{\"cmd\":\"spawn\",\"items\":[{\"x\":56,\"y\":50,\"type\":\"w2\"},{\"x\":50.5,\"y\":30,\"type\":\"w1\"},{\"x\":50.53,\"y\":0,\"type\":\"w1\"}]}");
            // The pushed three trees join the earlier five.
            game.Until(() => Spawned().Length == 8, "the pushed trees");

            Assert.True(Engine.Click("MinimapButton"));
            // Gives the minimap panel time to open before typing.
            game.Wait(0.1f);
            // Every item is more than 75 units from 125,125, so all of them go back inactive into
            // their pools. Counting with all still finds eight, so none was destroyed.
            TeleportTo("125", "125");
            game.Until(() => Spawned().Length == 0, "the items back in their pools");
            Assert.Equal(8, Spawned(true).Length);
            // Back again: the map reply's five come out of the pools, no new object is made.
            TeleportTo("40", "40");
            game.Until(() => Spawned().Length == 5, "the items from their pools");
            // The three pushed trees are not in the map reply, so they stay in their pools.
            Assert.Equal(8, Spawned(true).Length);
        }

        [Fact]
        public async Task Camera_TurnsRoundThePlayerWhileTheRightButtonIsHeld_PitchStopsAtItsLimit_WheelZoomsWithinItsLimits()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            // From 40,42 the point 40,32 lies south, behind the camera.
            game.TeleportTo(40, 42);
            game.Wait(1.4f);
            Assert.Equal(new Vector3(40, 0, 42), Hero);
            // Ten units south is behind the camera, which looks north.
            var moves = Moves(game);
            game.TapWorld(40, 32);
            game.Wait(0.2f);
            // The tap behind the camera starts no walk.
            Assert.Equal(moves, Moves(game));

            var camera = Camera.main.transform;
            // Holding the right button with the X axis at 1 for two seconds turns the camera until
            // it faces south, with a negative forward z.
            Assert.True(Host.Program.Run("hold Mouse1") && Host.Program.Run("axis Mouse X 1"));
            game.Wait(2);
            Assert.True(Host.Program.Run("release Mouse1"));
            game.Wait(0.5f);
            Assert.True(camera.forward.z < 0 && Mathf.Abs(camera.forward.x) < 0.1f, camera.forward.ToString());
            game.TapWorld(40, 32);
            // The same point is now in front of the camera, so one walk goes out, with its target
            // within 0.01 of 40,32.
            game.Until(() => Moves(game) == moves + 1, "the walk south");
            var target = JObject.Parse(game.Server.Requests.Last(r => r.Contains("\"type\":\"upd\"")))["msg"]["target"];
            Assert.InRange(Vector3.Distance(new Vector3((float)target[0], 0, (float)target[2]), new Vector3(40, 0, 32)), 0, 0.01f);

            Assert.True(Host.Program.Run("hold Mouse1") && Host.Program.Run("axis Mouse X 0") && Host.Program.Run("axis Mouse Y 1"));
            game.Wait(1);
            // With Y at 1 the pitch rises until it stops. The negated asin of forward y is the
            // downward angle, and it must end between 67 and 70 degrees.
            Assert.InRange(System.Math.Asin(-camera.forward.y) * Mathf.Rad2Deg, 67, 70);

            // The settings panel starts the zoom at the middle of 2..10; the wheel turns only in gameplay.
            Assert.True(Host.Program.Run("scroll -1"));
            game.Wait(0.2f);
            Assert.True(Engine.Click("SettingsButton") && game.Shows("CurrentZoomLable: 5.67"));
            Assert.True(Engine.Click("CloseButton"));
            // Fifteen notches of 0.33 from 5.67 would reach about 10.67, so the label proves the
            // zoom is clamped at 10.
            for (var i = 0; i < 15; i++)
            {
                Assert.True(Host.Program.Run("scroll 1"));
                game.Wait(0.1f);
            }
            Assert.True(Engine.Click("SettingsButton"));
            Assert.True(game.Shows("CurrentZoomLable: 10.00"));
        }

        [Fact]
        public async Task Walking_TapWalksThere_RunSwitchSendsTheMode_AndTheRunLimitForcesAWalk()
        {
            await using var game = await Game.StartAsync(Game.With(Player(run: 1)));
            game.EnterWorld();
            game.Wait(1.5f);
            // Setting the switch to the walk that it shows changes nothing.
            game.Resolve<NorsaVio.UI.UIOverlay>().MoveModeSwitch.SetState(false);
            // The switch already showed walking, so the character still walks.
            Assert.False(Engine.Find("User 1").GetComponent<CharController>().Run);
            Assert.True(Engine.Click("MoveModeSwitch"));
            // The click switches to running, and the game reports mode 1 to the server.
            game.Until(() => game.Sent("{\"a\":\"msg\",\"type\":\"mmode\",\"msg\":{\"mode\":1}}"), "the run mode sent");
            game.TapWorld(40, 47);
            game.Until(() => Moves(game) == 1, "the walk sent");
            // The tilted camera's float maths leaves the tapped ground point a hair off 47.
            var walk = JObject.Parse(game.Server.Requests.Single(r => r.Contains("\"type\":\"upd\"")))["msg"];
            // The walk starts from the hero's own position, with action 1 on map 0.
            Assert.Equal("[\"40\",\"0\",\"40\"] 1 0", $"{walk["coords"].ToString(Formatting.None)} {walk["action"]} {walk["map"]}");
            Assert.InRange(Vector3.Distance(new Vector3((float)walk["target"][0], (float)walk["target"][1], (float)walk["target"][2]), new Vector3(40, 0, 47)), 0, 0.01f);

            // After a second of running (3.5 units a second) the switch turns to walking and is locked.
            game.Until(() => game.Shows("[MoveModeSwitch] (disabled)"), "the run limit");
            // One second of running at 3.5 units a second from z 40 gives about 43.5.
            Assert.InRange(Hero.z, 43f, 44f);
            // The forced switch back to walking is reported as mode 0.
            game.Until(() => game.Sent("{\"a\":\"msg\",\"type\":\"mmode\",\"msg\":{\"mode\":0}}"), "the walk mode sent");
            game.Until(() => Vector3.Distance(Hero, new Vector3(40, 0, 47)) < 0.5f, "the player at the tapped point");
            game.Wait(2);
            // The trailing newline shows the switch without the disabled suffix, so the lock has
            // lifted after the wait.
            Assert.True(game.Shows("[MoveModeSwitch]\n"));
        }

        [Fact]
        public async Task Walking_IntoATreeOrAPlayer_StepsBack_AndIgnoresTapsMeanwhile()
        {
            await using var game = await Game.StartAsync(Game.With(Items));
            game.EnterWorld();
            game.Until(() => Spawned().Length == 5, "the items");
            game.Wait(0.5f);
            // The straight line from 40,40 to 44,48 passes the tree at 42,44 at its midpoint. The
            // walk therefore hits the tree, and a second update steps the hero back.
            game.TapWorld(44, 48);
            game.Until(() => Moves(game) == 2, "the step back from the tree");
            // This tap comes during the step back and must not be sent.
            game.TapWorld(38, 48);
            var hero = Engine.Find("User 1").GetComponent<CharController>();
            game.Until(() => hero.CurrentAction == TargetAction.None, "the player back");
            Assert.False(game.Sent("\"target\":[\"38\""));
            var back = Hero;
            // The hero ends 2.4 to 3.2 units from the tree, on the side it came from.
            Assert.InRange(Vector3.Distance(back, new Vector3(42, 0, 44)), 2.4f, 3.2f);
            Assert.True(back.z < 43);

            // Ranger stands just beside the way ahead: the tap passes him, the walk touches him.
            game.Push(Upd("2", back.x + 0.6f, back.z + 4, back.x + 0.6f, back.z + 4));
            game.Wait(0.2f);
            game.TapWorld(back.x, back.z + 8);
            // Two more updates: the walk and the step back from the other player.
            game.Until(() => Moves(game) == 4, "the step back from Ranger");
            game.Until(() => hero.CurrentAction == TargetAction.None, "the player back");
            // The hero is pushed back before reaching 3 units ahead.
            Assert.True(Hero.z < back.z + 3);
        }

        [Fact]
        public async Task MobileInput_WithNoEventSystem_ADoubleTapActs()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            // Built by hand and filled by the game's container so that Tick can be called
            // directly, once per frame.
            var input = new NorsaVio.Base.MobileInputManager();
            game.Resolve<Zenject.DiContainer>().Inject(input);
            var taps = 0;
            input.ActionTap += _ => taps++;
            Object.Destroy(Engine.Find("EventSystem"));
            // The first tap follows a one-second pause and stands alone. The second comes 0.2
            // seconds later and makes a double tap, and only that one raises ActionTap.
            foreach (var gap in new[] { 1f, 0.2f })
            {
                game.Wait(gap);
                Engine.Tap(new Vector2(100, 100));
                Engine.RunFrame();
                input.Tick();
            }
            Assert.Equal(1, taps);
        }

        [Fact]
        public async Task AutoMove_WalksAlongTheRoad_UntilATap()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            game.Wait(1.5f);
            Assert.True(Engine.Click("AutoMoveButton"));
            // Auto-move goes west along the road at z 40, first to 35 and then to 30.
            game.Until(() => game.Sent("\"target\":[\"30\",\"0\",\"40\"]"), "the walk from road tile to road tile");
            Assert.True(game.Sent("\"target\":[\"35\",\"0\",\"40\"]"));
            Assert.Equal(40, Hero.z);

            var x = Hero.x;
            // A tap ends auto-move: once the hero reaches the tapped point, no update is sent for
            // a whole second.
            game.TapWorld(x, 46);
            game.Until(() => Vector3.Distance(Hero, new Vector3(x, 0, 46)) < 0.5f, "the tapped point");
            var moves = Moves(game);
            game.Wait(1);
            Assert.Equal(moves, Moves(game));
        }

        [Fact]
        public async Task OtherPlayers_AreListed_Move_Run_ChangeMap_HideFarAway_AndGoWhenUnlisted()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            // The default server lists a player with uid 2, shown as User 2 with a name label.
            game.Until(() => Engine.Find("User 2") != null && Label("Ranger"), "Ranger and his label");
            var ranger = Engine.Find("User 2");
            game.Push(Upd("2", 46, 50, 46, 52));
            game.Until(() => Vector3.Distance(ranger.transform.position, new Vector3(46, 0, 52)) < 0.5f, "Ranger's walk");
            // The label turns its readable side, a text mesh's negative forward, to the camera.
            var label = Engine.SceneRoots().SelectMany(r => r.GetComponentsInChildren<TextMesh>()).Single(t => t.text == "Ranger").transform;
            // A positive dot product means the label's forward points away from the camera, so its
            // negative forward faces the camera.
            Assert.True(Vector3.Dot(label.forward, label.position - Camera.main.transform.position) > 0);
            game.Push(Msg("mmode", "{\"mode\":1}"));
            game.Push(Upd("2", 46, 52, 46, 60));
            // After mmode 1, the next walk sets the animator's Speed to 1, the running value.
            game.Until(() => ranger.GetComponent<Animator>().GetFloat(Animator.StringToHash("Speed")) == 1, "Ranger running");

            // Going to map 1 removes the character and its label; going back to map 0 brings the
            // character back.
            game.Push(Msg("chmap", "{\"map\":1}"));
            game.Until(() => Engine.Find("User 2") == null && !Label("Ranger"), "Ranger gone to another map");
            game.Push(Msg("chmap", "{\"map\":0}"));
            game.Until(() => Engine.Find("User 2") != null, "Ranger back on this map");
            // At z 125 the player is 85 units from the hero at 40,40, beyond the 75-unit view. At
            // z 110 the distance is 70, inside the view.
            game.Push(Upd("2", 40, 125, 40, 125));
            game.Until(() => Engine.Find("User 2") == null, "Ranger too far away");
            game.Push(Upd("2", 40, 110, 40, 110));
            game.Until(() => Engine.Find("User 2") != null, "Ranger near enough");

            // The pushed reqlst makes the game ask for the list again, its second list request.
            game.Push(Msg("reqlst", "{}"));
            game.Until(() => game.Server.Requests.Count(r => r == "{\"a\":\"list\"}") == 2, "the list asked again");
            // The new list no longer holds uid 2, so that player is removed. Uid 3 is listed but
            // shows only after its first update.
            game.Push("{\"cmd\":\"list\",\"users\":[{\"uid\":\"1\",\"login\":\"hero\",\"map\":0,\"race\":1,\"level\":8,\"gender\":0,\"pos\":[\"40\",\"0\",\"40\"]},{\"uid\":\"3\",\"login\":\"Scout\",\"map\":0,\"race\":1,\"level\":2,\"gender\":0,\"pos\":[\"42\",\"0\",\"46\"]}]}");
            // Unity's overloaded null check is true once the object is destroyed.
            game.Until(() => ranger == null, "Ranger removed");
            game.Wait(0.5f);
            Assert.Null(Engine.Find("User 3"));
            game.Push(Upd("3", 42, 46, 42, 46));
            game.Until(() => Engine.Find("User 3") != null && Label("Scout"), "Scout after his first move");
            Assert.False(Label("Ranger"));
        }
    }
}
