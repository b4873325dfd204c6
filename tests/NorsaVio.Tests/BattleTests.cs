/*
 * Drives the battle screens end to end through a running Game: the attack popup on a nearby
 * player, the 2D battle panel, the 3D battle shown in the world, and the magic and ability lists.
 * Most tests enter the world and then push a battle_init message that Battle builds from the
 * sample scenario's attack reply, optionally edited by a callback. The UI is driven by Engine
 * clicks, toggles and taps. Each check looks either for shown text with game.Shows or for a
 * request with game.Sent, and game.Until waits where the answer comes later. MagicRule and
 * LiftRule are extra scenario rules given to Game.With, each pairing a match object with a send
 * list, and the tests expect the lists and replies those rules carry.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NorsaVio.Gameplay;
using NorsaVio.UI;
using NorsaVio.UI.Battle;
using NorsaVio.WorldSpaceBattle;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace NorsaVio.Tests
{
    public class BattleTests
    {
        [Fact]
        public async Task Attack_TapOnANearbyPlayer_OpensThePopup_AttackStartsTheBattle()
        {
            // await using disposes the game when the test ends, also when an assert throws.
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            // Ranger searches inactive objects too and gives null until uid 2 exists, so the
            // null-conditional keeps this wait from throwing before the Ranger spawns.
            game.Until(() => Ranger()?.gameObject.activeSelf == true, "Ranger in sight");
            game.Wait(1.5f);
            // Only a player within 10 units gets the popup.
            MoveRanger(game, 55, 40);
            // (55, 40) is the far case, where the tap must not open the popup; (44, 43) below is
            // the near one.
            game.TapWorld(55, 40);
            game.Wait(0.1f);
            Assert.False(game.Shows("Label: Ranger"));
            MoveRanger(game, 44, 43);
            game.TapWorld(44, 43);
            game.Wait(0.1f);
            // At first the popup shows only the label; the attack button appears after
            // PlayerBattle is clicked.
            Assert.True(game.Shows("Label: Ranger") && !game.Shows("PlayerBattleAttack"));
            Assert.True(Engine.Click("PlayerBattle"));
            Assert.True(Engine.Click("PlayerBattleAttack"));
            game.Until(() => game.Shows("[CapitulateButton]"), "the battle panel");
            // tid 2 is the uid the Ranger was moved by, the fid in MoveRanger.
            Assert.True(game.Sent("{\"a\":\"attack\",\"tid\":\"2\"}"));
            // Once the battle panel is up, both the popup label and the world's scan button are
            // gone.
            Assert.False(game.Shows("Label: Ranger") || game.Shows("[ScanButton]"));
        }

        [Fact]
        public async Task Battle2D_ShowsGridAndFighters_SendsTurnAndMove_CapitulationLoses_VictoryShows_CloseReturns()
        {
            await using var game = await Game.StartAsync();
            StartBattle(game);
            var grid = Engine.Find("GridContent");
            // Thirty hex cells, the same count the 3D test finds as HexCell components for the
            // same sample battle.
            Assert.Equal(30, grid.GetComponentsInChildren<UIHexGridCell>().Length);
            // The order is checked too: the player's fighter comes before the enemy's.
            Assert.Equal(new[] { "Player(Clone)", "Enemy(Clone)" }, grid.GetComponentsInChildren<UIBattlePlayer>().Select(p => p.name));
            Assert.Equal(2, grid.GetComponentsInChildren<UIBattleObstacle>().Length);
            Assert.True(game.Shows("Username: Ranger") && game.Shows("Раунд: 1 Время: 30") && game.Shows("LogText: 1 Ranger challenges hero"));

            Assert.True(Engine.Click("PartSelectorButton"));
            game.Wait(0.1f);
            // One attack and two blocks are ticked. The request below encodes each by hand and
            // slot, sending the toggle's index plus one: LeftHandTarget1 gives at00 2,
            // RightHandBlock0 gives bl10 1 and RightHandBlock3 gives bl11 4.
            Tick("LeftHandTarget1", "RightHandBlock0", "RightHandBlock3");
            Assert.True(Engine.Click("AcceptTurnButton"));
            game.Until(() => game.Shows("hero hits Ranger for 12"), "the next round");
            // The expected turn is written without its opening brace, as a fragment of the
            // request.
            Assert.True(game.Sent("\"a\":\"turn\",\"bid\":\"b1\",\"enemy\":\"2\",\"at00\":\"2\",\"bl10\":\"1\",\"bl11\":\"4\"}"));
            // After the round the hero's health reads 68 and no BlockingOverlay is shown.
            Assert.True(game.Shows("HealthLabel: 68") && !game.Shows("BlockingOverlay"));

            // A cell click puts up a steps marker, and clicking that marker sends the move, here
            // to (5, 4).
            Assert.True(Engine.Click("Cell(Clone)"));
            Assert.True(Engine.Click("StepsMarker(Clone)"));
            game.Until(() => game.Shows("hero moves"), "the move");
            Assert.True(game.Sent("{\"a\":\"move\",\"bid\":\"b1\",\"x\":\"5\",\"y\":\"4\"}"));

            // Capitulating ends in defeat, and closing the complete panel returns to the world
            // with the battle panel gone.
            Assert.True(Engine.Click("CapitulateButton"));
            game.Until(() => game.Shows("CompleteMessage: Поражение!"), "the defeat");
            Assert.True(Engine.Click("CompletePanelCloseButton"));
            game.Until(() => game.Shows("[ScanButton]") && !game.Shows("BattlePanel"), "the world");

            // A battle_end pushed after that, listing the enemy id 2 among deads, still brings up
            // the victory message.
            game.Push(Battle("battle_end", b => b["deads"] = JArray.Parse("[{\"id\":\"2\"}]")));
            game.Until(() => game.Shows("CompleteMessage: Победа!"), "the victory");
        }

        [Fact]
        public async Task Battle3D_ChosenInTheLauncher_ShowsTheBattleInTheWorld_ATapOnACellMoves()
        {
            // Scene 0 is the launcher here: the 3D toggle is set there, and Play loads scene 1.
            await using var game = await Game.StartAsync(scene: 0);
            Assert.True(Engine.SetToggle("Toggle3DMode", true));
            Assert.True(Engine.Click("PlayButton"));
            game.Until(() => Engine.ActiveSceneIndex == 1, "the game scene");
            // The freeze set on the second unit is checked below through the VisualEffect on
            // fighters[1].
            StartBattle(game, b => b["unbs"][1]["freeze"] = 1);
            var view = Object.FindObjectOfType<WorldSpaceBattleVisualizer>();
            // In 3D mode no 2D visualizer is instantiated.
            Assert.Null(Engine.Find("UIBattleVisualizer(Clone)"));
            var cells = view.GetComponentsInChildren<HexCell>().ToDictionary(c => c.Point);
            Assert.Equal(30, cells.Count);
            // (3, 3) is also the cell the abilities test sends when it casts onto Obstacle(Clone).
            Assert.Equal(new[] { new Vector2Int(3, 1), new Vector2Int(3, 3) }, view.GetComponentsInChildren<WorldBattleObstacle>().Select(o => o.Point));
            var fighters = view.GetComponentsInChildren<CharController>();
            // Fighters come in uid order, so fighters[0] is uid 1, the one the camera follows and
            // the one that walks below.
            Assert.Equal(new[] { "1", "2" }, fighters.Select(c => c.Uid));
            // The enemy stands on cell (4, 2).
            Assert.Equal(cells[new Vector2Int(4, 2)].transform.position, fighters[1].transform.position);
            Assert.NotNull(fighters[1].GetComponentInChildren<VisualEffect>());
            // The battle camera sits 4 up and 4 back from the first fighter, within 0.01.
            Assert.True(Vector3.Distance(fighters[0].transform.position + new Vector3(0, 4, -4), view.BattleCamera.transform.position) < 0.01f);

            var camera = view.BattleCamera.GetComponent<Camera>();
            // Taps go through screen space: the cell's world position is projected with the battle
            // camera so that the tap lands on it.
            Engine.Tap(camera.WorldToScreenPoint(cells[new Vector2Int(2, 2)].transform.position));
            game.Wait(0.1f);
            var marker = view.GetComponentInChildren<CellMarker>();
            // The first tap only places a marker on (2, 2); the second tap, on the marker, sends
            // the move.
            Assert.Equal(new Vector2Int(2, 2), marker.Point);
            Engine.Tap(camera.WorldToScreenPoint(marker.transform.position));
            game.Until(() => game.Sent("{\"a\":\"move\",\"bid\":\"b1\",\"x\":\"2\",\"y\":\"2\"}"), "the move");
            // GetComponentInChildren returns the first fighter, the hero, which has to walk to
            // within 0.2 of the cell.
            game.Until(() => Vector3.Distance(view.GetComponentInChildren<CharController>().transform.position, cells[new Vector2Int(2, 2)].transform.position) < 0.2f, "the hero on the cell");
        }

        [Fact]
        public async Task Magic_InBattle_TabsListTheirEntries_UseSendsTheItem_EachCastKindIsSent()
        {
            // Game.With adds MagicRule, so the magic request is answered with the lists defined
            // below.
            await using var game = await Game.StartAsync(Game.With(MagicRule));
            StartBattle(game);
            // OpenList clicks the default MagicButton on the battle panel.
            OpenList(game);
            // Before a tab is chosen, neither a bm_book entry (Fire scroll) nor a mag_book entry
            // (Bolt) is listed.
            Assert.False(game.Shows("Fire scroll") || game.Shows("Bolt"));
            Assert.True(Engine.Click("MagicPanel(Clone)/BattleMagicButton"));
            game.Wait(0.1f);
            // The BattleMagicButton tab lists bm_book entries and none of the magic entries.
            Assert.True(game.Shows("Fire scroll") && !game.Shows("Potion of health"));
            Assert.True(Engine.Click("MagicPanel(Clone)/MagicButton"));
            game.Wait(0.1f);
            Cast(game, "Potion of health");
            // Entries with an id, such as Potion of health 301, go out as use_item, while book
            // spells with a cid go out as cast.
            Sends(game, "{\"a\":\"use_item\",\"item_id\":\"301\"}");
            // Using an item leaves the battle panel open.
            Assert.True(game.Shows("[CapitulateButton]"));

            CastFromBook(game, "Spark");
            Sends(game, "{\"a\":\"cast\",\"cid\":\"506\"}");
            CastFromBook(game, "Wolf");
            Sends(game, "{\"a\":\"cast\",\"cid\":\"504\"}");
            CastFromBook(game, "Frenzy");
            // Frenzy needs a tactic before it is sent; the tactic button adds tactic 2 and then
            // hides.
            Assert.True(Engine.Click("TacticAttackButton"));
            Sends(game, "{\"a\":\"cast\",\"tactic\":2,\"cid\":\"503\"}");
            Assert.False(game.Shows("TacticAttackButton"));

            CastFromBook(game, "Bolt");
            // Bolt targets a cell: the cell and marker clicks that made a move in the 2D test now
            // send the cast with x and y.
            Assert.True(Engine.Click("Cell(Clone)") && Engine.Click("StepsMarker(Clone)"));
            Sends(game, "{\"a\":\"cast\",\"x\":\"5\",\"y\":\"4\",\"cid\":\"501\"}");
            // Those clicks send no move request.
            Assert.False(game.Sent("\"a\":\"move\""));

            // A battle update while an enemy spell waits for its target casts nothing.
            CastFromBook(game, "Plague");
            // The update copies the sample battle with one added log line, so its text shows once
            // it is handled.
            game.Push(Battle("battle_update", b => ((JArray)b["log"]).Add(new JArray("1", "Ranger waits"))));
            game.Until(() => game.Shows("Ranger waits"), "the battle update");
            // The extra 0.2 seconds give any cast the update might send time to arrive before the
            // negative check.
            game.Wait(0.2f);
            Assert.False(game.Sent("\"cid\":\"502\""));
            // Cast again, Plague goes out with the enemy's id as toid once the enemy is clicked.
            CastFromBook(game, "Plague");
            Assert.True(Engine.Click("Enemy(Clone)"));
            Sends(game, "{\"a\":\"cast\",\"toid\":\"2\",\"cid\":\"502\"}");
        }

        [Fact]
        public async Task Magic_TurnLimitLift_LetsThreeHitsStand_UntilTheNextRound()
        {
            // Both rules are active: MagicRule lists Rage with cid 202, and LiftRule answers casts
            // matching 20* with Limits lifted.
            await using var game = await Game.StartAsync(Game.With(LiftRule, MagicRule));
            StartBattle(game);
            Assert.True(Engine.Click("PartSelectorButton"));
            game.Wait(0.1f);
            Tick("LeftHandTarget0", "LeftHandTarget1", "RightHandTarget2");
            // Ticking three targets leaves only the last two ticked, with LeftHandTarget0 dropped.
            Assert.True(game.Shows("[ ] LeftHandTarget0") && game.Shows("[x] LeftHandTarget1") && game.Shows("[x] RightHandTarget2"));

            CastFromBook(game, "Rage");
            game.Until(() => game.Shows("Limits lifted"), "the cast reply");
            Assert.True(Engine.Click("PartSelectorButton"));
            game.Wait(0.1f);
            // After the lift, the third target stays ticked.
            Tick("LeftHandTarget0");
            Assert.True(game.Shows("[x] LeftHandTarget0") && game.Shows("[x] LeftHandTarget1") && game.Shows("[x] RightHandTarget2"));
            Assert.True(Engine.Click("AcceptTurnButton"));
            // Three hits: two on the left hand (at00 and at01, values 1 and 2) and one on the
            // right (at10, value 3).
            Sends(game, "{\"a\":\"turn\",\"bid\":\"b1\",\"enemy\":\"2\",\"at00\":\"1\",\"at01\":\"2\",\"at10\":\"3\"}");

            game.Until(() => game.Shows("hero hits Ranger"), "the next round");
            Assert.True(Engine.Click("PartSelectorButton"));
            game.Wait(0.1f);
            // The next round clears every tick, and the limit is back: the same three ticks again
            // leave LeftHandTarget0 unticked.
            Assert.False(game.Shows("[x]"));
            Tick("LeftHandTarget0", "LeftHandTarget1", "RightHandTarget2");
            Assert.True(game.Shows("[ ] LeftHandTarget0"));
        }

        [Fact]
        public async Task Abils_InBattle_EnemyAndCellAbilitiesAreSentOnThePick_TheLimitLiftReachesTheTurnSelector()
        {
            await using var game = await Game.StartAsync(Game.With(LiftRule, MagicRule));
            StartBattle(game);
            // AbilsButton opens the abils list, whose entries show their count, as in Plague (1).
            OpenList(game, "AbilsButton");
            Cast(game, "Plague (1)");
            Assert.True(Engine.Click("Enemy(Clone)"));
            // The ability Plague has cid 601, unlike the book Plague's 502.
            Sends(game, "{\"a\":\"cast\",\"toid\":\"2\",\"cid\":\"601\"}");
            OpenList(game, "AbilsButton");
            Cast(game, "Poison (1)");
            Assert.True(Engine.Click("Obstacle(Clone)"));
            // Cast on the obstacle, the ability is sent with the obstacle's cell (3, 3).
            Sends(game, "{\"a\":\"cast\",\"x\":\"3\",\"y\":\"3\",\"cid\":\"602\"}");

            OpenList(game, "AbilsButton");
            // KnightButton switches to the knight entries; Shield wall's cid 201 also matches
            // LiftRule's 20*.
            Assert.True(Engine.Click("KnightButton"));
            game.Wait(0.1f);
            Cast(game, "Shield wall (1)");
            game.Until(() => game.Shows("Limits lifted"), "the cast reply");
            Assert.True(Engine.Click("PartSelectorButton"));
            game.Wait(0.1f);
            Tick("LeftHandTarget0", "LeftHandTarget1", "RightHandTarget2");
            // All three targets stay ticked, so a lift cast from an ability reaches the turn
            // selector too.
            Assert.True(game.Shows("[x] LeftHandTarget0") && game.Shows("[x] LeftHandTarget1") && game.Shows("[x] RightHandTarget2"));
        }

        /// <summary>
        /// Pushes a position update for fid 2 with coords and target both at (x, 0, z), then waits
        /// until the Ranger is within 0.1 of that point.
        /// </summary>
        private static void MoveRanger(Game game, int x, int z)
        {
            game.Push($"{{\"cmd\":\"msg\",\"fid\":\"2\",\"type\":\"upd\",\"msg\":{{\"coords\":[\"{x}\",\"0\",\"{z}\"],\"target\":[\"{x}\",\"0\",\"{z}\"],\"action\":1,\"map\":0}}}}");
            game.Until(() => Vector3.Distance(Ranger().transform.position, new Vector3(x, 0, z)) < 0.1f, "Ranger's move");
        }

        /// <summary>
        /// Looks through every scene root, inactive children included, and gives null until a
        /// character with uid 2 exists.
        /// </summary>
        private static CharController Ranger() => Engine.SceneRoots().SelectMany(r => r.GetComponentsInChildren<CharController>(true)).FirstOrDefault(c => c.Uid == "2");

        /// <summary>
        /// change edits the battle before it is pushed, and null pushes the sample battle
        /// unchanged. The method returns once the capitulate button shows and one more short wait
        /// has passed.
        /// </summary>
        private static void StartBattle(Game game, System.Action<JObject> change = null)
        {
            game.EnterWorld();
            game.Wait(1.5f);
            game.Push(Battle("battle_init", change ?? (b => { })));
            game.Until(() => game.Shows("[CapitulateButton]"), "the battle");
            game.Wait(0.1f);
        }

        /// <summary>
        /// The tests expect 20* to match both Rage (202) and Shield wall (201), since they wait for
        /// Limits lifted after either is cast.
        /// </summary>
        private const string LiftRule = "{\"match\":{\"a\":\"cast\",\"cid\":\"20*\"},\"send\":[{\"a\":\"cast\",\"txt\":\"Limits lifted\"}]}";

        /// <summary>
        /// Five lists: abils, knight, magic, bm_book and mag_book. Entries with a cid are sent as
        /// casts, and the one with only an id is sent as use_item.
        /// </summary>
        private const string MagicRule = "{\"match\":{\"a\":\"magic\"},\"send\":[{\"a\":\"magic\",\"abils\":[{\"name\":\"Plague\",\"cnt\":1,\"canuse\":1,\"cid\":\"601\",\"pid\":\"10005\"},{\"name\":\"Poison\",\"cnt\":1,\"canuse\":1,\"cid\":\"602\",\"pid\":\"10015\"}],"
            + "\"knight\":[{\"name\":\"Shield wall\",\"cnt\":1,\"canuse\":1,\"cid\":\"201\",\"pid\":\"10007\"}],\"magic\":[{\"name\":\"Potion of health\",\"canuse\":1,\"id\":\"301\"}],\"bm_book\":[{\"name\":\"Fire scroll\",\"canuse\":1,\"id\":\"302\"}],"
            + "\"mag_book\":[{\"name\":\"Bolt\",\"canuse\":1,\"cid\":\"501\",\"pid\":\"10014\"},{\"name\":\"Plague\",\"canuse\":1,\"cid\":\"502\",\"pid\":\"10005\"},{\"name\":\"Frenzy\",\"canuse\":1,\"cid\":\"503\",\"pid\":\"10023\"},"
            + "{\"name\":\"Wolf\",\"canuse\":1,\"cid\":\"504\",\"pid\":\"10000\"},{\"name\":\"Rage\",\"canuse\":1,\"cid\":\"202\",\"pid\":\"10011\"},{\"name\":\"Spark\",\"canuse\":1,\"cid\":\"506\",\"pid\":\"10001\"}]}]}";

        /// <summary>
        /// Each SetToggle has to report that it found its toggle; Assert.All checks every name and
        /// reports all that fail.
        /// </summary>
        private static void Tick(params string[] toggles) => Assert.All(toggles, t => Assert.True(Engine.SetToggle(t, true)));

        /// <summary>
        /// Takes a snapshot of the items first and then waits for one that was not in it, so items
        /// left from an earlier opening do not end the wait.
        /// </summary>
        private static void OpenList(Game game, string button = "MagicButton")
        {
            var listed = Items();
            Assert.True(Engine.Click("BattlePanel(Clone)/" + button));
            game.Until(() => Items().Any(i => !listed.Contains(i)), "the magic list");
        }

        /// <summary>
        /// Always opens the default list before switching to the book tab.
        /// </summary>
        private static void CastFromBook(Game game, string name)
        {
            OpenList(game);
            Assert.True(Engine.Click("MagicBookButton"));
            game.Wait(0.1f);
            Cast(game, name);
        }

        /// <summary>
        /// The cast button of the listed entry that shows this text.
        /// </summary>
        private static void Cast(Game game, string label)
        {
            // The label is the entry's shown text, for example Plague (1), and the click goes to
            // the CastButton under it.
            Assert.True(Host.Program.Run($"click {label}/CastButton"));
            game.Wait(0.1f);
        }

        /// <summary>
        /// The request text doubles as the wait's description.
        /// </summary>
        private static void Sends(Game game, string request) => game.Until(() => game.Sent(request), request);

        /// <summary>
        /// Inactive items are included.
        /// </summary>
        private static MagicListItem[] Items() => Engine.SceneRoots().SelectMany(r => r.GetComponentsInChildren<MagicListItem>(true)).ToArray();

        /// <summary>
        /// Parses the sample scenario afresh on each call, so one change never carries into another
        /// message. The battle used is the first message sent by the rule whose match a is attack.
        /// </summary>
        private static string Battle(string cmd, System.Action<JObject> change)
        {
            var battle = (JObject)JArray.Parse(Game.SampleScenario).First(r => (string)r["match"]["a"] == "attack")["send"][0];
            battle["cmd"] = cmd;
            change(battle);
            return battle.ToString();
        }
    }
}
