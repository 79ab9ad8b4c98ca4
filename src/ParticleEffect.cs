/*
 * Drives a set of particle emitters for one entity. Each named emitter asset is loaded,
 * deep-copied and initialised, so effects do not share particle state. update fires the emitters
 * at the parent body's position while the loop budget lasts and always advances existing
 * particles, and render sends each emitter to the additive or alpha renderer according to its
 * asset name. The parameterless constructor serves XML, which skips parent and emitters, so
 * setParent and loadAssets must follow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Xml.Serialization;
using ProjectMercury.Emitters;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Renderers;



namespace BeeStruction
{
    [Serializable]
    [XmlRootAttribute("Flee", Namespace = null, IsNullable = true)]
    public class ParticleEffect : system
    {
        [XmlIgnore]
        private Ent parent;

        [XmlIgnore]
        private List<Emitter> emitters;

        public List<String> emitterAssets;

        public Boolean looping = false;
        public long millisToLoop = 5000;

        /// <summary>
        /// Milliseconds spent triggering since the last loopFor, compared against millisToLoop,
        /// where -1 means no limit.
        /// </summary>
        private long loopcounter = 0;

        public ParticleEffect()
        {
            emitters = new List<Emitter>();
        }

        public ParticleEffect(Ent p, List<String> emitterNames)
        {
            parent = p;
            emitters = new List<Emitter>();
            emitterAssets = emitterNames;
            loadAssets();
        }

        /// <summary>
        /// Resets the budget but does not set looping, so start is still needed before anything is
        /// emitted.
        /// </summary>
        public void loopFor(long millis)
        {
            millisToLoop = millis;
            loopcounter = 0;
        }
        public void start()
        {
            looping = true;
        }

        public void stop()
        {
            looping = false;
        }

        public Ent getParent()
        {
            return parent;
        }

        public int getType()
        {
            return Info.PARTICLE;
        }

        public void update(GameTime delta)
        {
            // With the default 5000 ms and 16 ms frames, the counter goes 0, 16, ... 4992, so the
            // emitters trigger on 313 frames.
            if (looping && (loopcounter < millisToLoop || millisToLoop == -1))
            {
                foreach (Emitter e in emitters)
                {
                    e.Trigger(Info.WorldToScreen(Info.toVector2(parent.getBody().getBody().GetPosition())));
                }
                loopcounter += delta.ElapsedGameTime.Milliseconds;
            }
            float totalSeconds = (float)delta.TotalGameTime.TotalSeconds;
            float elapsedSeconds = (float)delta.ElapsedGameTime.TotalSeconds;
            // Emitters update even when not triggering, so particles already emitted finish their
            // life after stop.
            foreach (Emitter e in emitters)
            {
                e.Update(totalSeconds, elapsedSeconds);
            }
        }

        public void trigger(Vector2 position)
        {
            foreach (Emitter e in emitters)
            {
                e.Trigger(Info.WorldToScreen(position));
            }
        }

        public void render(GameTime delta)
        {
            // Emitters and asset names pair by index, and the minimum keeps the shorter list from
            // going out of range.
            for (int i = 0; i < Math.Min(emitters.Count(), emitterAssets.Count()); i++)
            {
                //if the asset name ends with _additive, the additive renderer is used
                if (emitterAssets[i].EndsWith("_additive"))
                {
                    Game.additiveRenderer.RenderEmitter(
                        emitters[i], ref Game.transform
                    );
                    
                }
                else
                {
                    Game.alphaRenderer.RenderEmitter(
                        emitters[i], ref Game.transform
                    );
                    
                }
            }
        }

        public void loadAssets()
        {
            // Each call appends, so calling it twice doubles the emitters.
            foreach (String asset in emitterAssets)
            {
                Emitter effect = Game.contentManager.Load<Emitter>(asset).DeepCopy();
                effect.Initialize();
                effect.LoadContent(Game.contentManager);
                emitters.Add(effect);
            }
        }

        public void setParent(Ent p)
        {
            parent = p;
        }
    }
}
