using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using ProjectMercury;
using ProjectMercury.Emitters;
using System.Xml.Serialization;

namespace BeeStruction
{
    /// <summary>
    /// This class defines the behavior of the material that an Ent is made out of()
    /// </summary>
    [Serializable()]
    [XmlRoot("Material")]
    public class Material : system
    {
        /// <summary>
        /// Runtime-only state, skipped by XML serialization and restored through setParent and
        /// loadAssets.
        /// </summary>
        [XmlIgnore]
        private Ent parent;
        [XmlIgnore]
        private Vector2 lastLinearVelocity = new Vector2(0.0f, 0.0f);
        [XmlIgnore]
        public float lastAngularVelocity = 0.0f;
        [XmlIgnore]
        public SoundEffect bulletHitSound;
        [XmlIgnore]
        public Emitter bulletHitEmitter;

        /// <summary>
        /// Physical properties saved with the material and read when a body is built from it.
        /// </summary>
        public float density;
        public float maxAngularAcceleration;
        public float maxLinearAcceleration;
        public float restitution;
        public float friction;
        public string name;
        public string soundAsset = ""; // for when an entity gets loaded
        public string emitterAsset = "";

        public Material()
        {
        }
        public Material(string name, Emitter bulletHitEmitter, SoundEffect bulletHitSound,
            float density, float restitution, float friction, float maxAngularAcceleration, float maxLinearAcceleration)
        {
            this.name = name;
            this.bulletHitEmitter = bulletHitEmitter;
            this.bulletHitSound = bulletHitSound;
            this.density = density;
            this.restitution = restitution;
            this.friction = friction;
            this.maxAngularAcceleration = maxAngularAcceleration;
            this.maxLinearAcceleration = maxLinearAcceleration;


        }

        /// <summary>
        /// Sets this material's parent Ent
        /// </summary>
        /// <param name="p">the desired parent ent</param>
        public void setParent(Ent p)
        {
            this.parent = p;
        }

        /// <summary>
        /// Retreives the parent of this material
        /// </summary>
        /// <returns>the parent of this material</returns>
        public Ent getParent()
        {
            return parent;
        }

        public void render(GameTime delta)
        {
        }

        public void update(GameTime delta)
        {
        }
        public void loadAssets()
        {
            // The sound and emitter are rebuilt from asset names because they are excluded from
            // XML; soundAsset and emitterAsset must name real content before this runs.
            bulletHitSound = Game.contentManager.Load<SoundEffect>(soundAsset);
            // A copy of its own, as ParticleEffect makes, ready to trigger.
            bulletHitEmitter = Game.contentManager.Load<Emitter>(emitterAsset).DeepCopy();
            bulletHitEmitter.Initialize();
            bulletHitEmitter.LoadContent(Game.contentManager);
        }

        public void triggerHit(float x, float y)
        {
            // The hit point arrives in world units, but the emitter is triggered in screen pixels.
            bulletHitEmitter.Trigger(Info.WorldToScreen(new Vector2(x, y)));
            // The sound is positioned with the world coordinates, not the converted ones.
            Game.soundManager.playAtRandom(bulletHitSound, new Vector2(x, y), 0.1f);
        }

        public int getType()
        {
            return Info.MATERIAL;
        }
    }
}
