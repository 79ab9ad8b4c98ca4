// Replacement for the ProjectMercury particle library, written for this game.
// An Emitter is a plain description (public fields, read and written by XmlSerializer)
// plus a private pool of live particles.
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectMercury.Emitters
{
    [XmlRoot("Emitter")]
    public class Emitter
    {
        // ---- Description (serialized) ----

        /// <summary>Content asset name of the particle texture.</summary>
        public string ParticleTextureAssetName = "Particles/particle";
        /// <summary>"Alpha" or "Additive"; SpriteBatchRenderer picks its blend state from it.</summary>
        public string BlendMode = "Alpha";
        /// <summary>Most particles alive at once; releases beyond this are dropped.</summary>
        public int Budget = 200;
        /// <summary>Particles released by each Trigger.</summary>
        public int ReleaseQuantity = 10;
        /// <summary>Lifetime of a particle in seconds.</summary>
        public float Term = 1f;
        /// <summary>Release speed range in pixels per second; the direction is random.</summary>
        public float ReleaseSpeedMin = 20f;
        public float ReleaseSpeedMax = 60f;
        /// <summary>Particles start at a random point within this many pixels of the trigger point.</summary>
        public float ReleaseRadius = 0f;
        /// <summary>Constant acceleration in pixels per second squared (+Y is down on screen).</summary>
        public Vector2 Gravity = Vector2.Zero;
        /// <summary>Fraction of velocity lost per second (0 = none).</summary>
        public float Damping = 0f;
        /// <summary>Drawn size in pixels at birth and at the end of the term.</summary>
        public float StartSize = 8f;
        public float EndSize = 8f;
        /// <summary>Colour (RGB, 0..1) at birth and at the end of the term.</summary>
        public Vector3 StartColour = Vector3.One;
        public Vector3 EndColour = Vector3.One;
        /// <summary>Opacity (0..1) at birth and at the end of the term.</summary>
        public float StartOpacity = 1f;
        public float EndOpacity = 0f;

        // ---- Runtime state (not serialized: XmlSerializer only sees public members) ----

        private static readonly Random random = new Random();
        private Particle[] particles;
        private int count;
        internal Texture2D Texture;

        public Emitter()
        {
        }

        /// <summary>A new emitter with the same description and no particles.</summary>
        public Emitter DeepCopy()
        {
            Emitter copy = (Emitter)MemberwiseClone();
            copy.particles = null;
            copy.count = 0;
            copy.Texture = null;
            return copy;
        }

        /// <summary>Readies the particle pool (empty, Budget in size).</summary>
        public void Initialize()
        {
            particles = new Particle[Math.Max(0, Budget)];
            count = 0;
        }

        /// <summary>Loads the particle texture named by ParticleTextureAssetName.</summary>
        public void LoadContent(ContentManager content)
        {
            if (!string.IsNullOrEmpty(ParticleTextureAssetName))
                Texture = content.Load<Texture2D>(ParticleTextureAssetName);
        }

        /// <summary>Releases ReleaseQuantity particles at position (pixels).</summary>
        public void Trigger(Vector2 position)
        {
            if (particles == null)
                Initialize();
            for (int i = 0; i < ReleaseQuantity && count < particles.Length; i++)
            {
                float angle = (float)(random.NextDouble() * Math.PI * 2);
                Vector2 direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                float speed = ReleaseSpeedMin + (float)random.NextDouble() * (ReleaseSpeedMax - ReleaseSpeedMin);
                Vector2 offset = Vector2.Zero;
                if (ReleaseRadius > 0)
                {
                    float offsetAngle = (float)(random.NextDouble() * Math.PI * 2);
                    float distance = ReleaseRadius * (float)Math.Sqrt(random.NextDouble());
                    offset = new Vector2((float)Math.Cos(offsetAngle), (float)Math.Sin(offsetAngle)) * distance;
                }
                particles[count].Position = position + offset;
                particles[count].Velocity = direction * speed;
                particles[count].Age = 0f;
                count++;
            }
        }

        /// <summary>Moves and ages the live particles, ending those past their Term.</summary>
        public void Update(float totalSeconds, float elapsedSeconds)
        {
            if (particles == null)
                return;
            float keep = Math.Max(0f, 1f - Damping * elapsedSeconds);
            int i = 0;
            while (i < count)
            {
                particles[i].Age += elapsedSeconds;
                if (particles[i].Age >= Term)
                {
                    // Swap the last live particle into this slot.
                    count--;
                    particles[i] = particles[count];
                    continue;
                }
                particles[i].Velocity = (particles[i].Velocity + Gravity * elapsedSeconds) * keep;
                particles[i].Position += particles[i].Velocity * elapsedSeconds;
                i++;
            }
        }

        internal int ActiveCount
        {
            get { return count; }
        }

        internal Particle this[int index]
        {
            get { return particles[index]; }
        }

        /// <summary>How far through its Term a particle is, from 0 to 1.</summary>
        internal float Progress(Particle p)
        {
            return Term > 0 ? MathHelper.Clamp(p.Age / Term, 0f, 1f) : 1f;
        }
    }
}
