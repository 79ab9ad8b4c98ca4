using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;
using BeeStruction;

namespace BeeStruction
{
    /// <summary>
    /// Makes an entity run back to the hive spawn point while it is attacked, then wander again
    /// once no attack has come for fleeTime seconds.
    /// </summary>
    [Serializable()]
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "Flee")]
    public class Flee : system {

        [XmlIgnore]
        public Ent parent;
        public bool fleeOnAttack;

        [XmlIgnore]
        public float fleeTimer;
        [XmlIgnore]
        public int fleeTime;

        public int fleeIfHealthUnder;
        public bool fleeing;

        public Flee() {
            init();
        }

        private void init() {
            fleeOnAttack = false;
            fleeIfHealthUnder = 0;
            fleeTimer = 0f;
            fleeTime = 4;
            fleeing = false;
        }
        /// <summary>
        /// Each constructor calls init() first so that any field it does not set keeps its default.
        /// </summary>
        public Flee (bool onAttack) {
            init();
            this.fleeOnAttack = onAttack;
        }

        public Flee(int healthLimit) {
            init();
            this.fleeIfHealthUnder = healthLimit;
        }

        public Flee(bool onAttack, int healthLimit) {
            init();
            this.fleeOnAttack = onAttack;
            this.fleeIfHealthUnder = healthLimit;
        }

        public void underAttack(){
            // The timer is reset on every hit, even while already fleeing, so repeated attacks
            // keep the entity fleeing longer.
            fleeTimer = fleeTime;
            if (!fleeing) {
                // fleeOnAttack takes precedence; the health check is only reached when it is
                // false.
                if (fleeOnAttack) {
                    Ai ai = (Ai)parent.getSystem(Info.AISYSTEM);
                    ai.flee(Game.debugBeeHive.spawnPos);
                    fleeing = true;
                    if (parent.hasSys(Info.ANIMATION_SYSTEM)) {
                        AnimationSystem animSys = (AnimationSystem)parent.getSystem(Info.ANIMATION_SYSTEM);
                        if (animSys.hasAnimation[Info.ANIMATION_FLEE]) animSys.setAnimation(Info.ANIMATION_FLEE);
                    }
                }
                else {
                    // A limit of 0 turns the health check off. Fleeing starts only when health is
                    // strictly below the limit.
                    if (fleeIfHealthUnder != 0) {
                        Health health = (Health)parent.getSystem(Info.HEALTH);
                        if (health.getHealth() < fleeIfHealthUnder) {
                            Ai ai = (Ai)parent.getSystem(Info.AISYSTEM);
                            ai.flee(Game.debugBeeHive.spawnPos);
                            fleeing = true;
                            if (parent.hasSys(Info.ANIMATION_SYSTEM)) {
                                AnimationSystem animSys = (AnimationSystem)parent.getSystem(Info.ANIMATION_SYSTEM);
                                if (animSys.hasAnimation[Info.ANIMATION_FLEE]) animSys.setAnimation(Info.ANIMATION_FLEE);
                            }
                        }
                    }
                }
            }
        }


        public void loadAssets() {
        }

        public void update(GameTime delta) {
            // Converts milliseconds to seconds: a 16 ms frame subtracts 0.016. The timer keeps
            // counting down and goes negative while not fleeing; underAttack sets it back before
            // it matters.
            fleeTimer -= delta.ElapsedGameTime.Milliseconds / 1000f;
            // Stops fleeing only once, on the first update after the timer passes zero.
            if (fleeing && fleeTimer < 0) {
                fleeing = false;
                Ai ai = (Ai)parent.getSystem(Info.AISYSTEM);
                ai.wander();
            }
        }

        public void render(GameTime delta) {

        }

        public int getType() {
            return Info.FLEE;
        }

        public Ent getParent() {
            return parent;
        }

        public void setParent(Ent parent) {
            this.parent = parent;
        }
    }

    /// <summary>
    /// Runs an action chosen by type when triggered: load a map from file, quit, or open the
    /// options.
    /// </summary>
    [Serializable()]
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "DeathTrigger")]
    public class DeathTrigger : system {
        [XmlIgnore]
        public Ent parent;
        public int type;
        public string file;

        public DeathTrigger() {
        }

        public void loadAssets() {

        }

        public void update(GameTime delta) {
 
        }

        public void trigger() {
            System.Console.Out.WriteLine("Triggered\n");
            if (type == Info.DEATH_LOAD_MAP) {
                Game.loadMap(file);
                Game.mapToLoad = file;
            }
            else if (type == Info.DEATH_QUIT) {
                Program.game.Exit();
            }
            else if (type == Info.DEATH_OPTIONS) {
                Game.input.popupOptions();
                Vector2 pos = new Vector2(10, -10);
                Ent ent = Game.fileSystem.loadEnt("options.xml", pos);
                // The options entity is loaded at (10, -10) and its body is initialised at that
                // same point.
                ent.getBody().init(pos, new Vector2(10, -10));
                // Keeping fileName set means an EntDefinition built from this entity stores only
                // the file path and reloads it, instead of copying its systems.
                ent.fileName = "options.xml";
                Game.addEnt(ent);
            }
        }

        public void render(GameTime delta) {
        }

        public int getType() {
            return Info.DEATH_TRIGGER;
        }

        public Ent getParent() {
            return parent;
        }

        public void setParent(Ent parent) {
            this.parent = parent;
        }
    }

    public class SoundManager {

        public List<SoundEffect> soundsLooping = new List<SoundEffect>();
        public List<SoundEffectInstance> instancesLooping = new List<SoundEffectInstance>();

        public SoundManager() {
            
        }

        public void loopMusic(Song m) {
            MediaPlayer.Volume = Game.config.SFXVolume;
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Play(m);
        }

        public void stopMusic() {
            MediaPlayer.Stop();
        }

        /// <summary>
        /// Volume falls off as 1 / (d² + 0.5), where d is the distance to the camera centre in
        /// world units. At d = 0 the base is 2; at d = 1 it is about 0.67. It is then scaled by
        /// zoom and capped at Info.SFXVOLUME.
        /// </summary>
        public SoundEffectInstance playAt(SoundEffect fx, Vector2 pos, float pitch, float volumeModifier) {
            Vector2 relVec = Vector2.Subtract(pos, Info.ScreenToWorld(new Vector2(Game.camera.Position.X, Game.camera.Position.Y)));
            float rad = relVec.LengthSquared();
            float volume = 1.0f / (rad + 0.5f);
            volume *= Info.soundModifier;

            volume *= Game.camera.Zoom.X / Info.ZOOMSOUNDFALLOFF;
            volume *= volumeModifier;

            if (volume > Info.SFXVOLUME)
            {
                volume = Info.SFXVOLUME;
            }

            if (volume < 0) volume = 0;

            if (pitch > 1) pitch = 1;
            if (pitch < -1) pitch = -1;

            // Pan grows with horizontal offset. An offset of panModifier or more is fully left or
            // fully right.
            float pan = relVec.X / Info.panModifier;

            if (pan > 1) pan = 1;
            if (pan < -1) pan = -1;

            SoundEffectInstance fxI = fx.CreateInstance();
            fxI.Pitch = pitch;
            fxI.Volume = volume;
            fxI.IsLooped = false;
            fxI.Pan = pan;
            fxI.Play();

            return fxI;
        }

        

        /// <summary>
        /// Returns null when fx is null or the sound lies at least panModifier away sideways; such
        /// sounds are not played at all. Only the first case needs no camera.
        /// </summary>
        public SoundEffectInstance playAtRandom(SoundEffect fx, Vector2 pos, float pitchModifier, bool looped) {
            if (fx != null) {
                Vector2 relVec = Vector2.Subtract(pos, Info.ScreenToWorld(new Vector2(Game.camera.Position.X, Game.camera.Position.Y)));
                float rad = relVec.LengthSquared();
                float volume = 1.0f / (rad + 0.5f);
                volume *= Info.soundModifier;

                volume *= Game.camera.Zoom.X / Info.ZOOMSOUNDFALLOFF;

                if (volume > 1) {
                    volume = 1;
                }

                float pan = relVec.X / Info.panModifier;
                // The NaN test covers 0 / 0 when both the offset and panModifier are zero.
                if (!Single.IsNaN(pan) && pan < 1 && pan > -1) {
                    SoundEffectInstance fxI = fx.CreateInstance();
                    // With r in [0, 1), pitch lies in [0.25 - m, 0.25). For example, m = 0.5 gives
                    // -0.25 up to just under 0.25.
                    fxI.Pitch = 0.25f + (float)Info.generator.NextDouble() * pitchModifier - (pitchModifier);
                    fxI.Volume = volume;
                    fxI.IsLooped = looped;
                    fxI.Pan = pan;
                    fxI.Play();
                    return fxI;
                }
            }
            return null;
        }

        public SoundEffectInstance playAtRandom(SoundEffect fx, Vector2 pos, float pitchModifier) {
            if (fx != null) {
                Vector2 relVec = Vector2.Subtract(pos, Info.ScreenToWorld(new Vector2(Game.camera.Position.X, Game.camera.Position.Y)));
                float rad = relVec.LengthSquared();
                float volume = 1.0f / (rad + 0.5f);
                volume *= Info.soundModifier;

                volume *= Game.camera.Zoom.X / Info.ZOOMSOUNDFALLOFF;

                if (volume > Info.SFXVOLUME) {
                    volume = Info.SFXVOLUME;
                }

                if (volume < 0) {
                    volume = 0;
                }

                float pan = relVec.X / Info.panModifier;
                if (pan > 1) pan = 1;
                if (pan < -1) pan = -1;

                SoundEffectInstance fxI = fx.CreateInstance();
                fxI.Pitch = 0.25f + (float)Info.generator.NextDouble() * pitchModifier - (pitchModifier);
                fxI.Volume = volume;
                fxI.IsLooped = false;
                fxI.Pan = pan;
                fxI.Play();
                return fxI;
            }
            return null;
        }

        public void play(SoundEffect fx) {
            fx.Play();
        }

        public void playVoice(SoundEffect fx) {
            play(fx, 1.0f * Info.VOICEVOLUME);
        }

        public void play(SoundEffect fx, float volume) {
            fx.Play(volume, 0, 0);
        }

        public void loop(SoundEffect fx) {
            loopAt(fx, 0, 1.0f, 0);
        }

        /// <summary>
        /// Silences the loop instead of stopping it. The instance stays in the list, so a later
        /// loopAt with the same effect retunes it rather than starting another one.
        /// </summary>
        public void stop(SoundEffect fx) {
            if (soundsLooping.Contains(fx)) {
                // soundsLooping and instancesLooping are looked up by matching index, so entries
                // must be added to both together and never removed from one alone.
                instancesLooping.ElementAt(soundsLooping.IndexOf(fx)).Volume = 0;
            }
        }

        /// <summary>
        /// The first call for an effect starts a looped instance; later calls only update its pan,
        /// pitch and volume.
        /// </summary>
        public void loopAt(SoundEffect fx, float pitchModifier, float volume, float pan) {
            if (!soundsLooping.Contains(fx)) {
                if (fx != null) {
                    if (volume > Info.SFXVOLUME) {
                        volume = Info.SFXVOLUME;
                    }

                    if (volume < 0) {
                        volume = 0;
                    }

                    if (pan > 1) pan = 1;
                    if (pan < -1) pan = -1;

                    SoundEffectInstance fxI = fx.CreateInstance();
                    fxI.Pitch = pitchModifier;
                    fxI.Volume = volume;
                    fxI.IsLooped = true;
                    fxI.Pan = pan;
                    fxI.Play();
                    soundsLooping.Add(fx);
                    instancesLooping.Add(fxI);
                }

            }
            else {
                SoundEffectInstance fxI = instancesLooping.ElementAt(soundsLooping.IndexOf(fx));
                if (volume > 1) {
                    volume = 1;
                }

                if (volume < 0) {
                    volume = 0;
                }

                if (pan > 1) pan = 1;
                if (pan < -1) pan = -1;

                fxI.Pan = pan;
                fxI.Pitch = pitchModifier;
                fxI.Volume = volume;
            }
        }

        /// <summary>
        /// Like the fixed-pan overload, but volume and pan are derived from pos relative to the
        /// camera.
        /// </summary>
        public void loopAt(SoundEffect fx, float pitchModifier, float volumeModifier, Vector2 pos) {
            if (!soundsLooping.Contains(fx)) {
                if (fx != null) {
                    Vector2 relVec = Vector2.Subtract(pos, Info.ScreenToWorld(new Vector2(Game.camera.Position.X, Game.camera.Position.Y)));
                    // This falloff is gentler than playAt's. Volume is 1 / (d²/30 + 0.05): 20 at d
                    // = 0 and about 0.95 at d ≈ 5.5, before the modifiers and the cap at 1.
                    float rad = relVec.LengthSquared()/30f;
                    float volume = 1.0f / (rad + 0.05f);
                    volume *= Info.soundModifier;

                    volume *= Game.camera.Zoom.X / Info.ZOOMSOUNDFALLOFF;

                    volume *= Info.SFXVOLUME;
                    // volumeModifier is a percentage; 100 leaves the volume unchanged.
                    volume *= volumeModifier / 100f;
                    if (volume > 1) {
                        volume = 1;
                    }

                    if (volume < 0) {
                        volume = 0;
                    }

                    float pan = relVec.X / Info.panModifier;
                    if (pan > 1) pan = 1;
                    if (pan < -1) pan = -1;

                    SoundEffectInstance fxI = fx.CreateInstance();
                    fxI.Pitch = pitchModifier;
                    fxI.Volume = volume;
                    fxI.IsLooped = true;
                    fxI.Pan = pan;
                    fxI.Play();
                    soundsLooping.Add(fx);
                    instancesLooping.Add(fxI);
                }

            }
            else {
                SoundEffectInstance fxI = instancesLooping.ElementAt(soundsLooping.IndexOf(fx));

                Vector2 relVec = Vector2.Subtract(pos, Info.ScreenToWorld(new Vector2(Game.camera.Position.X, Game.camera.Position.Y)));
                float rad = relVec.LengthSquared() / 30f;
                float volume = 1.0f / (rad + 0.05f);
                volume *= Info.soundModifier;

                volume *= Game.camera.Zoom.X / Info.ZOOMSOUNDFALLOFF;

                volume *= Info.SFXVOLUME;
                volume *= volumeModifier / 100f;
                if (volume > 1) {
                    volume = 1;
                }

                if (volume < 0) {
                    volume = 0;
                }

                float pan = relVec.X / Info.panModifier;
                if (pan > 1) pan = 1;
                if (pan < -1) pan = -1;

                fxI.Pan = pan;
                fxI.Pitch = pitchModifier;
                fxI.Volume = volume;
            }
        }
    }

    /// <summary>
    /// An XML-serialisable template for an entity. It holds either a file path to reload or the
    /// entity's individual systems.
    /// </summary>
    [Serializable()]
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "EntDefinition")]
    public class EntDefinition {

        //ENTS
        public Mechafarmer mechafarm;
        public Ai aiSystem;
        public Animation animation;
        public EntReleaser entReleaser;
        public Material material;
        public PhysBody physBody;
        public Sprite sprite;
        public Attack attack;
        public BeeHive beeHive;
        public Carryable carryable;
        public Flammable flammable;
        public Flee flee;
        public Health health;
        public ParticleEffect particleEffect;
        public Team team;
        public AnimationSystem animationSystem;
        public DeathTrigger deathTrigger;
        public Voice voice;

        public string name;
        public Vector2 spawnLocation;

        public string filePath = "";
        public bool loadedFromFile = false;

        [XmlIgnore]
        private List<system> stuff = new List<system>();

        public EntDefinition() {

        }

        public EntDefinition(Ent e, string filepath, bool loadedFromFile, Vector2 spawnLocation) {
            filePath = filepath;
            this.loadedFromFile = loadedFromFile;
            this.spawnLocation = spawnLocation;

            // A named source file overrides the filepath argument. The systems are then left null,
            // and makeEnt loads from the file.
            if (!e.fileName.Equals("")) {
                filePath = e.fileName;
                this.loadedFromFile = true;
            }

            if (e.fileName.Equals("")) {
                mechafarm = (Mechafarmer)e.getSystem(Info.MECHAFARMER);
                aiSystem = (Ai)e.getSystem(Info.AISYSTEM);
                animation = (Animation)e.getSystem(Info.ANIMATION);
                animationSystem = (AnimationSystem)e.getSystem(Info.ANIMATION_SYSTEM);
                deathTrigger = (DeathTrigger)e.getSystem(Info.DEATH_TRIGGER);
                entReleaser = (EntReleaser)e.getSystem(Info.ENTRELEASER);
                material = (Material)e.getSystem(Info.MATERIAL);
                physBody = (PhysBody)e.getSystem(Info.PHYSBODY);
                sprite = (Sprite)e.getSystem(Info.SPRITE);
                attack = (Attack)e.getSystem(Info.ATTACK);
                beeHive = (BeeHive)e.getSystem(Info.BEEHIVE);
                carryable = (Carryable)e.getSystem(Info.CARRYABLE);
                flammable = (Flammable)e.getSystem(Info.FLAMMABLE);
                flee = (Flee)e.getSystem(Info.FLEE);
                health = (Health)e.getSystem(Info.HEALTH);
                particleEffect = (ParticleEffect)e.getSystem(Info.PARTICLE);
                team = (Team)e.getSystem(Info.TEAM);
                voice = (Voice)e.getSystem(Info.VOICE);
            }
            makeList();
        }

        /// <summary>
        /// stuff is not serialised, so the list must be rebuilt after deserialisation before
        /// makeEnt uses it. This order is the order systems are added to the entity.
        /// </summary>
        public void makeList() {
            stuff = new List<system>();
            stuff.Add(physBody);
            stuff.Add(animation);
            stuff.Add(animationSystem);
            stuff.Add(deathTrigger);
            stuff.Add(entReleaser);
            stuff.Add(material);
            stuff.Add(aiSystem);
            stuff.Add(sprite);
            stuff.Add(attack);
            stuff.Add(beeHive);
            stuff.Add(carryable);
            stuff.Add(flammable);
            stuff.Add(flee);
            stuff.Add(health);
            stuff.Add(particleEffect);
            stuff.Add(team);
            stuff.Add(voice);
            stuff.Add(mechafarm);
        }

        public Ent makeEnt(Vector2 position) {
            // Templates loaded from a file ignore their stored systems and spawn a fresh copy from
            // the file.
            if (loadedFromFile) return Game.fileSystem.loadEnt(filePath, position);
            // Each ent gets its own copy of the template's systems, so one template can spawn many.
            EntDefinition copy = Game.fileSystem.DeepClone(this);
            copy.makeList();
            Ent ent = new Ent();
            foreach (system s in copy.stuff) {
                if (s != null) {
                    ent.addSystem(s);
                }
            }

            if (ent.hasSys(Info.PHYSBODY))
                ent.getBody().lastPosition = position;
            else ent.getBody().lastPosition = spawnLocation;

            // setParents runs both before and after loadAssets, so parent links are in place while
            // assets load and again once loading is done.
            ent.setParents();
            ent.loadAssets();
            ent.setParents();

            // The template name is used only when the systems gave the entity no name.
            if (ent.name == "") ent.name = name;

            return ent;
        }
    }

    [Serializable()]
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "AnimationSystem")]
    public class AnimationSystem : system {

        [XmlIgnore]
        private Ent parent;
        public List<Animation> animations;
        private Animation currentAnimation;

        /// <summary>
        /// Requires at least one animation. The first one in the list becomes current.
        /// </summary>
        public void loadAssets() {
            foreach (Animation a in animations) {
                a.loadAssets();
            }

            currentAnimation = animations.ElementAt(0);
        }

        /// <summary>
        /// Indexed by animation type. Every type passed in must be within 0 to NUM_ANIMATIONS - 1.
        /// </summary>
        public bool[] hasAnimation = new bool[Info.NUM_ANIMATIONS];

        public AnimationSystem() {

        }

        /// <summary>
        /// The parameterless constructor leaves animations null for the XML loader to fill. This
        /// one starts with an empty list.
        /// </summary>
        public AnimationSystem(Ent parent) {
            this.parent = parent;
            for (int i = 0; i < Info.NUM_ANIMATIONS; i++)
                hasAnimation[i] = false;
            animations = new List<Animation>();
        }

        public void addAnimation(int type, List<Sprite> frames, List<float> times) {
            Animation a = new Animation(parent, frames, times, type);
            animations.Add(a);
            hasAnimation[type] = true;
        }

        public bool setAnimation(int type) {
            if (!hasAnimation[type]) return false;
            foreach (Animation a in animations) {
                if (a.getAnimationType() == type) {
                    currentAnimation = a;
                    // Switching always restarts at frame 0, even when this animation is already
                    // current. The zero-time update refreshes the shown frame without advancing
                    // it.
                    a.setFrame(0);
                    currentAnimation.update(new GameTime());
                    return true;
                }
            }
            // A flag with no matching animation is cleared, so later requests return false at
            // once.
            hasAnimation[type] = false;
            return false;
        }

        public int getAnimation() {
            if (currentAnimation == null) return -1;
            return currentAnimation.getAnimationType();
        }

        public Animation getCurrentAnimation() {
            return currentAnimation;
        }

        public void setFrame(int frame) {
            if (currentAnimation != null)
                currentAnimation.setFrame(frame);
        }

        public Texture2D getCurrentFrame() {
            if (currentAnimation == null) return null;
            return currentAnimation.getCurrentFrame();
        }

        public void incrementFrame() {
            if (currentAnimation != null)
                currentAnimation.incrementFrame();
        }

        public void update(GameTime delta) {
            if (currentAnimation != null)
                currentAnimation.update(delta);
        }

        public void render(GameTime delta) {
            if (currentAnimation != null)
                currentAnimation.render(delta);
        }

        public int getType() {
            return Info.ANIMATION_SYSTEM;
        }

        public Ent getParent() {
            return parent;
        }

        public void setParent(Ent p) {
            parent = p;
            foreach (Animation a in animations) {
                a.setParent(p);
            }
        }

        public void setTint(Color tint) {
            foreach (Animation a in animations) {
                a.setTint(tint);
            }
        }
    }

    /// <summary>
    /// Moves the camera smoothly toward a point ahead of the target, keeping the view inside the
    /// map and zoom within minZoom..maxZoom.
    /// </summary>
    [Serializable()]
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "CameraController")]
    public class CameraController {
        private XNA2dCamera camera;
        [XmlIgnore]
        private Ent target;
        public Vector2 velocity;
        public Vector2 pos;
        public float zoomVelocity;

        public float minZoom = 1.0f;
        public float maxZoom = 1.25f;
        public float currentZoom = 1.0f;

        private float elasticity;

        private float threshold = 0.5f;

        public CameraController(XNA2dCamera c, float elasticity, Vector2 pos) {
            this.camera = c;
            this.elasticity = elasticity;
            this.pos = pos;
        }

        public void setElasticity(float e) {
            elasticity = e;
        }

        public void setTarget(Ent t) {
            target = t;
        }

        public XNA2dCamera getCamera() {
            return camera;
        }

        public void setZoomVelocity(float mousewheel) {
            // A positive wheel value zooms out, scaled by the current zoom. For example, zoom 1.0
            // and wheel 120 give -0.036, which is damped to -0.0216. This method is the only place
            // the velocity decays; update keeps adding it each frame until the clamp stops it.
            zoomVelocity += currentZoom * mousewheel * 0.0003f * -1;
            zoomVelocity *= 0.6f;
        }

        public void update(GameTime delta) {
            trackTarget();
            // The camera is given pos from before this frame's clamp and velocity step, so it
            // trails pos by one update.
            camera.Position = pos;
            Vector2 camSize = camera.screenSize();
            FRect mapBoundary = Game.currentMap.viewBoundary;
            // The boundary shrinks by half the screen on each side, so the view edge, not the
            // centre, stays inside the map.
            mapBoundary.BottomRight -= camSize / 2f;
            mapBoundary.TopLeft += camSize / 2f;

            if (mapBoundary.Right < pos.X) pos.X = mapBoundary.Right;
            if (mapBoundary.Top > pos.Y) pos.Y = mapBoundary.Top;
            if (mapBoundary.Left > pos.X) pos.X = mapBoundary.Left;
            if (mapBoundary.Bottom < pos.Y) pos.Y = mapBoundary.Bottom;

            pos += velocity;
            currentZoom += zoomVelocity;

            if (currentZoom < minZoom) currentZoom = minZoom;
            if (currentZoom > maxZoom) currentZoom = maxZoom;

            camera.Zoom = new Vector2(currentZoom, currentZoom);
        }

        public void render(GameTime delta) {
        }

        public void trackTarget() {
            if (target != null) {
                Vector2 screenPos = Info.WorldToScreen(Info.toVector2(target.getBody().getBody().GetPosition()));
                // The aim point leads the target by its velocity times 300 screen units.
                Vector2 targPos = new Vector2(screenPos.X + target.getBody().getBody().GetLinearVelocity().X * 30f * 10, screenPos.Y + target.getBody().getBody().GetLinearVelocity().Y * 30f * 10);
                Vector2 currPos = new Vector2(pos.X, pos.Y);
                targPos -= currPos;
                float dist = targPos.Length();
                Vector2 move = Vector2.Normalize(targPos);
                // Normalize yields NaN for a zero vector, so move is used only beyond the
                // threshold. Inside it, velocity keeps its last value.
                if (dist > threshold) {
                    // Speed is proportional to the distance beyond the threshold. For example,
                    // distance 10.5 with threshold 0.5 and elasticity 0.1 moves 1 unit per update.
                    float mag = (dist - threshold) * elasticity;
                    move *= mag;
                    velocity = move;
                }
            }
        }
    }
}
