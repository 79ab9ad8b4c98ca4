using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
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
            // One update of 1/60 s per frame even on a slow machine, so frame counts are game time.
            Program.game.MaxElapsedTime = Program.game.TargetElapsedTime;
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
            Game.paused = false;
            Game.loadMap(map);
            Until(() => !Game.inLoadMap);
            Frames(1);
        }

        /// <summary>
        /// Runs frames until the condition holds, for at most 20 seconds of game time.
        /// </summary>
        public void Until(Func<bool> condition)
        {
            for (int i = 0; i < 1200 && !condition(); i++) Program.game.RunOneFrame();
            Assert.True(condition());
        }

        /// <summary>
        /// The first map ent with this name.
        /// </summary>
        public static Ent Find(string name)
        {
            foreach (Ent e in Game.Ents.Values)
                if (e.name == name) return e;
            return null;
        }

        public static GameTime Time(int totalMs, int elapsedMs)
        {
            return new GameTime(TimeSpan.FromMilliseconds(totalMs), TimeSpan.FromMilliseconds(elapsedMs));
        }

        public static void Set(object o, string field, object value)
        {
            o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(o, value);
        }

        public static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Runs a GUI event handler of the game, as the control's event does.
        /// </summary>
        public static void Handler(object o, string method)
        {
            o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { null, null });
        }

        public void Dispose()
        {
            Program.game.Dispose();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
