/*
 * Checks that the start map's hive ent is named "hive" and has at least one bee after 90 frames
 * (1.5 s) of the shared game.
 */
using BeeStruction;
using Xunit;

namespace BeeStruction.Tests
{
    [Collection("game")]
    public class StartTests
    {
        private readonly GameFixture game;
        public StartTests(GameFixture game) { this.game = game; }

        [Fact]
        public void StartMapHiveSpawnsBees()
        {
            game.LoadMap("startMap.xml");
            Assert.Equal("hive", Game.debugBeeHive.parent.name);
            game.Frames(90);
            Assert.True(Game.debugBeeHive.bees.Count > 0);
        }
    }
}
