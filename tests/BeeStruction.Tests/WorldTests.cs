/*
 * Tests the level map's world events, background music, sound instances, physics bodies and camera
 * clamping against one shared running game. The tests read and change static game state such as
 * the bee hive, tutorial text and current map, so they share the "game" collection, and xUnit runs
 * that collection's tests one at a time. Each test either calls events and managers directly or
 * advances frames through the fixture and then checks what changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using BeeStruction;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace BeeStruction.Tests
{
    /// <summary>
    /// World events, music and the camera on the level map.
    /// </summary>
    [Collection("game")]
    public class WorldTests
    {
        /// <summary>
        /// Shared by every test in the "game" collection; it owns the running game.
        /// </summary>
        private readonly GameFixture game;

        /// <summary>
        /// xUnit builds a new instance for each test, so level1.xml is reloaded before every test.
        /// </summary>
        public WorldTests(GameFixture game)
        {
            this.game = game;
            game.LoadMap("level1.xml");
        }

        /// <summary>
        /// Builds an event from a trigger type, trigger value, trigger string, action type and
        /// action values; the values are copied into a new list.
        /// </summary>
        private static WorldEvent when(int trigger, float value, string name, int action, params string[] values)
        {
            return new WorldEvent { triggerType = trigger, triggerValue = value, triggerString = name, actionType = action, actionValues = new List<string>(values) };
        }

        /// <summary>
        /// Total game time of 166701 ticks (about 16.7 ms) and 16 ms elapsed; tests use it wherever
        /// an ordinary frame is enough.
        /// </summary>
        private static readonly GameTime frame = new GameTime(TimeSpan.FromTicks(166701), TimeSpan.FromMilliseconds(16));

        [Fact]
        public void EachTriggerTypeFiresOnItsCondition()
        {
            // The trigger value is the current bee count, so the event does not fire until one
            // more bee spawns; its text action moves the tutorial to index 1.
            WorldEvent bees = when(Info.EVENT_TRIGGER_NUM_BEES, Game.debugBeeHive.bees.Count, null, Info.EVENT_ACTION_TEXT);
            Assert.False(bees.Update(frame));
            Game.debugBeeHive.spawnBee();
            Assert.True(bees.Update(frame));
            Assert.Equal(1, Game.tutorialText.index);

            // The two updates together reach the 100 ms wait, though the first alone does not;
            // firing moves the tutorial to index 2.
            WorldEvent text = when(Info.EVENT_TRIGGER_MS_SINCE_TEXT, 0, null, Info.EVENT_ACTION_TEXT);
            text.msToTrigger = 100;
            Assert.False(text.Update(GameFixture.Time(0, 50)));
            Assert.True(text.Update(GameFixture.Time(0, 60)));
            Assert.Equal(2, Game.tutorialText.index);

            PhysBody crate = GameFixture.Find("crate").getBody();
            // Both events stay false while the hive is empty and fire once the crate is added; the
            // second matches bodies by the pattern CR.TE.
            WorldEvent bodies = when(Info.EVENT_TRIGGER_HIVE_BODIES, 1, null, Info.EVENT_ACTION_MUSIC_CHANGE, "1");
            WorldEvent holds = when(Info.EVENT_TRIGGER_HIVE_CONTAINS_BODY, 1, "CR.TE", Info.EVENT_ACTION_MUSIC_CHANGE, "1");
            Assert.False(bodies.Update(frame));
            Assert.False(holds.Update(frame));
            Game.debugBeeHive.bodiesInhive.Add(crate);
            Assert.True(bodies.Update(frame));
            Assert.True(holds.Update(frame));

            WorldEvent atLeastTwo = when(Info.EVENT_TRIGGER_WORLD_CONTAINS_BODY, 2, "^farmer$", Info.EVENT_ACTION_MUSIC_CHANGE, "1");
            WorldEvent atMostOne = when(Info.EVENT_TRIGGER_WORLD_CONTAINS_BODY, -1, "^farmer$", Info.EVENT_ACTION_MUSIC_CHANGE, "1");
            WorldEvent none = when(Info.EVENT_TRIGGER_WORLD_CONTAINS_BODY, 0, "^farmer$", Info.EVENT_ACTION_MUSIC_CHANGE, "1");
            // Which of these events fire depends on the GameTime passed as well as on the world:
            // atMostOne is false with frame but true with a total of 1000 ticks.
            Assert.False(atLeastTwo.Update(new GameTime(TimeSpan.FromTicks(1000), TimeSpan.Zero)));
            Assert.False(none.Update(new GameTime(TimeSpan.FromTicks(1000), TimeSpan.Zero)));
            Assert.False(atMostOne.Update(frame));
            Assert.True(atMostOne.Update(new GameTime(TimeSpan.FromTicks(1000), TimeSpan.Zero)));
        }

        [Fact]
        public void EachActionChangesTheWorld()
        {
            // After the action, the view top-left is (-100, -30) and the asserted boundary
            // top-left is 30 times that, (-3000, -900). Min zoom becomes 0.5 and the zoom velocity
            // turns negative.
            when(0, 0, null, Info.EVENT_ACTION_RESCALE, "-100", "-30", "100", "10", "0.5").Trigger();
            Assert.Equal(new Vector2(-100, -30), Game.currentMap.viewTopLeft);
            Assert.Equal(new Vector2(-3000, -900), Game.currentMap.viewBoundary.TopLeft);
            Assert.Equal(0.5f, Game.cameraController.minZoom);
            Assert.True(Game.cameraController.zoomVelocity < 0);

            when(0, 0, null, Info.EVENT_ACTION_MUSIC_CHANGE, "1").Trigger();
            Assert.Equal(1, Game.backgroundMusic.songPlaying);

            // The cow is spawned from "3" and "-15". After one frame its body's X is about 3.
            when(0, 0, null, Info.EVENT_ACTION_SPAWN_ENT, "cow.xml", "3", "-15").Trigger();
            game.Frames(1);
            Ent cow = null;
            // If several ents come from cow.xml, the last one found is kept.
            foreach (Ent e in Game.Ents.Values) if (e.fileName == "cow.xml") cow = e;
            Assert.InRange(cow.getBody().lastPosition.X, 2.9f, 3.1f);

            // inLoadMap is set as soon as the action runs, and the load finishes over later
            // frames, after which startMap's "play" ent exists.
            when(0, 0, null, Info.EVENT_ACTION_LOAD_MAP, "startMap.xml").Trigger();
            Assert.True(Game.inLoadMap);
            game.Until(() => !Game.inLoadMap);
            Assert.NotNull(GameFixture.Find("play"));
        }

        [Fact]
        public void LevelEventsRunOneTextEventAtATime()
        {
            // Level1 holds two text events, and neither has fired after 60 frames.
            Assert.Equal(2, Game.currentMap.textEvents.Count);
            game.Frames(60);
            Assert.Equal(0, Game.tutorialText.index);
            Assert.Equal(2, Game.currentMap.textEvents.Count);
            game.Until(() => Game.currentMap.textEvents.Count == 1);
            Assert.Equal(1, Game.tutorialText.index);
            // The second counts its 10 s from the first, not from the load: 5 s on it still waits.
            game.Frames(300);
            Assert.Single(Game.currentMap.textEvents);
            game.Until(() => Game.currentMap.textEvents.Count == 0);
            Assert.Equal(2, Game.tutorialText.index);
            // Past the last voiced text, and a map saved with no events.
            Game.tutorialText.next();
            Game.tutorialText.next();
            game.Frames(1);
            // A map with no events must update without throwing.
            new Map().Update(frame);
        }

        [Fact]
        public void MusicFadesTowardsTheSongChosen()
        {
            BackgroundMusic music = Game.backgroundMusic;
            music.fades = new List<float> { 0.5f, 0f };
            // One update moves song 0's fade from 0.5 to 0.45 and song 1's from 0 to 0.0001.
            music.setSong(1);
            music.update(frame);
            Assert.Equal(0.45f, music.fades[0], 4);
            Assert.Equal(0.0001f, music.fades[1], 6);
            music.fades = new List<float> { 0.5f, 0.5f };
            // A fade already at 0.5 for the chosen song stays at 0.5.
            music.update(frame);
            Assert.Equal(0.5f, music.fades[1]);
            // With only two fades, song 5 is ignored and song 1 keeps playing; song 0 is accepted.
            music.setSong(5);
            Assert.Equal(1, music.songPlaying);
            music.setSong(0);
            Assert.Equal(0, music.songPlaying);
        }

        [Fact]
        public void SoundsPlayLoopAndStopOnTheirOwnInstances()
        {
            SoundManager sounds = new SoundManager();
            SoundEffect bees = Game.contentManager.Load<SoundEffect>("Sound/Bees");
            SoundEffect splat = Game.contentManager.Load<SoundEffect>("Sound/splat");
            Assert.Equal(SoundState.Playing, sounds.playAt(splat, Vector2.Zero, 0, 1).State);
            // A source far to the right gives a pan of exactly 1.
            Assert.Equal(1, sounds.playAtRandom(splat, new Vector2(100000, 0), 0.1f).Pan);
            // A null sound must not throw.
            sounds.loopAt(null, 0, 1, 0);
            // The looped instance is kept at index 0 with looping on and pitch 0.
            sounds.loop(bees);
            Assert.True(sounds.instancesLooping[0].IsLooped);
            Assert.Equal(0, sounds.instancesLooping[0].Pitch);
            // Stopping silences that same instance rather than removing it from the list.
            sounds.stop(bees);
            Assert.Equal(0, sounds.instancesLooping[0].Volume);
        }

        [Fact]
        public void BodiesAndMaterialsKeepTheirContactsMassFilterAndEmitter()
        {
            PhysBody crate = GameFixture.Find("crate").getBody();
            // Thirty frames let the crate fall onto something, so it has contacts.
            game.Frames(30);
            Assert.NotEmpty(Game.physics.collisionsOf(crate));

            Material wood = new Material { density = 2, friction = 0.5f, soundAsset = "Sound/splat", emitterAsset = "bloodspurt" };
            wood.loadAssets();
            // Each material gets its own emitter instead of the one the content manager caches.
            Assert.NotSame(Game.contentManager.Load<ProjectMercury.Emitters.Emitter>("bloodspurt"), wood.bulletHitEmitter);
            wood.triggerHit(0, -50);
            PhysBody heavy = new PhysBody(null, new Vector2(0, -50), 1, wood);
            float mass = heavy.getBody().GetMass();
            // Turning the body into a sensor must keep its mass.
            heavy.makeSensor(new Vector2(0, -50), 1);
            Assert.Equal(mass, heavy.getBody().GetMass());

            PhysBody sensor = new PhysBody(null, new Vector2(0, -60), 1, 1, true, false, Info.SENSOR_TEAM, Info.getMaskBits(Info.SENSOR_TEAM));
            StringWriter saved = new StringWriter();
            new XmlSerializer(typeof(PhysBody)).Serialize(saved, sensor);
            // The sensor is round-tripped through XmlSerializer, and loadAssets rebuilds its shape
            // with the sensor team's category bits.
            PhysBody loaded = (PhysBody)new XmlSerializer(typeof(PhysBody)).Deserialize(new StringReader(saved.ToString()));
            loaded.loadAssets();
            Assert.Equal(Info.SENSOR_TEAM, loaded.shape.Filter.CategoryBits);
        }

        [Fact]
        public void CameraStaysInsideTheViewBoundary()
        {
            CameraController camera = Game.cameraController;
            Vector2 size = camera.getCamera().screenSize();
            camera.pos = new Vector2(100000, 100000);
            camera.velocity = Vector2.Zero;
            // One update pulls the camera back so that half a screen still fits inside the
            // boundary. For example, X becomes the boundary's right minus half the screen width.
            camera.update(frame);
            FRect view = Game.currentMap.viewBoundary;
            Assert.Equal(view.Right - size.X / 2, camera.pos.X, 3);
            Assert.Equal(view.Bottom - size.Y / 2, camera.pos.Y, 3);
            camera.pos = new Vector2(-100000, -100000);
            // Zoom 9 is clamped to maxZoom, and the clamped value reaches the camera's own Zoom.
            camera.currentZoom = 9;
            camera.update(frame);
            Assert.Equal(view.Left + size.X / 2, camera.pos.X, 3);
            Assert.Equal(view.Top + size.Y / 2, camera.pos.Y, 3);
            Assert.Equal(camera.maxZoom, camera.currentZoom);
            Assert.Equal(camera.maxZoom, camera.getCamera().Zoom.X);
        }
    }
}
