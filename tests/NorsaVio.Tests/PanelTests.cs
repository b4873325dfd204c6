/*
 * End-to-end tests of the in-world panels: abilities with the town teleport, the bag, the player
 * profile, the academy quest and the map. Each test starts a Game, enters the world and opens a
 * panel through its button. It then checks the screen text, the JSON requests the client sent and,
 * through game.Resolve, the state of the panel components. Rule builds server scenario rules, and
 * game.Push delivers an unrequested server message so that late or repeated replies can be
 * checked. Small helpers open the town dialog, act on a bag item and double-click the map.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NorsaVio.UI;
using NorsaVio.UI.Bag;
using NorsaVio.UI.Chat;
using NorsaVio.UI.Container;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace NorsaVio.Tests
{
    /// <summary>
    /// The abilities, bag, player info, academy quest and map panels.
    /// </summary>
    public class PanelTests
    {
        /// <summary>
        /// The doubled braces are literal JSON braces, so Rule("{\"a\":\"bag\"}", r) gives
        /// {"match":{"a":"bag"},"send":[r]}. Several send entries are joined with commas.
        /// </summary>
        private static string Rule(string match, params string[] send) => $"{{\"match\":{match},\"send\":[{string.Join(",", send)}]}}";

        [Fact]
        public async Task Abils_ListsTabs_CastsOutsideBattle_AndTheTeleportReloadsTheGameToTheLogin()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            Assert.True(Engine.Click("AbilsButton"));
            game.Until(() => game.Shows("Text: Town portal (1)") && game.Shows("Text: Second wind (3)"), "the abilities");
            // KnightButton switches the tab: Shield wall appears and the first tab's Second wind
            // is gone.
            Assert.True(Engine.Click("KnightButton"));
            game.Wait(0.1f);
            Assert.True(game.Shows("Text: Shield wall (2)") && !game.Shows("Second wind"));
            // Casting the visible ability outside battle sends its cid, 201, shows the server's
            // text and leaves the world screen up.
            Assert.True(Engine.Click("AbilityItem(Clone)/CastButton"));
            game.Until(() => game.Shows("The spell is cast"), "the cast reply");
            Assert.True(game.Sent("{\"a\":\"cast\",\"cid\":\"201\"}") && game.Shows("[ScanButton]"));

            // Town portal, cid 102, opens the town choice. Picking Среднеморье sends town 2 and
            // rebuilds the game scene at its login, so the second EnterWorld makes a second auth
            // request.
            OpenTownDialog(game);
            Assert.True(Engine.Click("Среднеморье"));
            game.Until(() => game.Shows("[LoginButton]"), "the game scene built again, at its login");
            Assert.True(game.Sent("{\"a\":\"cast\",\"town\":\"2\",\"cid\":\"102\"}"));
            game.EnterWorld();
            Assert.Equal(2, game.Server.Requests.Count(r => r.Contains("\"a\":\"auth\"")));
            // High poly never set: the rebuilt scene hides its own detailing bush too, past the first scene's destroyed one.
            Assert.False(Engine.SceneRoots().Single(r => r.name == "GameScene").GetComponentInChildren<DetailingObject>(true).gameObject.activeSelf);
        }

        [Fact]
        public async Task Abils_ACancelledOrRefusedTeleport_KeepsTheGame()
        {
            // Only a cast to town 3 is refused with wrong town, and the test checks that the
            // refusal leaves the player in the world.
            await using var game = await Game.StartAsync(Game.With(Rule("{\"a\":\"cast\",\"town\":\"3\"}", "{\"a\":\"cast\",\"err\":\"wrong town\"}")));
            game.EnterWorld();
            OpenTownDialog(game);
            Assert.True(Engine.Click("Отмена"));
            // The reply to a spell cast from the magic panel.
            game.Push("{\"a\":\"cast\",\"txt\":\"Potion used\"}");
            // A cast reply that belongs to no teleport only shows its text: no Телепорт dialog
            // returns and the world stays.
            game.Wait(1);
            Assert.True(game.Shows("Potion used") && game.Shows("[ScanButton]") && !game.Shows("Телепорт"));

            OpenTownDialog(game);
            // This town is the one the rule above refuses, as the wrong town text that follows
            // shows.
            Assert.True(Engine.Click("Утес дракона"));
            game.Until(() => game.Shows("Вы находитесь в другом городе"), "the refusal");
            game.Wait(1);
            Assert.True(game.Shows("[ScanButton]"));
        }

        /// <summary>
        /// Casts the first ability, Town portal, which opens the Телепорт dialog on top of the
        /// world screen, since ScanButton is still shown.
        /// </summary>
        private static void OpenTownDialog(Game game)
        {
            Assert.True(Engine.Click("AbilsButton"));
            game.Until(() => game.Shows("Text: Town portal (1)"), "the abilities");
            Assert.True(Engine.Click("AbilityItem(Clone)/CastButton"));
            Assert.True(game.Shows("Label: Телепорт") && game.Shows("[ScanButton]"));
        }

        [Fact]
        public async Task Bag_ShowsTypesItemsWornAndCollected_AndSendsWearLeftHandTakeOffUse()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            Assert.True(Engine.Click("BagButton"));
            game.Until(() => game.Shows("Text: Potion of health") && Engine.Find("WearItem(Clone)") != null, "the bag");
            // Opening the bag requests type 0, lists the first type, All, and shows the health
            // value.
            Assert.True(game.Shows("Здоровье: 100") && game.Shows("TypeDropdown = All") && game.Sent("{\"a\":\"bag\",\"type\":\"0\"}"));
            var worn = (RectTransform)Engine.Find("WearItem(Clone)").transform;
            // The worn item is placed at (10, -60) inside its container with size 40x40.
            Assert.Equal((new Vector2(10, -60), new Vector2(40, 40)), (worn.anchoredPosition, worn.sizeDelta));

            // Old sword offers both wear buttons but no use, sending item 11. The potion offers
            // use with item 12, and the worn item 21 shows its description and can be taken off.
            BagAct(game, "Old sword", "WearLeftHandButton", "{\"a\":\"wear_left\",\"item_id\":\"11\"}");
            Assert.False(game.Shows("[UseItemButton]"));
            BagAct(game, "Old sword", "WearButton", "{\"a\":\"wear\",\"item_id\":\"11\"}");
            BagAct(game, "Potion of health", "UseItemButton", "{\"a\":\"use_item\",\"item_id\":\"12\"}");
            BagAct(game, "WearItem(Clone)", "TakeOffButton", "{\"a\":\"take_off\",\"item_id\":\"21\"}", "Blocks a little");

            // Index 2 of the type dropdown is Potions, and choosing it asks the bag for type 2.
            Assert.True(Engine.SetDropdown("TypeDropdown", 2));
            game.Until(() => game.Sent("{\"a\":\"bag\",\"type\":\"2\"}") && game.Shows("TypeDropdown = Potions"), "the type list");
            // The collected tab replaces the item list with counted resources such as Mushroom
            // (3).
            Assert.True(Engine.Click("CollectedItemsButton"));
            Assert.True(game.Shows("Text: Mushroom (3)") && game.Shows("Text: Log (5)") && !game.Shows("Old sword"));

            // A bag without the shield right behind one with it, as after a take-off: the first one's late picture adds nothing.
            var bag = JArray.Parse(Game.SampleScenario).First(r => (string)r["match"]["a"] == "bag")["send"][0];
            // Two bag replies arrive back to back, and the second has an empty wear list.
            // Task.Delay lets real time pass for loads in the background, and Wait lets frames
            // run. The worn container must then be empty, including inactive children.
            game.Push(bag.ToString());
            bag["wear"] = new JArray();
            game.Push(bag.ToString());
            await Task.Delay(300);
            game.Wait(1);
            Assert.Empty(game.Resolve<BagPanel>().WearContainer.GetComponentsInChildren<BagWearItem>(true));
        }

        /// <summary>
        /// Picks the item (its details show at once, until the bag's refresh clears them) and acts on it.
        /// </summary>
        private static void BagAct(Game game, string item, string button, string request, string details = "")
        {
            // The short wait lets the last action's bag refresh finish, because the refresh clears
            // the details the next check reads.
            game.Wait(0.3f);
            Assert.True(Engine.Click(item) && game.Shows(details));
            Assert.True(Engine.Click(button));
            game.Until(() => game.Sent(request), request);
        }

        [Fact]
        public async Task Bag_ButtonsFollowTheItemType_UnknownCollectedTypesAndPictures()
        {
            // Type 7 with dhand true and type 12 test the buttons. In collected, zz is a type the
            // client doesn't know, with count 2, and gem points at a picture that isn't there.
            await using var game = await Game.StartAsync(Game.With(Rule("{\"a\":\"bag\"}", "{\"a\":\"bag\",\"types\":[\"All\"],\"hp\":1,\"mana\":1,\"items\":["
                + "{\"id\":31,\"type\":7,\"name\":\"Great axe\",\"pic\":\"https://game.example/item.gif\",\"desc\":\"Two hands\",\"dhand\":true},"
                + "{\"id\":32,\"type\":12,\"name\":\"Elixir\",\"pic\":\"https://game.example/item.gif\",\"desc\":\"Drink it\",\"dhand\":false}],"
                + "\"bag\":{\"zz\":\"2\",\"gem\":[\"1\",\"Gem\",\"https://game.example/missing.gif\"]}}")));
            game.EnterWorld();
            Assert.True(Engine.Click("BagButton"));
            game.Until(() => game.Shows("Text: Elixir"), "the bag");
            Assert.True(Engine.Click("Great axe"));
            // A two-handed item offers wear but no left-hand wear.
            Assert.True(game.Shows("[WearButton]") && !game.Shows("[WearLeftHandButton]"));
            Assert.True(Engine.Click("Elixir"));
            // A usable item offers use and no wear.
            Assert.True(game.Shows("[UseItemButton]") && !game.Shows("[WearButton]"));

            // The wait gives the gem picture's failed load time to settle before its texture is
            // compared.
            game.Wait(1);
            Assert.True(Engine.Click("CollectedItemsButton"));
            // An unknown type reads as the first configured item; a picture that fails to load leaves "unknown_item".
            Assert.True(game.Shows("Text: Mushroom (2)"));
            var gem = game.Resolve<BagPanel>().CollectedItemsContent.GetComponentsInChildren<BagCollectedItem>().Single(i => i.Text.text == "Gem (1)");
            Assert.Same(Resources.Load<Texture2D>("unknown_item"), gem.Picture.texture);
        }

        [Fact]
        public async Task PlayerInfo_ShowsTheProfileWithGifAndPngPictures_AndThePet()
        {
            await using var game = await Game.StartAsync(Game.With(Rule("{\"a\":\"about\"}", "{\"cmd\":\"about\",\"nick\":\"hero\",\"race_short\":\"Human\",\"lvl\":\"8\","
                + "\"AvatarPlayer\":\"avatar.gif\",\"IconClan\":\"https://game.example/upload/clan.png\",\"MottoValue\":\"Onward\",\"ProfessionsValues\":[\"Woodcutter\",\"Miner\"],"
                + "\"IsHavePet\":true,\"PetValue\":\"Wolf\"}")));
            game.EnterWorld();
            // The profile must not be open on entering the world.
            Assert.False(game.Shows("PlayerInfoPanel"));
            Assert.True(Engine.Click("InfoButton"));
            // A relative GIF (1x1) and an absolute PNG (2x3); the blank pictures are 2x2.
            game.Until(() => game.Shows("_nameValue: hero") && Size("_avatarPlayer") == (1, 1) && Size("_iconClan") == (2, 3), "the profile and its pictures");
            // The profile request asks for type person with person_id 1.
            Assert.True(game.Sent("{\"a\":\"about\",\"type\":\"person\",\"person_id\":\"1\"}"));
            // Each profession is listed as a dash line, and IsHavePet true shows the pet.
            Assert.True(game.Shows("_mottoValue: Onward") && game.Shows("- Woodcutter") && game.Shows("- Miner") && game.Shows("PetValue: Wolf"));

            Assert.True(Engine.Click("_closeButton"));
            // Closing returns to the world and removes the profile, pet included.
            Assert.True(game.Shows("[ScanButton]") && !game.Shows("Wolf"));
        }

        [Fact]
        public async Task PlayerInfo_APictureThatFailedToLoad_LoadsWhenTheProfileOpensAgain()
        {
            // A temp folder serves the pictures: clan.gif exists from the start, and late.gif only
            // later.
            var www = Directory.CreateTempSubdirectory("norsavio-www").FullName;
            // The test expects these bytes to load as a 1x1 picture.
            var gif = Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7");
            File.WriteAllBytes(Path.Combine(www, "clan.gif"), gif);
            await using var game = await Game.StartAsync(Game.With(Rule("{\"a\":\"about\"}", "{\"cmd\":\"about\",\"nick\":\"hero\","
                + "\"AvatarPlayer\":\"late.gif\",\"IconClan\":\"clan.gif\"}")), www: www);
            game.EnterWorld();
            Assert.True(Engine.Click("InfoButton"));
            game.Until(() => game.Shows("_nameValue: hero") && Size("_iconClan") == (1, 1), "the profile and the clan's picture");
            // The avatar failed to load, so it keeps the 2x2 blank.
            Assert.Equal((2, 2), Size("_avatarPlayer"));

            // The avatar is on the server now: opening the profile again loads it.
            File.WriteAllBytes(Path.Combine(www, "late.gif"), gif);
            // Closing and reopening requests the profile again, and this time the avatar's URL
            // loads instead of keeping the blank.
            Assert.True(Engine.Click("_closeButton") && Engine.Click("InfoButton"));
            game.Until(() => Size("_avatarPlayer") == (1, 1), "the avatar");
        }

        /// <summary>
        /// Returns the width and height of the texture on the named RawImage. A missing object or
        /// texture throws and fails the test.
        /// </summary>
        private static (int, int) Size(string picture)
        {
            var texture = Engine.Find(picture).GetComponent<RawImage>().texture;
            return (texture.width, texture.height);
        }

        [Fact]
        public async Task PlayerInfo_Errors_ShowTheirParameter_TheirText_OrAreOnlyLogged()
        {
            // Every about request is answered with a missed parameter error, and the later errors
            // are pushed. Parameter errors show with the parameter's name, and unsupported type
            // shows as text.
            await using var game = await Game.StartAsync(Game.With(Rule("{\"a\":\"about\"}", "{\"a\":\"about\",\"err\":\"missed parameter\",\"err_parameter\":\"person_id\"}")));
            game.EnterWorld();
            Assert.True(Engine.Click("InfoButton"));
            game.Until(() => game.Shows("player info missed parameter: person_id"), "the missed parameter");
            game.Push("{\"a\":\"about\",\"err\":\"wrong parameter\",\"err_parameter\":\"type\"}");
            game.Until(() => game.Shows("player info wrong parameter: type"), "the wrong parameter");
            game.Push("{\"a\":\"about\",\"err\":\"unsupported type\"}");
            game.Until(() => game.Shows("Text: unsupported type"), "the unsupported type");
            // Wrong town shows the converted dialog, closed by its Ok button.
            game.Push("{\"a\":\"about\",\"err\":\"wrong town\"}");
            game.Until(() => game.Shows("Label: Вы находитесь в другом городе"), "the converted text");
            Assert.True(Engine.Click("Ok"));
            // An unknown error changes nothing on screen: the earlier text stays and no
            // MessagePanel opens.
            game.Push("{\"a\":\"about\",\"err\":\"no such thing\"}");
            game.Wait(0.5f);
            Assert.True(game.Shows("Text: unsupported type") && !game.Shows("no such thing") && !game.Shows("MessagePanel"));
        }

        [Fact]
        public async Task Academy_ATapEntersTheQuest_WithItsPicture_AnAnswerReplies_ExitLeaves()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            // The pause lets the world settle, and the tap at (20, 65) opens the academy quest.
            game.Wait(1.5f);
            game.TapWorld(20, 65);
            var picture = game.Resolve<QuestPanel>().Picture;
            game.Until(() => game.Shows("Welcome to the academy. Shall we begin?") && picture.gameObject.activeSelf, "the quest and its picture");
            // Entering sends at_in, lists the answers and shows a 1x1 picture.
            Assert.True(game.Sent("{\"a\":\"at_in\"}") && game.Shows("Label: Who are you?") && game.Shows("Label: Exit") && picture.texture.width == 1);

            Assert.True(Engine.Click("Teach me"));
            game.Until(() => game.Shows("Chop a tree after you scan the area."), "the answer");
            // The chosen answer is sent as at_reply with idx 1, and the new text replaces the old
            // answers and hides the picture.
            Assert.True(game.Sent("{\"a\":\"at_reply\",\"idx\":\"1\"}") && game.Shows("Label: Thank you") && !game.Shows("Teach me") && !picture.gameObject.activeSelf);

            // Exit sends at_out and returns to the world.
            Assert.True(Engine.Click("Exit"));
            game.Until(() => game.Shows("[ScanButton]") && !game.Shows("QuestPanel"), "the world");
            Assert.True(game.Sent("{\"a\":\"at_out\"}"));
        }

        [Fact]
        public async Task Map_ShowsThePictureAndArrow_StaffTeleportsToAPickedPoint_AndToCoordinates()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            var map = game.Resolve<MapPanel>();
            Assert.True(Engine.Click("MinimapButton"));
            game.Wait(0.1f);
            // The arrow sits at the player's chunk times 10: (40, 40) is chunk (101, 101).
            Assert.Equal(("map_center", new Vector2(1010, 1010)), (map.Map.Image.texture.name, map.Arrow.anchoredPosition));
            // A double-click puts the circle at the picked point, and teleporting lands at x 60 y
            // 60, chunk (102, 102), which gives the arrow (1020, 1020) by the rule above.
            DoubleClickMap(game, 25, 25);
            Assert.True(map.Circle.gameObject.activeSelf);
            Assert.True(Engine.Click("TeleportButton"));
            game.Wait(0.2f);
            Assert.True(game.Shows("x: 60 y: 60 [102 102]"));

            Assert.True(Engine.Click("MinimapButton"));
            // A bad coordinate is passed over without an error, and the game goes on.
            var errors = Engine.ErrorCount;
            Assert.True(Engine.Type("TeleportX", "abc") && Engine.Click("TeleportToButton") && Engine.ErrorCount == errors);
            // This point is on the south map: afterwards the compass reads South, the position
            // shows y 2450, and the arrow is at (1010, 1970), chunk (101, 197).
            Assert.True(Engine.Type("TeleportX", "40") && Engine.Type("TeleportY", "-2490"));
            Assert.True(Engine.Click("TeleportToButton"));
            game.Wait(0.5f);
            Assert.True(Engine.Click("MapPanel(Clone)/CloseButton"));
            game.Wait(0.1f);
            Assert.True(game.Shows("CompassLabel: South") && game.Shows("x: 40 y: 2450"));
            Assert.True(Engine.Click("MinimapButton"));
            Assert.Equal(("map_south", new Vector2(1010, 1970)), (map.Map.Image.texture.name, map.Arrow.anchoredPosition));
        }

        [Fact]
        public async Task Map_TeleportNeedsStaffRights_ADoubleClick_AndLand()
        {
            await using (var game = await Game.StartAsync())
            {
                game.EnterWorld();
                var map = game.Resolve<MapPanel>();
                Assert.True(Engine.Click("MinimapButton"));
                game.Wait(0.1f);
                // Two single clicks half a second apart don't count as a double click, so no
                // circle appears.
                Assert.True(Engine.PointerClick("Map", new Vector2(25, 25)));
                game.Wait(0.5f);
                Assert.True(Engine.PointerClick("Map", new Vector2(25, 25)));
                Assert.False(map.Circle.gameObject.activeSelf);
                // Chunk (104, 99) holds the lake.
                DoubleClickMap(game, 45, -5);
                Assert.True(map.Circle.gameObject.activeSelf && !game.Shows("[TeleportButton]"));
            }

            // With acclvl 1 in the login reply, the map has no TeleportToPanel, and a double-click
            // neither draws the circle nor offers a teleport.
            await using (var game = await Game.StartAsync(Game.With(Rule("{\"a\":\"auth\",\"login\":\"hero\"}",
                "{\"a\":\"auth\",\"uid\":\"1\",\"info\":{\"sex\":\"m\",\"acclvl\":1,\"rc\":1},\"walk\":[\"60\",\"10\"],\"pos\":[\"0\",\"40\",\"0\",\"40\"]}"))))
            {
                game.EnterWorld();
                var map = game.Resolve<MapPanel>();
                Assert.True(Engine.Click("MinimapButton"));
                game.Wait(0.1f);
                Assert.False(game.Shows("TeleportToPanel"));
                DoubleClickMap(game, 25, 25);
                Assert.False(map.Circle.gameObject.activeSelf || game.Shows("[TeleportButton]"));
            }
        }

        /// <summary>
        /// Two clicks 0.1 s apart at the same map point, sent as the host's clickat command, count
        /// as a double click.
        /// </summary>
        private static void DoubleClickMap(Game game, float x, float y)
        {
            Assert.True(Host.Program.Run($"clickat Map {x} {y}"));
            game.Wait(0.1f);
            Assert.True(Host.Program.Run($"clickat Map {x} {y}"));
        }
    }
}
