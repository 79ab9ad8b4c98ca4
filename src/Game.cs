/*
 * Runs the game loop over shared static state: the entities, physics manager, camera, sound and
 * rendering helpers all live in statics that other code reaches through Game. Update advances the
 * hive sounds, entities, physics, free particle effects and any pending map load, then applies the
 * entity additions and removals queued through addEnt and removeEnt. Draw builds the frame in
 * fixed passes: background, bloom, entity layer 1, the bee count, foreground, entity layer 2, free
 * particles, entity layer 3, input, editor, tutorial text and the load fade. loadMap only arms a
 * timer, and the map is swapped partway through the fade inside Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TomShane.Neoforce.Controls;

namespace BeeStruction
{
    public class Game : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Keyed by Ent.ID, and Dictionary.Add throws on a duplicate key, so each ent may be in the
        /// set only once.
        /// </summary>
        public static Dictionary<int, Ent> Ents = new Dictionary<int, Ent>();//set of all the ents in game
        /// <summary>
        /// The queues exist because Ents is enumerated during Update and Draw, and a Dictionary
        /// that changes while it is enumerated throws, so changes wait until those loops finish.
        /// </summary>
        public static List<Ent> entsForRemoval = new List<Ent>();//used to remove ents at end of update phase of gameloop
        public static List<Ent> entsForAddition = new List<Ent>();//used to add ents at end of update phase of gameloop

        public static List<ParticleEffect> outsideParticleEffects = new List<ParticleEffect>();//particle effects not bound to any ent

        public static QuadTree<Ent> beeTree = new QuadTree<Ent>(new FRect(-50000, -50000, 50000, 50000), 2500);

        public static GraphicsDeviceManager graphics;
        public static SpriteBatch spriteBatch;
        public static ContentManager contentManager;
        public static XNA2dCamera camera;
        public static CameraController cameraController;
        public static PhysicsManager physics;
        public static bool paused;
        public static SoundManager soundManager;
        public static Matrix transform;
        public static Input input;
        public static BloomComponent bloom;
        public static IO fileSystem = new IO();

        /// <summary>
        /// Load state: inLoadMap marks a transition in progress, mapHasLoaded keeps the swap from
        /// happening twice, and loadMapTimer counts milliseconds down from 2000.
        /// </summary>
        public static bool inLoadMap = false;
        public static bool mapHasLoaded = false;
        public static int loadMapTimer = 0;
        public static Configuration config;

        public static Texture2D bee;
        public static BeeHive debugBeeHive;
        public static Waypoint debugBeeHiveWaypoint;

        public static SpriteFont koot;
        public static SpriteFont kootL;

        public static ProjectMercury.Renderers.SpriteBatchRenderer alphaRenderer;
        public static ProjectMercury.Renderers.SpriteBatchRenderer additiveRenderer;

        public static SoundEffect beeLoop;
        public static ScrollingBackground scrollingBackground;
        public static ScrollingBackground scrollingForeground;
        public static Map currentMap;

        public static MapEditor mapEditor;
        public static TutorialText tutorialText;
        public static BloomComponent loadMapFade;
        public static string mapToLoad;
        
        public static BackgroundMusic backgroundMusic;

        public Game()
        {
            // The configuration is read before the graphics manager is built because the preferred
            // back buffer size and the fullscreen flag come from it.
            config = fileSystem.loadConfiguration(".//Config//currentconfig.xml");

            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            contentManager = Content ;

            graphics.PreferredBackBufferHeight = (int)config.screenSize.Y;
            graphics.PreferredBackBufferWidth = (int)config.screenSize.X;
            graphics.IsFullScreen = config.fullscreen;
            IsMouseVisible = true;

            // Two renderers are kept so that ParticleEffect.render can pick additive or alpha
            // blending for each emitter asset.
            alphaRenderer = new ProjectMercury.Renderers.SpriteBatchRenderer();
            alphaRenderer.GraphicsDeviceService = graphics;

            additiveRenderer = new ProjectMercury.Renderers.SpriteBatchRenderer();
            additiveRenderer.GraphicsDeviceService = graphics;
            
        }

        /// <summary>
        /// Only schedules the change: Update loads mapToLoad once the timer drops below 1000,
        /// halfway through the 2000 ms fade.
        /// </summary>
        public static void loadMap(string map)
        {
            inLoadMap = true;
            mapHasLoaded = false;
            mapToLoad = map;
            loadMapTimer = 2000;
        }

        protected override void Initialize()
        {
            base.Initialize();

        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            camera = new XNA2dCamera(Info.SCREENX / 2, Info.SCREENY / 2, Info.SCREENX, Info.SCREENY, this);
            camera.Zoom = new Vector2(1, 1);
            cameraController = new CameraController(camera, .15f, Vector2.Zero);
            physics = new PhysicsManager(new Vector2(50000, 50000));
            soundManager = new SoundManager();
            soundManager.loopMusic(Content.Load<Song>("Sound/Tranquile Background"));
            beeLoop = Content.Load<SoundEffect>("Sound/Bees3");
            koot = Content.Load<SpriteFont>("Kootenay");
            kootL = Content.Load<SpriteFont>("KootenayL");
            bee = contentManager.Load<Texture2D>("bee");
            input = new Input();

            //create backgrounds
            List<Sprite> layers = new List<Sprite>();
            Sprite firstLayer = new Sprite(Content.Load<Texture2D>("countryside1"));
            layers.Add(firstLayer);
            firstLayer.layer = 1;
            firstLayer.setScale(1/1.05f);

            List<float> zooms = new List<float>();
            zooms.Add(1.05f);

            scrollingForeground = new ScrollingBackground(layers, zooms);

            // The waypoint set up next reads debugBeeHive, so it must already be set by the time
            // map.Load returns.
            Map map = fileSystem.loadMap("startMap.xml");
            map.Load();
            currentMap = map;

            debugBeeHiveWaypoint = new Waypoint(debugBeeHive.parent,0,int.MaxValue);
            debugBeeHiveWaypoint.parent.addSystem(debugBeeHiveWaypoint);

            alphaRenderer.LoadContent(contentManager);
            additiveRenderer.LoadContent(contentManager);

            Manager manager = new Manager(this, graphics, "Default");
            manager.Initialize();
            mapEditor = new MapEditor(manager, Game.fileSystem);
            
            // set screen to be off so when we go to fullscreen it doesnt crash
            graphics.PreferredBackBufferHeight = Info.SCREENY + 1;
            graphics.PreferredBackBufferWidth = Info.SCREENX + 1;
            graphics.ApplyChanges();

            graphics.PreferredBackBufferHeight = Info.SCREENY;
            graphics.PreferredBackBufferWidth = Info.SCREENX;
            graphics.ApplyChanges();

            // bloom and loadMapFade start from the same preset, and Update replaces loadMapFade's
            // settings on every frame of a map load.
            BloomSettings defaultSettings = BloomSettings.PresetSettings[0];

            bloom = new BloomComponent(this);
            bloom.Settings = defaultSettings;

            loadMapFade = new BloomComponent(this);
            loadMapFade.Settings = defaultSettings;

            bloom.Initialize();
            loadMapFade.Initialize();

            // config.Init comes last because it toggles bloom and the backgrounds, which must
            // already exist to be affected.
            config.Init();
        }

        public void addOutsideEmitter(ParticleEffect e)
        {
            outsideParticleEffects.Add(e);
        }

        /// <summary>
        /// Builds small random physics boxes from a large one but does not add them to the game, so
        /// the caller must pass each one to addEnt. The loop runs while i is below twice the
        /// shape's sweep radius: a radius of 3.2 gives i from 0 to 6, which is seven boxes.
        /// </summary>
        public List<Ent> generateBabyBoxes(Ent bigBox)
        {
            List<Ent> things = new List<Ent>();
            for (int i=0;i<bigBox.getBody().getBody().GetShapeList().GetSweepRadius()*2;i++)
            {
                // The half-width falls in [0.05, sweepRadius/2 + 0.05); for a sweep radius of 3.2
                // that is 0.05 to 1.65. The mass and inertia below scale linearly with it.
                float radius = (float)Info.generator.NextDouble() * bigBox.getBody().getBody().GetShapeList().GetSweepRadius() / 2 + .05f;
                Ent tny = new Ent();
                Box2DX.Dynamics.BodyDef boxBody = new Box2DX.Dynamics.BodyDef(); Box2DX.Collision.PolygonDef boxShape = new Box2DX.Collision.PolygonDef();
                boxShape.SetAsBox(radius, radius);
                boxShape.Friction = .5f;
                boxShape.Density = 1;              
                
                Box2DX.Collision.MassData boxMass;
                boxMass = new Box2DX.Collision.MassData();
                boxMass.Mass = 10 * radius;
                boxMass.I = 25 * radius;

                PhysBody box = new PhysBody(tny, boxBody, boxMass, boxShape, false);
                box.setAssets();
                tny.addSystem(box);
                Sprite smallSprite;

                // Next(4) returns 0 to 3, so one box in four gets the head texture and the rest
                // get a leg.
                if (Info.generator.Next(4) == 1)
                {
                    smallSprite = new Sprite(Content.Load<Texture2D>("cowHead"));
                    smallSprite.textureAssetName = "cowHead";
                }
                else
                {
                    smallSprite = new Sprite(Content.Load<Texture2D>("cowleg"));
                    smallSprite.textureAssetName = "cowleg";
                }
                
                smallSprite.parent = tny;
                smallSprite.setScale(.5f * radius);
                smallSprite.setTint(new Color((float)Info.generator.NextDouble(), 
                    (float)Info.generator.NextDouble(), (float)Info.generator.NextDouble()));
                smallSprite.setTint(Color.White);
                smallSprite.setLayer(0);
                smallSprite.rotatesWithParent = true;
                smallSprite.simpleRotation = false;
                tny.addSystem(smallSprite);
                Team smallBoxTeam = new Team(tny, 1);
                tny.addSystem(smallBoxTeam);
                Carryable smallBoxCarryCompnent = new Carryable(tny);
                tny.addSystem(smallBoxCarryCompnent);

                things.Add(tny);
                List<string> particleEmitters = new List<string>();
                particleEmitters.Add("bloodspurt");
                // The blood effect is started with the default 5000 ms budget, so it sprays from
                // the box's body for about five seconds of updates.
                ParticleEffect tnyp = new ParticleEffect(tny, particleEmitters);
                tnyp.start();
                tny.addSystem(tnyp);


            }
            return things;
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // i counts the hive bees visited. Only the first three in key order get a sound: i
            // values 1, 2 and 3 choose Bees3, Bees and Bees2.
            int i = 0;
            if (backgroundMusic != null) backgroundMusic.update(gameTime);
            if (!paused)
            {

                if(debugBeeHive != null){//play cool bee sounds!
                    foreach (int key in debugBeeHive.bees.Keys)
                    {
                        Ent beeEnt = debugBeeHive.bees[key];
                        i++;
                        if (i > 3)
                        {
                            break;
                        }
                        // The third argument grows with hive size: 6500 bees give 6500 / 65000 =
                        // 0.1.
                        if (i % 3 == 0)
                            soundManager.loopAt(Content.Load<SoundEffect>("Sound/Bees2"), 0, debugBeeHive.bees.Count() / 65000f,
                                beeEnt.getBody().lastPosition);
                        else if (i % 3 == 2)
                            soundManager.loopAt(Content.Load<SoundEffect>("Sound/Bees"), 0, debugBeeHive.bees.Count() / 65000f,
                                beeEnt.getBody().lastPosition);
                        else
                            soundManager.loopAt(Content.Load<SoundEffect>("Sound/Bees3"), 0, debugBeeHive.bees.Count() / 65000f,
                                beeEnt.getBody().lastPosition);
                    }
                }
                mapEditor.update();
                bloom.Update(gameTime);
                // Ents must not change during this loop, so ents created now go through addEnt and
                // join after it.
                foreach (int key in Ents.Keys)
                {
                    Ents[key].update(gameTime);
                }

                physics.update(gameTime);

                foreach (ParticleEffect particle in outsideParticleEffects)
                {
                    particle.update(gameTime);
                }

                if (inLoadMap)
                {
                    if (loadMapTimer > 0)
                    {
                        // The timer starts at 2000 and drops by each frame's milliseconds. The
                        // first frame below 1000 swaps the map, and mapHasLoaded keeps later
                        // frames from loading it again.
                        loadMapTimer -= gameTime.ElapsedGameTime.Milliseconds;


                        if (loadMapTimer < 1000 && !mapHasLoaded)
                        {
                            foreach (SoundEffect song in backgroundMusic.getLoops())
                            {
                                soundManager.stop(song);
                            }

                            Map map = fileSystem.loadMap(mapToLoad);
                            map.Load();
                            currentMap = map;
                            mapHasLoaded = true;
                            // Without a hive this returns early. That skips the rest of this
                            // Update, including the pending ent additions and removals and
                            // base.Update, which the next frame runs.
                            if (debugBeeHive == null) return;
                            debugBeeHiveWaypoint = new Waypoint(debugBeeHive.parent, 0, int.MaxValue);
                            debugBeeHiveWaypoint.parent.addSystem(debugBeeHiveWaypoint);
                            Waypoint.clearWaypoints();
                            cameraController.pos = new Vector2(0, 0);
                            cameraController.currentZoom = 1;
                            cameraController.minZoom = 1;
                        }
                        // The fade value is |timer - 1000| / 1000: it is 1 at 2000 ms, 0 at the
                        // 1000 ms swap point, and back toward 1 as the timer nears 0, so the swap
                        // happens at the fade's extreme.
                        loadMapFade.Settings = new BloomSettings("Fade", 0, 0, 0, (float)Math.Abs((loadMapTimer - 1000)) / 1000, 0 , 1);
                    }
                    else
                    {
                        // The transition ends on the frame after the timer reaches zero, and this
                        // also stops Draw from showing the fade.
                        inLoadMap = false;
                    }
                }
            }

            // This runs whether or not the game is paused, so ents queued while paused still join
            // and leave. Each new ent gets one update before its first draw.
            foreach(Ent e in entsForAddition)
            {
                if(e != null)
                {
                    // Dictionary.Add throws if an ent with this ID is already present.
                    Ents.Add(e.ID, e);
                    e.update(gameTime);
                }
            }

            foreach (Ent e in entsForRemoval)
            {
                // Removing an ID that is not present does nothing, so queuing the same ent twice
                // for removal does no harm.
                Ents.Remove(e.ID);
            }

            // Clearing both queues after applying them keeps any ent from being added or removed
            // again on later frames.
            entsForAddition.Clear();
            entsForRemoval.Clear();

            currentMap.Update(gameTime);

            // The matrix is taken before cameraController.update, so any camera change made there
            // reaches Draw on the next frame.
            transform = camera.ViewTransformationMatrix();
            input.update(gameTime);
            cameraController.update(gameTime);

            if (scrollingBackground != null) scrollingBackground.update(gameTime);
            if (scrollingForeground != null) scrollingForeground.update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Queues the ent rather than adding it, because Ents may be under enumeration; it joins at
        /// the end of the current Update.
        /// </summary>
        public static void addEnt(Ent e)
        {
            entsForAddition.Add(e);
        }

        /// <summary>
        /// The ent is still updated and drawn until the queue is applied at the end of Update.
        /// </summary>
        public static void removeEnt(Ent e)
        {
            entsForRemoval.Add(e);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Info.BACKGROUND);

            if (scrollingBackground != null) scrollingBackground.render(gameTime);
            bloom.Draw(gameTime);
            // FrontToBack sorting with the camera transform: each ent draws its layer-1 parts in
            // world space, ordered by layer depth.
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, null, null, null, null, transform);

            foreach (int key in Ents.Keys)
            {
                Ents[key].render(gameTime, 1);
            }
            
            spriteBatch.End();
            // A second batch with no transform draws the bee count in screen space at the top
            // left.
            spriteBatch.Begin();
            if (debugBeeHive != null) spriteBatch.DrawString(Game.koot, "BEES: " + debugBeeHive.bees.Count(), new Vector2(10, 10), Color.White, 0, new Vector2(),
                    .5f, SpriteEffects.None, 1);
            spriteBatch.End();

            // The foreground is drawn after the first entity pass, so it covers layer 1 but sits
            // under layers 2 and 3.
            if (scrollingForeground != null)
            {
                scrollingForeground.render(gameTime);
            }


            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, null, null, null, null, transform);
            foreach (int key in Ents.Keys)
            {
                Ents[key].render(gameTime, 2);
            }

            spriteBatch.End();
            // The free particle effects and the layer-3 pass run between batches, not inside a
            // Begin/End pair.
            foreach (ParticleEffect particle in outsideParticleEffects)
            {
                particle.render(gameTime);
            }
            foreach (int key in Ents.Keys)
            {
                Ents[key].render(gameTime, 3);
            }
            spriteBatch.Begin();
            input.render(gameTime);
            spriteBatch.End();
            // base.Draw runs the registered drawable components. The editor and tutorial text come
            // after it, so they draw on top.
            base.Draw(gameTime);
            mapEditor.render();
            if (tutorialText != null)
            {
                spriteBatch.Begin();
                tutorialText.render(gameTime);
                spriteBatch.End();
            }
            // The load fade is drawn last, so it covers the whole frame while a map transition
            // runs.
            if (inLoadMap) loadMapFade.Draw(gameTime);
        }

        public static PhysicsManager getPhysics()
        {
            return physics;
        }
    }
}
