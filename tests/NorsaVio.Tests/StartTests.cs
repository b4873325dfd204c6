/*
 * Starts the launcher scene twice on one temporary data directory. The 3D toggle switched on in
 * the first run must therefore come back from disk in the second. The first run also checks that
 * Play opens scene 1 with its download dialog. The second checks that Quit requests an exit.
 */
using System.Threading.Tasks;
using UnityEngine.StandIn;
using Xunit;

namespace NorsaVio.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task Launcher_SavesTheBattleView_ANewStartShowsIt_PlayLoadsTheGame_QuitEnds()
        {
            // A new directory per test means that only this test's first run can have saved the
            // view.
            var dataDir = System.IO.Directory.CreateTempSubdirectory("norsavio-test").FullName;
            await using (var game = await Game.StartAsync(scene: 0, dataDir: dataDir))
            {
                Assert.True(game.Shows("[x] Toggle2DMode"));
                Assert.True(Engine.SetToggle("Toggle3DMode", true));
                Assert.True(game.Shows("[ ] Toggle2DMode"));

                Assert.True(Engine.Click("PlayButton"));
                game.Until(() => Engine.ActiveSceneIndex == 1 && game.Shows("Требуется скачать"), "the game scene and its download dialog");
            }

            await using (var game = await Game.StartAsync(scene: 0, dataDir: dataDir))
            {
                Assert.True(game.Shows("[x] Toggle3DMode") && game.Shows("[ ] Toggle2DMode"));
                Assert.True(Engine.Click("QuitButton"));
                Assert.True(Engine.QuitWasRequested);
            }
        }
    }
}
