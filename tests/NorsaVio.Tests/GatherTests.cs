/*
 * Runs end-to-end tests of gathering, crafting, scanning, sailing and the robber. Each test builds
 * scenario rules with the small JSON helpers below, starts a game against the server stub, taps
 * world points, and checks two things: what the screen dump shows and which requests the stub
 * recorded. Game.With puts these rules ahead of the sample scenario's, so a rule here wins for
 * every request it matches. Objects are found by searching all scene roots and matching x and z.
 * Pushes from the stub stand for messages from other players.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NorsaVio.Environment.Map.Object.Interactive;
using NorsaVio.Environment.Map.Object.Interactive.Chest;
using NorsaVio.Environment.Map.Object.Interactive.Herb;
using NorsaVio.Environment.Map.Object.Interactive.Mushroom;
using NorsaVio.Environment.Map.Object.Interactive.Stone;
using NorsaVio.Environment.Map.Object.Interactive.Tree;
using NorsaVio.Gameplay;
using NorsaVio.Gameplay.Sailing;
using NorsaVio.UI;
using NorsaVio.UI.Container;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace NorsaVio.Tests
{
    /// <summary>
    /// Gathering, chopping and mining, scanning, sailing and the robber, each from the player's taps.
    /// </summary>
    public class GatherTests
    {
        // Scenario rules written with ' for ".
        private static string J(string rule) => rule.Replace('\'', '"');

        /// <summary>
        /// Answers every map request with the given items. The items argument is a comma-joined
        /// list of Item strings, spliced raw into the JSON array.
        /// </summary>
        private static string Map(string items) => J("{'match':{'a':'map'},'send':[{'a':'map','items':[" + items + "]}]}");

        /// <summary>
        /// Answers every scan request with the given items. The tm value goes in as a bare number,
        /// and items are spliced as in Map.
        /// </summary>
        private static string Scan(string items, int tm = 1) => J("{'match':{'a':'scan'},'send':[{'a':'scan','tm':" + tm + ",'items':[" + items + "]}]}");

        /// <summary>
        /// Replaces the login reply so that the character starts at x and z. Those are strings, so
        /// they land in the pos array as JSON strings. The extra text is appended raw after pos, so
        /// it must begin with a comma, as the craft-at-login test's does.
        /// </summary>
        private static string Auth(string x, string z, string extra = "") =>
            J("{'match':{'a':'auth'},'send':[{'a':'auth','uid':'1','info':{'sex':'m','acclvl':8,'rc':1},'walk':['60','10'],'pos':['0','" + x + "','0','" + z + "']" + extra + "}]}");

        /// <summary>
        /// The world z goes under the item's 'y' key. For example, Item(40, 43, "m1") gives
        /// {"x":40,"y":43,"type":"m1"}.
        /// </summary>
        private static string Item(float x, float z, string type) => J($"{{'x':{x},'y':{z},'type':'{type}'}}");

        /// <summary>
        /// Gathers every component of type T found under any root of the loaded scenes.
        /// </summary>
        private static T[] Seen<T>() where T : Component => Engine.SceneRoots().SelectMany(r => r.GetComponentsInChildren<T>()).ToArray();

        /// <summary>
        /// Returns the first T whose x and z are each within 0.01 of the point, ignoring height. It
        /// returns null when there is none, so tests use it both as a presence check and with
        /// Assert.Null.
        /// </summary>
        private static T At<T>(float x, float z) where T : Component =>
            Seen<T>().FirstOrDefault(t => Mathf.Abs(t.transform.position.x - x) < 0.01f && Mathf.Abs(t.transform.position.z - z) < 0.01f);

        /// <summary>
        /// The id the client computes for a world point, as text, so that tests can find it in the
        /// coll and crstate messages they expect.
        /// </summary>
        private static string Id(float x, float z) => ObjectInteractive.GetId(x, z).ToString();

        /// <summary>
        /// Starts the game with the rules in front of the sample's, then enters the world. It
        /// returns only once the own character (uid 1) exists and taps can register.
        /// </summary>
        private static async Task<Game> WorldAsync(params string[] rules)
        {
            var game = await Game.StartAsync(Game.With(rules));
            game.EnterWorld();
            // Taps in the first second after the character appears are ignored.
            game.Until(() => game.Sent("\"a\":\"list\"") && Seen<CharController>().Any(c => c.Uid == "1"), "the character");
            // 1.1 seconds of game time covers the first second, in which taps are ignored.
            game.Wait(1.1f);
            return game;
        }

        [Fact]
        public async Task Pickup_AMushroomIsCollectedAndRemoved_AChestOpensItsContents()
        {
            // Two get rules that differ only in the pos prefix they match. This lets the mushroom
            // and the chest receive different replies.
            await using var game = await WorldAsync(Map($"{Item(40, 43, "m1")},{Item(40, 47, "s1")}"),
                J("{'match':{'a':'get','pos':'[40.0,0.0,43*'},'send':[{'a':'get','type':'m1','txt':'You picked a mushroom'}]}"),
                J("{'match':{'a':'get','pos':'[40.0,0.0,47*'},'send':[{'a':'get','type':'s1','items':[{'money':25},{'name':'Old sword','cnt':1,'pic':'https://game.example/upload/sword.gif'}]}]}"));
            game.Until(() => At<Mushroom>(40, 43) && At<Chest>(40, 47), "the mushroom and the chest");

            game.TapWorld(40, 43);
            game.Until(() => game.Shows("Text: You picked a mushroom"), "the pickup");
            // A tap on an item first sends a move to that target with action 2, then a get with
            // the position as floats and id 0.
            Assert.True(game.Sent("\"target\":[\"40\",\"0\",\"43\"],\"action\":2") && game.Sent("{\"a\":\"get\",\"pos\":[40.0,0.0,43.0],\"id\":0}"));
            // The mushroom is still there half a second after the pickup text and gone 0.3 seconds
            // later, so its removal is delayed rather than immediate.
            game.Wait(0.5f);
            Assert.NotNull(At<Mushroom>(40, 43));
            game.Wait(0.3f);
            Assert.Null(At<Mushroom>(40, 43));
            // After removal, the pickup is announced to others as a coll message carrying the
            // item's computed id.
            game.Until(() => game.Sent($"\"type\":\"coll\",\"msg\":{{\"itemid\":{Id(40, 43)}}}"), "the pickup sent to others");

            game.TapWorld(40, 47);
            game.Until(() => game.Shows("Label: Old sword"), "the container panel");
            Assert.True(game.Shows("Label: Money") && game.Shows("CountLabel: 25") && game.Shows("CountLabel: 1"));
            // Finds the picture of the container row whose label matches; Single fails if two rows
            // share the label.
            RawImage Picture(string row) => Seen<ContainerItem>().Single(i => i.Label.text == row).Picture;
            // The money row uses the built-in gold icon. The sword's picture comes from the pic
            // URL and is known to be loaded once its texture is 1 pixel wide.
            Assert.Same(Resources.Load<Texture2D>("icon_gold"), Picture("Money").texture);
            game.Until(() => Picture("Old sword").texture.width == 1, "the sword's picture (a 1x1 GIF)");
            // While the container panel is open, the scan button is hidden.
            Assert.False(game.Shows("[ScanButton]"));
            // The chest's id is sent and the chest removed even before the panel is closed.
            game.Until(() => game.Sent($"\"itemid\":{Id(40, 47)}") && !At<Chest>(40, 47), "the chest taken");
            Assert.True(Engine.Click("ContainerPanel(Clone)/CloseButton"));
            game.Wait(0.1f);
            Assert.True(game.Shows("[ScanButton]") && !game.Shows("Old sword"));
        }

        [Fact]
        public async Task Pickup_ARefusedGetKeepsTheHerb_AnItemTakenByAnotherPlayerDisappears()
        {
            // This rule refuses every get, so any pickup fails.
            await using var game = await WorldAsync(Map($"{Item(40, 43, "h1")},{Item(37, 47, "m1")}"),
                J("{'match':{'a':'get'},'send':[{'a':'get','err':'nothing here'}]}"));
            game.Until(() => At<Herb>(40, 43) && At<Mushroom>(37, 47), "the herb and the mushroom");

            game.TapWorld(40, 43);
            // A refused get leaves the herb in place a second later, and no coll message goes out
            // for it.
            game.Until(() => game.Sent("{\"a\":\"get\",\"pos\":[40.0,0.0,43.0]"), "the pickup request");
            game.Wait(1);
            Assert.NotNull(At<Herb>(40, 43));
            Assert.False(game.Sent("\"coll\""));

            // The id of the item at (37, 47) as another client's process sends it.
            game.Push(J("{'cmd':'msg','fid':'2','type':'coll','msg':{'itemid':48796442}}"));
            // Only the item with the pushed id disappears. The herb elsewhere stays.
            game.Until(() => !At<Mushroom>(37, 47), "the mushroom gone");
            Assert.NotNull(At<Herb>(40, 43));
        }

        [Fact]
        public async Task Scan_ShowsProgress_MarksFoundTreesAndStones_AClickCancels()
        {
            // Types w1 and k1 are the ones the scan marks; w0 and k0 are placed to show they are
            // not. All four come from both the map and the scan reply.
            string found = $"{Item(40, 44, "w1")},{Item(43, 48, "k1")},{Item(37, 46, "w0")},{Item(36, 50, "k0")}";
            await using var game = await WorldAsync(Map(found), Scan(found));
            game.Until(() => Seen<Tree>().Length == 2 && Seen<Stone>().Length == 2, "trees and stones");

            Assert.True(Engine.Click("ScanButton"));
            game.Until(() => game.Shows("ПОИСК"), "the scan progress");
            Assert.False(game.Shows("[ScanButton]"));
            // The scan request carries the position [40.0,0.0,40.0].
            Assert.True(game.Sent("\"a\":\"scan\",\"pos\":[40.0,0.0,40.0]"));
            // A tap at this screen point while scanning cancels the scan. Afterwards the button is
            // back and no tree has been marked.
            Engine.Tap(new Vector2(960, 1000));
            game.Wait(0.1f);
            Assert.False(game.Shows("ПОИСК"));
            Assert.True(game.Shows("[ScanButton]"));
            Assert.DoesNotContain(Seen<Tree>(), t => t.Active);

            Assert.True(Engine.Click("ScanButton"));
            // The bar is taken from the resolved panel so that its fill can be read each frame.
            var progress = game.Resolve<ProgressVisualizerPanel>().Progress;
            // MyTime counts real time, at most a third of a second a frame, so the bar shows part filled.
            game.Until(() => progress.fillAmount > 0 && game.Shows("ПОИСК"), "the bar filling");
            game.Until(() => !game.Shows("ПОИСК"), "the scan end");
            game.Wait(0.5f);
            Tree tree = At<Tree>(40, 44);
            Stone stone = At<Stone>(43, 48);
            Assert.True(tree.Active && stone.Active);
            // The marker effect differs by type: the tree gets an effect named after its type, the
            // stone an ore marker.
            Assert.Equal("fx_w1(Clone)", tree.GetComponentInChildren<VisualEffect>().name);
            Assert.Equal("fx_ore_marker(Clone)", stone.GetComponentInChildren<VisualEffect>().name);
            // Trees of type w0 and stones of type k0 are never marked.
            Assert.False(At<Tree>(37, 46).Active || At<Stone>(36, 50).Active);
        }

        [Fact]
        public async Task Craft_ChopsAMarkedTree_CountsDown_FinishRemovesIt_TellsOthers_ARefusedDigKeepsTheStone()
        {
            string found = $"{Item(40, 44, "w1")},{Item(43, 48, "k1")}";
            // The stone's rule must come before the general one, because the general rule matches
            // every start_craft. The general rule accepts with tm 2, then pushes finish_craft
            // after a delay of 2.
            await using var game = await WorldAsync(Map(found), Scan(found),
                J("{'match':{'a':'start_craft','pos':'[43.0*'},'send':[{'a':'start_craft','err':'too tired'}]}"),
                J("{'match':{'a':'start_craft'},'send':[{'a':'start_craft','tm':2,'type':'w1'},{'_delay':2,'cmd':'finish_craft','txt':'You got: Log x1'}]}"));
            game.Until(() => Seen<Tree>().Length == 1 && Seen<Stone>().Length == 1, "the tree and the stone");
            Assert.True(Engine.Click("ScanButton"));
            game.Until(() => At<Tree>(40, 44).Active && game.Shows("[ScanButton]"), "the tree marked");

            game.TapWorld(40, 44);
            // The countdown is waited for at 1.
            game.Until(() => game.Shows("СБОР РЕСУРСОВ...\n    1"), "the countdown");
            var animator = Seen<CharController>().Single(c => c.Uid == "1").GetComponent<Animator>();
            // The Chop animator flag is on while the character works.
            Assert.True(animator.GetBool(Animator.StringToHash("Chop")));
            // Chopping sends a move with action 3, where a pickup sends action 2, and then
            // start_craft with id 0.
            Assert.True(game.Sent("\"target\":[\"40\",\"0\",\"44\"],\"action\":3") && game.Sent("{\"a\":\"start_craft\",\"pos\":[40.0,0.0,44.0],\"id\":0}"));
            Assert.False(game.Shows("[ScanButton]"));
            // While the character works, a tap on the ground does not move it.
            int sent = game.Server.Requests.Count;
            game.TapWorld(42, 50);
            game.Wait(0.2f);
            // An unchanged request count shows that the tap sent no move.
            Assert.Equal(sent, game.Server.Requests.Count);

            game.Until(() => game.Shows("Label: You got: Log x1"), "the finish dialog");
            // A felled tree is reported to others as crstate with level 0 and done 1.
            game.Until(() => game.Sent($"\"type\":\"crstate\",\"msg\":{{\"itemid\":{Id(40, 44)},\"level\":0,\"done\":1}}"), "the state sent to others");
            Assert.Null(At<Tree>(40, 44));
            Assert.False(game.Shows("СБОР") || animator.GetBool(Animator.StringToHash("Chop")));
            Assert.True(Engine.Click("Ok"));
            game.Wait(0.1f);
            Assert.True(game.Shows("[ScanButton]") && !game.Shows("Label: You got"));

            // The server refuses to start a dig: no countdown, the stone stays, and the next tap walks.
            game.TapWorld(43, 48);
            // Waits for a request with action 1 somewhere after the stone's start_craft request.
            game.Until(() => game.Server.Requests.SkipWhile(r => !r.StartsWith("{\"a\":\"start_craft\",\"pos\":[43.0")).Any(r => r.Contains("\"action\":1")), "the refused dig");
            Assert.False(game.Shows("СБОР"));
            Assert.NotNull(At<Stone>(43, 48));
            sent = game.Server.Requests.Count;
            game.TapWorld(38, 52);
            game.Until(() => game.Server.Requests.Count > sent, "the next walk");
            // The last request after the new tap is a plain move, action 1.
            Assert.Contains("\"action\":1", game.Server.Requests.Last());
        }

        [Fact]
        public async Task Craft_StateFromAnotherPlayer_ShowsTheTreeLevel_AndRemovesFelledTreesAndStones()
        {
            // This test has no craft rules. All changes come from pushed crstate messages.
            await using var game = await WorldAsync(Map($"{Item(40, 44, "w1")},{Item(43, 48, "k1")}"));
            game.Until(() => At<Tree>(40, 44) && At<Stone>(43, 48), "the tree and the stone");
            string State(float x, float z, int level, int done) =>
                J($"{{'cmd':'msg','fid':'2','type':'crstate','msg':{{'itemid':{Id(x, z)},'level':{level},'done':{done}}}}}");

            game.Push(State(40, 44, 2, 0));
            // Level 2 shows the tree at three quarters of its scale, and level 3 at half.
            game.Until(() => At<Tree>(40, 44).transform.localScale == Vector3.one * 0.75f, "the tree at level 2");
            game.Push(State(40, 44, 3, 0));
            game.Until(() => At<Tree>(40, 44).transform.localScale == Vector3.one * 0.5f, "the tree at level 3");

            // A done flag of 1 removes a tree and a stone alike.
            game.Push(State(40, 44, 0, 1));
            game.Push(State(43, 48, 0, 1));
            game.Until(() => !At<Tree>(40, 44) && !At<Stone>(43, 48), "the felled tree and the dug stone gone");
        }

        [Fact]
        public async Task Craft_RunningAtLogin_IsRestored_UntilItsFinish()
        {
            // The login reply carries a running craft with tmr 5. The countdown it restores is
            // waited for at 4.
            await using var game = await WorldAsync(Auth("40", "40", J(",'craft':{'work':'13','tm':0,'tmr':5}")));
            game.Until(() => game.Shows("СБОР РЕСУРСОВ...\n    4"), "the restored countdown");
            Assert.False(game.Shows("[ScanButton]"));
            var character = Seen<CharController>().Single(c => c.Uid == "1");
            Assert.True(character.GetComponent<Animator>().GetBool(Animator.StringToHash("Chop")));
            int sent = game.Server.Requests.Count;
            game.TapWorld(40, 46);
            game.Wait(0.2f);
            Assert.Equal(sent, game.Server.Requests.Count);

            // The finish comes as a bare push, with no rule behind it.
            game.Push("{\"cmd\":\"finish_craft\",\"txt\":\"You got: Log x1\"}");
            game.Until(() => game.Shows("Label: You got: Log x1"), "the finish dialog");
            Assert.True(Engine.Click("Ok"));
            game.Wait(0.1f);
            Assert.True(game.Shows("[ScanButton]") && !game.Shows("СБОР"));
        }

        [Fact]
        public async Task Sailing_ATapOnAShipBoardsIt_ASecondTapLeavesIt()
        {
            // The login puts the character near the harbour, where two ships are expected.
            await using var game = await WorldAsync(Auth("-490", "-410"));
            game.Until(() => Seen<Ship>().Length == 2, "the ships in the harbour");

            // A tap on the ship here boards it and sends ship_in for ship 1.
            game.TapWorld(-490, -395);
            game.Until(() => game.Sent("{\"a\":\"ship_in\",\"shid\":1}"), "boarding");
            var ship = Seen<Ship>().Single(s => s.Id == 1).transform;
            // At a configured speed of ten units a second, five units take half a second.
            typeof(ShipMoving).GetField("_moveSpeed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ship.GetComponent<ShipMoving>(), 10f);
            // The host command holds the vertical axis at 1, and the ship must pass x -485 within
            // 3 seconds of real time.
            Assert.True(Host.Program.Run("axis Vertical 1"));
            game.Until(() => ship.position.x > -485, "the ship sailing forward at its speed", 3);
            Assert.True(Host.Program.Run("axis Vertical 0"));
            var at = ship.position;
            game.TapWorld(at.x, at.z);
            // Leaving sends ship_out with the position serialized as a float array, read at the
            // moment the axis was released.
            game.Until(() => game.Sent("{\"a\":\"ship_out\",\"shid\":1,\"pos\":" + JsonConvert.SerializeObject(new[] { at.x, at.y, at.z }) + "}"), "leaving");
            // No upd message is sent anywhere in this run.
            Assert.False(game.Sent("\"type\":\"upd\""));
        }

        [Fact]
        public async Task Robbery_NearThePoint_ARobberRunsToThePlayer_AndRobsOnce()
        {
            // The run logs in and waits without WorldAsync, because the robber appears by itself
            // near this start point.
            await using var game = await Game.StartAsync(Game.With(Auth("52", "-40")));
            game.LogIn();
            // The robber is the character with no uid.
            game.Until(() => Seen<CharController>().Any(c => c.Uid == null), "the robber");
            Assert.Equal(new Vector3(60, 0, -45), Seen<CharController>().Single(c => c.Uid == null).transform.position);

            game.Until(() => game.Shows("Text: A robber took 5 gold"), "the robbery");
            // After the robbery, the robber is removed.
            Assert.DoesNotContain(Seen<CharController>(), c => c.Uid == null);
            game.Wait(1);
            // One more second of game time still shows exactly one robbery request.
            Assert.Single(game.Server.Requests, r => r == "{\"a\":\"robbery\"}");
        }
    }
}
