using System;
using System.IO;
using BeeStruction;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeeStruction.Tests
{
    /// <summary>
    /// One running game for all tests, started as Program.Main starts it. Needs a display (Xvfb)
    /// and ALSOFT_DRIVERS=null where there is no sound device.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public GameFixture()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Program.game = new Game();
            Program.game.RunOneFrame();
        }

        public void Frames(int n)
        {
            for (int i = 0; i < n; i++) Program.game.RunOneFrame();
        }

        /// <summary>
        /// Loads a map through the game's fade and runs frames until it has come back.
        /// </summary>
        public void LoadMap(string map)
        {
            Game.loadMap(map);
            while (Game.inLoadMap) Program.game.RunOneFrame();
            Frames(1);
        }

        public void Dispose()
        {
            Program.game.Dispose();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
