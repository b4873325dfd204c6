/*
 * Checks the game's environment end to end: the connection ping and its loss dialog, the world
 * clock turning the sun, moon, lamps, clouds and stars, the rain windows kept in PlayerPrefs,
 * scene decorations and motion, lightning strikes, and the dev tools that write map data files.
 * Each test starts its own Game and mostly drives it through the settings panel, typing a time
 * into TimeInput to move the clock. Services are reached with game.Resolve and objects with Engine
 * lookups. Waits use game.Until or fixed game.Wait steps of game time. The dev-tools test writes
 * files under Application.dataPath and swaps in a new shipped mountains file, restoring the old
 * one in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NorsaVio.Environment.Map;
using NorsaVio.Environment.Map.Object.Decoration;
using NorsaVio.Environment.Map.Object.Decoration.Mountain.Provider;
using NorsaVio.Environment.Weather;
using NorsaVio.MapUpdateGenerator;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace NorsaVio.Tests
{
    public class EnvironmentTests
    {
        [Fact]
        public async Task ConnectionLost_PingAfter20Seconds_ServerStopShowsTheDialog_QuitEnds()
        {
            await using var game = await Game.StartAsync();
            // The wait is computed from game time, so it ends at 19.9 seconds whatever Time.time
            // is now.
            game.Until(() => game.Server.ClientCount > 0, "the connection");
            game.Wait(19.9f - Time.time);
            Assert.False(game.Sent("\"a\":\"ping\""));
            // Another 0.2 seconds crosses the 20-second mark.
            game.Wait(0.2f);
            game.Until(() => game.Sent("\"a\":\"ping\""), "the ping");
            game.EnterWorld();

            // Stopping the server while in the world brings up the dialog in place of the world
            // UI.
            await game.Server.StopAsync();
            game.Until(() => game.Shows("Connection lost."), "the lost connection dialog");
            Assert.False(game.Shows("[ScanButton]"));
            Assert.True(Engine.Click("Quit"));
            Assert.True(Engine.QuitWasRequested);
        }

        [Fact]
        public async Task Ping_RepeatsWhileAnswered_And30SecondsWithNoAnswerShowConnectionLost()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            // Counts every ping request the server has received so far.
            int Pings() => game.Server.Requests.Count(r => r.Contains("\"a\":\"ping\""));
            game.Until(() => Pings() == 3, "three answered pings", 60);
            // answered is the time the third ping was seen, and all later timing is measured from
            // it.
            var answered = Time.time;
            game.Until(() => Time.time > answered + 5, "five more seconds");
            Assert.False(game.Shows("Connection lost."));

            // An empty scenario leaves every ping unanswered.
            game.Server.SetScenario("[]");
            game.Until(() => game.Shows("Connection lost."), "the lost connection dialog", 60);
            // Precision 0 rounds to whole seconds, so the dialog has to come 30 seconds after the
            // last answered ping.
            Assert.Equal(30, Time.time - answered, 0);
            // Exactly one more ping, unanswered, goes out before the dialog.
            Assert.Equal(4, Pings());
        }

        [Fact]
        public async Task WorldClock_StartsAtTheServersTime_AndTurnsTheSunMoonLampsAndClouds()
        {
            await using var game = await Game.StartAsync();
            Light sun = null;
            // Waits until the sun light exists and the clock has turned it away from the identity
            // rotation.
            game.Until(() => (sun = Engine.Find("sunLight")?.GetComponent<Light>()) && sun.transform.rotation != Quaternion.identity, "the clock");
            // The server's Date header gives its time of day as a fraction of a day, so 06:00 is
            // 0.25.
            var served = (float)(await new HttpClient().GetAsync(game.Server.BaseUrl)).Headers.Date.Value.LocalDateTime.TimeOfDay.TotalDays;
            var moon = Engine.Find("moonLight").GetComponent<Light>();
            // The sun's pitch is that fraction times 360 minus 90: 0.25 gives 0, noon gives 90
            // (checked below) and midnight gives -90.
            Assert.True(Quaternion.Angle(Quaternion.Euler(served * 360 - 90, 0, 0), sun.transform.rotation) < 1);
            // The moon stays opposite the sun, 180 degrees apart to one decimal.
            Assert.Equal(180, Quaternion.Angle(sun.transform.rotation, moon.transform.rotation), 1);

            game.EnterWorld();
            // The castle lamp's light is checked below at noon and at midnight.
            var lamp = game.Resolve<CastlePreparation>().Castle.GetComponentInChildren<LampLight>().GetComponentInChildren<Light>();
            Assert.True(Engine.Click("SettingsButton"));
            Assert.True(Engine.SetToggle("DynamicSkyToggle", true));
            var (clouds, stars) = (Engine.Find("Clouds").transform, Engine.Find("Stars").transform);
            var turned = (clouds.rotation, stars.rotation);
            game.Wait(1);
            // Over one second the clouds turn 0.05 radians and the stars 0.02, about 2.9 and 1.1
            // degrees, compared to one decimal.
            Assert.Equal(0.05f * Mathf.Rad2Deg, Quaternion.Angle(turned.Item1, clouds.rotation), 1);
            Assert.Equal(0.02f * Mathf.Rad2Deg, Quaternion.Angle(turned.Item2, stars.rotation), 1);

            Assert.True(Engine.Type("TimeInput", "2024-06-21 12:00"));
            game.Wait(0.1f);
            Assert.True(Quaternion.Angle(Quaternion.Euler(90, 0, 0), sun.transform.rotation) < 0.1f);
            // At noon the sun is the render sun and the lamp is off; at midnight the moon takes
            // over and the lamp shines at 2.
            Assert.Equal((sun, 0f), (RenderSettings.sun, lamp.intensity));
            Assert.True(Engine.Type("TimeInput", "2024-06-21 00:00"));
            game.Wait(0.1f);
            Assert.Equal(moon, RenderSettings.sun);
            Assert.Equal(2, lamp.intensity, 2);

            // The clock keeps up with the frames' time, in the evening too.
            var progress = 0f;
            // TimeChanged passes the day fraction; times 86400 it gives seconds since midnight,
            // and 18:00 is 64800 of those.
            game.Resolve<NorsaVio.Environment.Weather.TimeDay.TimeOfWorld>().TimeChanged += (p, _) => progress = p;
            Assert.True(Engine.Type("TimeInput", "2024-06-21 18:00"));
            var start = Time.time;
            game.Wait(10);
            // The clock has to move by the game time that elapsed, within 0.1 second.
            Assert.InRange(progress * 86400 - 18 * 3600, Time.time - start - 0.1f, Time.time - start + 0.1f);
        }

        [Fact]
        public async Task Weather_KeepsTodaysRainWindow_RainsInIt_AndRollsOneWindowOnANewDay()
        {
            await using var game = await Game.StartAsync();
            // Today's date with a window from 0 to 0.999 of the day puts nearly all of today
            // inside the rain window.
            PlayerPrefs.SetString("wheatherDate", DateTime.Now.ToString());
            PlayerPrefs.SetFloat("rainStartTime", 0);
            PlayerPrefs.SetFloat("rainEndTime", 0.999f);
            var rain = game.Resolve<WeatherManager>().transform.Find("rainEffect").GetComponent<ParticleSystem>();
            game.Wait(0.1f);
            // Rain builds up: first any emission at all, then above 600 a second later.
            game.Until(() => rain.emission.rateOverTimeMultiplier > 0, "the rain");
            game.Wait(1);
            Assert.True(rain.emission.rateOverTimeMultiplier > 600, "rain falls " + rain.emission.rateOverTimeMultiplier);
            // On the same day the stored window is kept, not rolled again.
            Assert.Equal((0f, 0.999f), (PlayerPrefs.GetFloat("rainStartTime"), PlayerPrefs.GetFloat("rainEndTime")));

            game.EnterWorld();
            Assert.True(Engine.Click("SettingsButton"));
            // Past the window's end the rain fades out over a minute.
            Assert.True(Engine.Type("TimeInput", "23:59"));
            // 61 seconds covers the fade after 23:59, which lies past the window's end: 0.999 of a
            // day is 86313.6 seconds, or 23:58:33.6.
            game.Wait(61);
            Assert.Equal(0, rain.emission.rateOverTimeMultiplier);
            var tomorrow = DateTime.Today.AddDays(1);
            Assert.True(Engine.Type("TimeInput", tomorrow.ToString("yyyy-MM-dd") + " 10:00"));
            game.Wait(0.1f);
            // A new day rolls a fresh window and stores tomorrow's date.
            var window = (PlayerPrefs.GetFloat("rainStartTime"), PlayerPrefs.GetFloat("rainEndTime"));
            Assert.Equal(tomorrow, DateTime.Parse(PlayerPrefs.GetString("wheatherDate")).Date);
            // Either the day has no rain (end 0) or its window is 0.125 of a day, which is three
            // hours.
            Assert.True(window.Item2 == 0 || Math.Abs(window.Item2 - window.Item1 - 0.125f) < 1e-4, window.ToString());
            game.Wait(1);
            // A second later the window is unchanged, so the day is rolled only once.
            Assert.Equal(window, (PlayerPrefs.GetFloat("rainStartTime"), PlayerPrefs.GetFloat("rainEndTime")));
            // About one day in twenty rains (rainProbability 5).
            var rainy = Enumerable.Range(2, 40).Count(d => Engine.Type("TimeInput", tomorrow.AddDays(d).ToString("yyyy-MM-dd") + " 10:00") && PlayerPrefs.GetFloat("rainEndTime") > 0);
            // Forty days, from two to forty-one after tomorrow, are each set by typing their date.
            // At one in twenty about two should rain, and 8 leaves room for chance.
            Assert.InRange(rainy, 0, 8);
        }

        [Fact]
        public async Task SceneDecorations_PlateNotice_OnePlotHouse_RandomSpawns_AndHiddenDetailing()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            var castle = game.Resolve<CastlePreparation>().Castle;

            // Only one PrivateHouse of the castle is active, and its Fence is shown.
            var shown = castle.GetComponentsInChildren<PrivateHouse>(true).Where(h => h.gameObject.activeSelf).ToArray();
            Assert.Single(shown);
            Assert.True(shown[0].transform.Find("Fence").gameObject.activeSelf);
            // A plot of two houses, both shown in its data, keeps one of them.
            var plot = UnityEngine.Object.Instantiate(Engine.PrefabFromJson("{'name':'Plot','components':[{'type':'Plot','fields':{'_houses':[{'ref':'A'},{'ref':'B'}]}}],'children':[{'name':'A','components':[{'type':'PrivateHouse'}]},{'name':'B','components':[{'type':'PrivateHouse'}]}]}".Replace('\'', '"')));
            // The prefab JSON is written with single quotes and turned into double quotes before
            // parsing. After a short wait only one house under the plot is active, since
            // GetComponentsInChildren without true skips inactive objects.
            game.Wait(0.1f);
            Assert.Single(plot.GetComponentsInChildren<PrivateHouse>());
            // The castle's Spawn sits off its origin, within 3 units horizontally; the 1e-4 lower
            // bound rules out staying at zero.
            var kept = castle.GetComponentInChildren<Spawn>().transform.localPosition;
            Assert.InRange(new Vector2(kept.x, kept.z).magnitude, 1e-4f, 3);
            game.Wait(1.5f);
            // The tap at (40, 32) brings up the plate's notice, and the one at (40, 40) hides it
            // again.
            game.TapWorld(40, 32);
            game.Until(() => game.Shows("Village of Oaks"), "the plate's notice");
            game.TapWorld(40, 40);
            game.Until(() => !game.Shows("Village of Oaks"), "the notice hidden after walking away");

            // The scene's bush starts hidden while high poly was never set.
            var bush = Engine.SceneRoots().Single(r => r.name == "GameScene").GetComponentInChildren<DetailingObject>(true).gameObject;
            // The bush is looked up under the GameScene root with inactive children included,
            // since it starts hidden.
            Assert.False(bush.activeSelf);
            Assert.True(Engine.Click("SettingsButton"));
            // The toggle shows and hides the bush at once, with no wait between.
            Assert.True(Engine.SetToggle("HighPolyToggle", true) && bush.activeSelf);
            Assert.True(Engine.SetToggle("HighPolyToggle", false));
            Assert.False(bush.activeSelf);
        }

        [Fact]
        public async Task SceneMotion_TextureScrolls_ObjectTurns_TextFollowsTheAxes()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            var castle = game.Resolve<CastlePreparation>().Castle;
            var water = castle.GetComponentInChildren<MaterialDisplacement>().GetComponent<MeshRenderer>().material;
            var wheel = castle.GetComponentInChildren<RotationConstant>().transform;
            var caption = castle.GetComponentInChildren<TextMover>().transform;
            // The axes drive the caption: Horizontal 1 and Vertical -0.5, scaled by 30, give its
            // (30, -15, 0) per game second.
            Assert.True(Host.Program.Run("axis Horizontal 1") && Host.Program.Run("axis Vertical -0.5"));
            game.Wait(0.1f);
            // Every start value is read in the same frame, so the deltas below share one starting
            // point.
            var (turned, offset, place, start) = (wheel.rotation, water.mainTextureOffset.y, caption.position, Time.time);
            var clock = Stopwatch.StartNew();
            // Real time is measured with a Stopwatch, apart from game time.
            game.Until(() => clock.Elapsed.TotalSeconds > 1, "a second of real time");
            // The texture and the text go by game time, the turn by real time (MyTime).
            var turn = 10 * clock.Elapsed.TotalSeconds;
            // The wheel turns 10 degrees per real second, checked within 1 degree.
            Assert.InRange(Quaternion.Angle(turned, wheel.rotation), turn - 1, turn + 1);
            // The offset moves 2 per game second. Both sides are taken modulo 10, with 10 added
            // first so that a negative difference stays in range.
            Assert.Equal(2 * (Time.time - start) % 10, (water.mainTextureOffset.y - offset + 10) % 10, 2);
            Assert.True(Vector3.Distance(place + new Vector3(30, -15, 0) * (Time.time - start), caption.position) < 0.01f);
        }

        [Fact]
        public async Task Lightning_StrikesAheadOfThePlayer_FiveTimesASecond_AndFades()
        {
            await using var game = await Game.StartAsync();
            game.EnterWorld();
            var zone = game.Resolve<CastlePreparation>().Castle.GetComponentInChildren<NorsaVio.Environment.Weather.Lightning.OrbitLightningZone>().transform;
            var before = Engine.SceneRoots().ToArray();
            var strikes = new HashSet<GameObject>();
            // Sixty waits of 0.03 seconds cover 1.8 seconds of game time. New Lightning(Clone)
            // roots are collected at each step, and the HashSet drops repeats.
            for (var frame = 0; frame < 60; frame++)
            {
                game.Wait(0.03f);
                strikes.UnionWith(Engine.SceneRoots().Where(g => g.name == "Lightning(Clone)").Except(before));
            }
            var player = game.Resolve<NorsaVio.Gameplay.LocalPlayerController>().Position;
            // Ahead means 50 units along the main camera's yaw, and the zone sits there at height
            // 40.
            var ahead = Quaternion.Euler(0, Camera.main.transform.eulerAngles.y, 0) * Vector3.forward * 50;
            Assert.True(Vector3.Distance(new Vector3(player.x + ahead.x, 40, player.z + ahead.z), zone.position) < 0.01f);
            // Five a second over 1.8 seconds is 9, so 8 to 10 strikes are allowed.
            Assert.InRange(strikes.Count, 8, 10);
            // Each strike lies in the zone's footprint, at its height, and is gone after its half-second life.
            Assert.All(strikes.Select(s => zone.InverseTransformPoint(s.transform.position)), p => Assert.True(Mathf.Abs(p.x) <= 0.5f && Mathf.Abs(p.z) <= 0.5f && Mathf.Abs(p.y) < 0.01f));
            // Assert.False uses the Unity object's bool conversion, which is false once the object
            // is destroyed.
            Assert.False(strikes.First());
        }

        [Fact]
        public async Task DevTools_WriteTheMountainsFile_AndPruneItemsUnderADeletedTile()
        {
            // The map update of map 0 deletes the tile at world (-10, 80): cell [99][103] of the item data.
            var dir = Directory.CreateDirectory(Path.Combine(Application.dataPath, "Content/MapData")).FullName;
            // Builds a 100 by 104 jagged array that is null everywhere except cell [99][103],
            // which holds the given entries.
            string Cell(params string[][] entries)
            {
                var cells = new string[100][][][];
                cells[99] = new string[104][][];
                cells[99][103] = entries;
                return JsonConvert.SerializeObject(cells);
            }
            // Four items in that cell, each given as x, z and id: w1, k1, m1 and s1.
            File.WriteAllText(Path.Combine(dir, "items_0.json"), Cell(new[] { "-10", "80", "w1" }, new[] { "-12.5", "82.5", "k1" }, new[] { "-8", "83", "m1" }, new[] { "-13", "80", "s1" }));
            // One mushroom at (-9.5, 79), with no id.
            File.WriteAllText(Path.Combine(dir, "mushrooms.json"), Cell(new[] { "-9.5", "79" }));
            await using var game = await Game.StartAsync();
            // The two dev-tool components are added before the world is entered.
            Assert.True(Host.Program.Run("add MountainsGenerator") && Host.Program.Run("add UpdateMapObjects"));
            game.EnterWorld();
            // Waits for more than 100 tiles around the player.
            game.Until(() => Engine.SceneRoots().Sum(r => r.GetComponentsInChildren<NorsaVio.Environment.Map.Tile>().Length) > 100, "tiles round the player");
            // The scenes are ended before the files are read back.
            Engine.EndScenes();

            var items = JsonConvert.DeserializeObject<string[][][][]>(File.ReadAllText(Path.Combine(dir, "items_0.json")))[99][103];
            // w1 and k1 under the deleted tile are cleared to null, while m1 at (-8, 83) and s1 at
            // (-13, 80) stay.
            Assert.Equal(new[] { null, null, "m1", "s1" }, items.Select(e => e?[2]));
            // The mushroom under the tile is cleared too.
            Assert.Null(JsonConvert.DeserializeObject<string[][][][]>(File.ReadAllText(Path.Combine(dir, "mushrooms.json")))[99][103][0]);
            // mountains.txt holds one line per mountain, with four integers: map, subtype, x and
            // z.
            var mountains = File.ReadAllText(Path.Combine(Application.dataPath, "mountains.txt")).TrimEnd('\n').Split('\n').Select(l => l.Split(' ').Select(int.Parse).ToArray()).ToArray();
            // Every line is on map 0, with a subtype from 0 to 13 and x and z within -2400 to
            // 2400.
            Assert.All(mountains, m => Assert.True(m[0] == 0 && m[1] >= 0 && m[1] < 14 && m[2] >= -2400 && m[2] < 2400 && m[3] >= -2400 && m[3] < 2400));
            var rows = mountains.GroupBy(m => m[3]).ToArray();
            // Rows are the mountains that share a z, and each next row lies 45 to 59 further on.
            Assert.All(rows.Zip(rows.Skip(1)), r => Assert.InRange(r.Second.Key - r.First.Key, 45, 59));
            // Within a row, neighbours are 40 to 59 apart in x.
            Assert.All(rows.SelectMany(r => r.Zip(r.Skip(1))), m => Assert.InRange(m.Second[2] - m.First[2], 40, 59));
            // Deletes the Content folder this test created.
            Directory.Delete(Path.Combine(Application.dataPath, "Content"), true);

            // Put in place of the shipped file, the generated one loads as the game's mountains.
            var shipped = Path.Combine(Application.dataPath, "Resources/mountains.txt");
            var text = File.ReadAllText(shipped);
            // The shipped file's text is kept so the finally block can restore it, and the
            // generated file overwrites it.
            File.Move(Path.Combine(Application.dataPath, "mountains.txt"), shipped, true);
            try
            {
                // The first game is disposed here so that the next one can start.
                await game.DisposeAsync();
                // The auth rule places the player on map 3 at x -50, z 390.
                await using var next = await Game.StartAsync(Game.With("{\"match\":{\"a\":\"auth\"},\"send\":[{\"a\":\"auth\",\"uid\":\"1\",\"info\":{\"sex\":\"m\",\"acclvl\":8,\"rc\":1},\"walk\":[\"60\",\"10\"],\"pos\":[\"3\",\"-50\",\"0\",\"390\"]}]}"));
                // Every line of the generated file is loaded as a mountain.
                Assert.Equal(mountains.Length, next.Resolve<MountainsProvider>().Mountains.Length);
                // On map 3 every generated mountain within 80 of the player is placed, whatever its subtype.
                next.EnterWorld();
                // Distance is measured on the ground plane, taking each mountain's x and z against
                // the player's -50 and 390.
                var near = mountains.Count(m => Vector3.Distance(new Vector3(m[2], 0, m[3]), new Vector3(-50, 0, 390)) < 80);
                // Mountain roots are counted until their number equals that count.
                next.Until(() => Engine.SceneRoots().Count(r => r.GetComponent<NorsaVio.Environment.Map.Object.Decoration.Mountain.Mountain>()) == near, "the mountains round the player");

                // Without the mushrooms file nothing is loaded, and the items file is left as it was.
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(dir).FullName, "items_0.json"), "[]");
                // The mushrooms file went with the deleted Content folder, and items_0.json now
                // holds only [].
                Assert.True(Host.Program.Run("add UpdateMapObjects"));
                next.Wait(0.1f);
                Engine.EndScenes();
                // The file has to still read [] after the scenes end.
                Assert.Equal("[]", File.ReadAllText(Path.Combine(dir, "items_0.json")));
                Directory.Delete(Path.Combine(Application.dataPath, "Content"), true);
            }
            finally
            {
                // Restores the shipped mountains file, also when an assert fails.
                File.WriteAllText(shipped, text);
            }
        }
    }
}
