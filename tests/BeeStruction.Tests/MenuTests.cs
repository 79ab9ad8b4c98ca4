/*
 * Each test drives the single shared game: it first loads a map with GameFixture.LoadMap, then
 * reaches menus and the map editor by reading private Input and MapEditor fields through
 * reflection and running their private event handlers (Handler passes a null sender and null
 * arguments), and checks the game's static state. All classes in the "game" collection share one
 * Game and run one at a time, so each test starts with its own map load. Tests that change shared
 * things, such as the configuration file or the working directory, put them back in finally blocks
 * so that later tests start from the same state.
 */
using System;
using System.IO;
using BeeStruction;
using Microsoft.Xna.Framework;
using TomShane.Neoforce.Controls;
using Xunit;

namespace BeeStruction.Tests
{
    /// <summary>
    /// The pause menu, the start map's targets, the options window and the map editor.
    /// </summary>
    [Collection("game")]
    public class MenuTests
    {
        /// <summary>
        /// xUnit hands every test in the collection this same fixture, and with it the same running
        /// Game.
        /// </summary>
        private readonly GameFixture game;
        public MenuTests(GameFixture game) { this.game = game; }

        [Fact]
        public void PauseMenuResumesAndGoesBackToTheStartMap()
        {
            game.LoadMap("level1.xml");
            Window quit = GameFixture.Get<Window>(Game.input, "quitDialog");
            // The game is paused and the quit dialog is shown directly here, so the resume handler
            // has something to undo.
            Game.paused = true;
            quit.Visible = true;
            GameFixture.Handler(Game.input, "resumeButton_Click");
            Assert.False(Game.paused);
            Assert.False(quit.Visible);
            // menuButton_Click starts a map load at once, which is why inLoadMap is checked before
            // any frame has run.
            GameFixture.Handler(Game.input, "menuButton_Click");
            Assert.True(Game.inLoadMap);
            game.Until(() => !Game.inLoadMap);
            // The "play" target only exists on the start map, so finding it shows that the start
            // map is the one now loaded.
            Assert.NotNull(GameFixture.Find("play"));
        }

        [Fact]
        public void PlayTargetLoadsTheLevelAtTheDarkestPointOfTheFade()
        {
            game.LoadMap("startMap.xml");
            ((Health)GameFixture.Find("play").getSystem(Info.HEALTH)).setHealth(0);
            // After the play target is brought to zero health, a single frame is enough for the
            // game to begin the map load.
            game.Frames(1);
            Assert.True(Game.inLoadMap);
            // The fade starts at full intensity, 1. The loop keeps the lowest BaseIntensity seen
            // before the new map arrives and checks on each frame that level1's cow is not there
            // yet.
            float darkest = 1;
            while (!Game.mapHasLoaded)
            {
                darkest = Math.Min(darkest, Game.loadMapFade.Settings.BaseIntensity);
                Assert.Null(GameFixture.Find("cow"));
                game.Frames(1);
            }
            Assert.True(darkest < 0.1f);
            // On the frame where mapHasLoaded turns true, the fade is still below 0.1, so the
            // level is swapped in while the screen is at its darkest.
            Assert.True(Game.loadMapFade.Settings.BaseIntensity < 0.1f);
            game.Until(() => !Game.inLoadMap);
            Assert.True(Game.loadMapFade.Settings.BaseIntensity > 0.9f);
            Assert.NotNull(GameFixture.Find("cow"));
        }

        [Fact]
        public void OptionsTargetOpensTheOptionsAndIsRespawned()
        {
            game.LoadMap("startMap.xml");
            Ent target = GameFixture.Find("options");
            ((Health)target.getSystem(Info.HEALTH)).setHealth(0);
            // The options target is killed in the same way. After two frames, the options window
            // is open, which pauses the game and disables input.
            game.Frames(2);
            Assert.True(Game.paused);
            Assert.True(Game.input.disabled);
            Ent again = GameFixture.Find("options");
            // A new ent named "options" takes the old one's place. It sits between X 10 and 10.5
            // and has a negative Y velocity.
            Assert.NotSame(target, again);
            Assert.InRange(again.getBody().lastPosition.X, 10, 10.5f);
            Assert.True(again.getBody().lastVelocity.Y < 0);
            // The bloom checkbox is expected to be ticked under the configuration the game starts
            // with.
            Assert.True(GameFixture.Get<CheckBox>(Game.input, "bloom").Checked);
            GameFixture.Handler(Game.input, "optionsWindow_Closed");
            Assert.False(Game.paused);
            Assert.False(Game.input.disabled);
        }

        [Fact]
        public void OptionsApplyWritesTheConfigurationAndAppliesItAtOnce()
        {
            game.LoadMap("startMap.xml");
            // Applying the options rewrites currentconfig.xml, which every later test reads, so
            // the original text is kept here and written back in finally.
            string saved = File.ReadAllText("./Config/currentconfig.xml");
            try
            {
                // popupOptions runs before the fields are changed, because the SpinBox and
                // CheckBox it shows are the ones the apply handler reads.
                Game.input.popupOptions();
                GameFixture.Get<SpinBox>(Game.input, "SFXVolume").Text = "0.5";
                GameFixture.Get<CheckBox>(Game.input, "background").Checked = false;
                GameFixture.Handler(Game.input, "applyChanges_MousePress");
                // The file is read back through the game's own loader to check what was written.
                // The next asserts then check that Info.SFXVOLUME and the scrolling background
                // took the new values at once, without a map reload.
                Configuration written = Game.fileSystem.loadConfiguration("./Config/currentconfig.xml");
                Assert.Equal(0.5f, written.SFXVolume);
                Assert.False(written.scrollingBackgroundOn);
                Assert.Equal(0.5f, Info.SFXVOLUME);
                Assert.False(Game.scrollingBackground.enabled);

                GameFixture.Handler(Game.input, "defaults_MousePress");
                // The defaults handler resets the SFX field to the text "1". Applying it then
                // brings the volume back to 1 and turns the background back on.
                Assert.Equal("1", GameFixture.Get<SpinBox>(Game.input, "SFXVolume").Text);
                GameFixture.Handler(Game.input, "applyChanges_MousePress");
                Assert.Equal(1f, Info.SFXVOLUME);
                Assert.True(Game.scrollingBackground.enabled);
            }
            finally
            {
                File.WriteAllText("./Config/currentconfig.xml", saved);
                // Reloading and running Init on the restored configuration puts the game's
                // settings back. Closing the options window clears the pause and the input lock
                // set by popupOptions.
                Game.config = Game.fileSystem.loadConfiguration("./Config/currentconfig.xml");
                Game.config.Init();
                GameFixture.Handler(Game.input, "optionsWindow_Closed");
            }
        }

        [Fact]
        public void MapEditorWidensTheViewAndPlacesAndRemovesEnts()
        {
            game.LoadMap("startMap.xml");
            // The view is saved here so it can be compared after the editor is switched off again.
            Vector2 topLeft = Game.currentMap.viewTopLeft;
            Game.mapEditor.toggleMapEditor();
            Assert.True(Game.mapEditor.active);
            Assert.True(Game.paused);
            // While the editor is active, the map's view corner moves to (-1000, -1000) and the
            // camera's minimum zoom drops to 0.01.
            Assert.Equal(new Vector2(-1000, -1000), Game.currentMap.viewTopLeft);
            Assert.Equal(0.01f, Game.cameraController.minZoom);

            Game.mapEditor.placeEnt("cow.xml", new Vector2(5, 0));
            // A frame runs before Find looks the cow up in Game.Ents.
            game.Frames(1);
            Ent cow = GameFixture.Find("cow");
            Assert.Equal("cow.xml", cow.fileName);
            // The cow's physics position, converted with Info.toVector2, must equal the placement
            // point (5, 0) exactly.
            Assert.Equal(new Vector2(5, 0), Info.toVector2(cow.getBody().getBody().GetPosition()));
            // A radius of 2 around the same point covers the placed cow, so after one frame no ent
            // named "cow" is left.
            Game.input.removeEntsInRadius(new Vector2(5, 0), 2);
            game.Frames(1);
            Assert.Null(GameFixture.Find("cow"));

            // Switching the editor off unpauses the game and restores both the saved view corner
            // and a minimum zoom of 1.
            Game.mapEditor.toggleMapEditor();
            Assert.False(Game.paused);
            Assert.Equal(topLeft, Game.currentMap.viewTopLeft);
            Assert.Equal(1f, Game.cameraController.minZoom);
        }

        [Fact]
        public void MapEditorSavesTheRunningGameAndLoadsABuiltMap()
        {
            game.LoadMap("startMap.xml");
            Game.mapEditor.placeEnt("cow.xml", new Vector2(5, 0));
            game.Frames(1);
            string cwd = Directory.GetCurrentDirectory();
            // A fresh temporary root is made for each run, with an empty Content folder and a
            // working folder a/b/c three levels below it.
            string root = Path.Combine(Path.GetTempPath(), "beesave" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Content"));
            Directory.CreateDirectory(Path.Combine(root, "a/b/c"));
            try
            {
                // The save runs with the working directory in root/a/b/c, and the test expects the
                // map at root/Content/debugmap.xml, three levels up.
                Directory.SetCurrentDirectory(Path.Combine(root, "a/b/c"));
                Game.mapEditor.toggleMapEditor();
                GameFixture.Handler(Game.mapEditor, "saveButton_Click");
                Game.mapEditor.toggleMapEditor();
            }
            finally
            {
                // The fixture runs the game from AppContext.BaseDirectory, and other tests read
                // ./Config relative to it, so the directory is restored even if the save throws.
                Directory.SetCurrentDirectory(cwd);
            }
            // The saved text goes through loadMapFromSource before the temporary root is deleted.
            // The asserts that follow check that the hive is the first defined ent and that the
            // view corner was kept.
            Map saved = Game.fileSystem.loadMapFromSource(File.ReadAllText(Path.Combine(root, "Content/debugmap.xml")));
            Directory.Delete(root, true);
            Assert.Equal("hive", saved.definedEnts[0].name);
            Assert.Equal(Game.currentMap.viewBottomRight, saved.viewBottomRight);
            saved.Load();
            Game.currentMap = saved;
            // Once the saved map is made current, a waypoint is built on the hive's parent ent and
            // added to that ent. The play target and the cow, near X 5, are then expected back
            // after two frames.
            Game.debugBeeHiveWaypoint = new Waypoint(Game.debugBeeHive.parent, 0, int.MaxValue);
            Game.debugBeeHiveWaypoint.parent.addSystem(Game.debugBeeHiveWaypoint);
            game.Frames(2);
            Assert.NotNull(GameFixture.Find("play"));
            Assert.InRange(GameFixture.Find("cow").getBody().lastPosition.X, 4.5f, 5.5f);
        }

        [Fact]
        public void MapEditorLoadMakesTheLoadedMapCurrent()
        {
            game.LoadMap("level1.xml");
            Game.mapEditor.toggleMapEditor();
            GameFixture.Get<TextBox>(Game.mapEditor, "loadBox").Text = "startMap.xml";
            GameFixture.Handler(Game.mapEditor, "loadButton_Click");
            // While the editor is still active, the map it loads gets the editor's wide view at
            // once.
            Assert.Equal(new Vector2(-1000, -1000), Game.currentMap.viewTopLeft);
            Game.mapEditor.toggleMapEditor();
            // After the editor is switched off, the start map shows its own view corner (-25,
            // -20). The hive waypoint now sits on the new hive's ent.
            Assert.Equal(new Vector2(-25, -20), Game.currentMap.viewTopLeft);
            Assert.Same(Game.debugBeeHive.parent, Game.debugBeeHiveWaypoint.parent);
            // level1's "no cow or farmer left" event must not run on the start map's ents.
            game.Frames(60);
            // Sixty frames, one second of game time, pass without a map load starting, and the
            // play target is still there.
            Assert.False(Game.inLoadMap);
            Assert.NotNull(GameFixture.Find("play"));
        }
    }
}
