/*
 * Holds ents to release from a parent entity, each with its own offset, speed and angle, and
 * releases them when a bee-count threshold is passed, on a countdown, or on a repeating countdown.
 * loadAssets must run first: it builds each ent from its stored definition in a dormant state and
 * captures the starting countdown. releaseEnts then places each ent at the parent's position plus
 * its offset, gives it the parent's velocity plus its own, adds it to the game and wakes it. It
 * also plays the sound and particle effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace BeeStruction
{
    [Serializable]
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "EntReleaser")]
    public class EntReleaser : system
    {
        /// <summary>
        /// Release settings for one ent. ent and fx are not serialized, so after loading from XML
        /// the ent is rebuilt from entDef.
        /// </summary>
        [XmlRoot(Namespace = null, IsNullable = true, ElementName = "EntReleaser")]
        public class ReleaseVelHelper
        {

            [XmlIgnore]
            public Ent ent;
            public EntDefinition entDef;
            public float vel;
            public float angle;
            public Vector2 pos;

            [XmlIgnore]
            public SoundEffect fx;

            public ReleaseVelHelper(){}

            public ReleaseVelHelper(Ent pObj, float pVel, float pAngle, Vector2 pPos, SoundEffect pFx)
            {
                ent = pObj;
                entDef = new EntDefinition(pObj, "", false, Vector2.Zero);
                vel = pVel;
                angle = pAngle;
                pos = pPos;
                fx = pFx;
            }
        }

        [XmlIgnore]
        private Ent parent;
        [XmlIgnore]
        public SoundEffect fx;
        public string sfxAsset;

        public List<ReleaseVelHelper> aggregates;

       
        public ParticleEffect pfx;


        /// <summary>
        /// A size tie fires once the debug hive holds more than numBeesToTrigger bees. A timer tie
        /// counts secondsToTrigger down, and isPeriodic restarts that countdown after each release.
        /// </summary>
        public bool isTiedToBeeHiveSize = false;
        public bool isTiedToTimer = false;

        public bool isPeriodic = false;

        public double secondsToTrigger = 0;
        /// <summary>
        /// Starting countdown, copied in loadAssets and used to restart periodic timers.
        /// </summary>
        double originalSeconds;

        public double numBeesToTrigger = 0;

        private bool hasReleased = false;


        public EntReleaser()
        {
            aggregates = new List<ReleaseVelHelper>();
        }

        /// <summary>
        /// Each ent gets zero speed, a uniform random angle in [0, 2π), and an offset uniform
        /// within plus or minus its body radius on each axis.
        /// </summary>
        public EntReleaser(Ent parent, List<Ent> pAggregates)
        {
            aggregates = new List<ReleaseVelHelper>();
            foreach (Ent item in pAggregates)
            {
                aggregates.Add(new ReleaseVelHelper(item, 0, (float)(Info.generator.NextDouble() * 2 * Math.PI), new Vector2((2 * ((float)Info.generator.NextDouble() - .5f) ) * item.getBody().radius, (2 * ((float)Info.generator.NextDouble() - .5f)) * item.getBody().radius),null));
            }
            fx = null;
            this.parent = parent;
        }

        /// <summary>
        /// Same as the other constructor, but every ent gets pEscapeVel as its speed. An empty list
        /// gives a releaser with no ents.
        /// </summary>
        public EntReleaser(Ent parent, List<Ent> pAggregates, float pEscapeVel)
        {
            aggregates = new List<ReleaseVelHelper>();
            foreach (Ent item in pAggregates)
            {
                aggregates.Add(new ReleaseVelHelper(item, pEscapeVel, (float)(Info.generator.NextDouble() * 2 * Math.PI), new Vector2((2 * ((float)Info.generator.NextDouble() - .5f)) * item.getBody().radius, (2 * ((float)Info.generator.NextDouble() - .5f)) * item.getBody().radius), null));
            }
            fx = null;
            this.parent = parent;
        }


        public Ent getParent()
        {
            return parent;
        }


        public int getType()
        {
            return Info.ENTRELEASER;
        }

        public void update(GameTime delta)
        {
            // The size trigger fires once, on the first frame the bee count exceeds the threshold.
            if (isTiedToBeeHiveSize && (!hasReleased))
            {
                if (numBeesToTrigger < Game.debugBeeHive.bees.Count())
                {
                    releaseEnts();
                    hasReleased = true;
                }
            }

            if (isTiedToTimer == true)
            {
                // When both ties are set, the countdown only runs while the bee count is above the
                // threshold.
                if (!isTiedToBeeHiveSize || Game.debugBeeHive.bees.Count > numBeesToTrigger)
                {
                    secondsToTrigger -= delta.ElapsedGameTime.TotalSeconds;

                    // With 3 seconds set, the release happens on the first frame the remaining
                    // time reaches 0 or less. A one-shot timer then keeps counting below zero but
                    // never releases again.
                    if (secondsToTrigger <= 0)
                    {
                        if (isPeriodic || !hasReleased)
                            releaseEnts();

                        // The restart reads originalSeconds, so periodic releases rely on
                        // loadAssets having run.
                        if (isPeriodic)
                        {
                            secondsToTrigger = originalSeconds;
                            hasReleased = true;
                            // The released ents now live in the world; the next period releases new ones.
                            foreach (ReleaseVelHelper item in aggregates)
                                item.ent = item.entDef.makeEnt(item.entDef.spawnLocation);
                        }
                        else
                        {
                            hasReleased = true;
                        }
                    }
                }
            }
        }

        public void render(GameTime delta)
        {

        }

        /// <summary>
        /// Builds each ent without adding its body to the world on initialization, and keeps it
        /// unselectable with its AI off until release.
        /// </summary>
        public void loadAssets()
        {
            foreach (ReleaseVelHelper item in aggregates)
            {
                item.entDef.physBody.addedToWorldOnInitialization = false;

                item.ent = item.entDef.makeEnt(item.entDef.spawnLocation);
                item.ent.isSelectable = false;
                if (item.ent.hasSys(Info.AISYSTEM)) ((Ai)item.ent.getSystem(Info.AISYSTEM)).active = false;
                // Shifts the sprite layer by a tiny amount from the ent ID plus a random fraction,
                // so stacked released ents sit on distinct layers.
                if (item.ent.hasSys(Info.SPRITE)) item.ent.getSprite().layer += item.ent.ID / 100000000f + Info.generator.Next(100) / 10000000000f;
            }
            // A null or empty asset name leaves fx unset, so no sound plays.
            if (!(sfxAsset == null || sfxAsset.Equals("")))
                fx = Game.contentManager.Load<SoundEffect>(sfxAsset);

            if (pfx != null)
                pfx.loadAssets();

            originalSeconds = secondsToTrigger;
        }

        public void setParent(Ent pParent)
        {
            parent = pParent;
        }

        public void releaseEnts()
        {
            Vector2 pos = parent.getBody().lastPosition;

            if (parent.hasSys(Info.PHYSBODY))
            {
                foreach (ReleaseVelHelper item in aggregates)
                {
                    // Velocity is the parent's plus vel along angle: parent velocity (1, 0), vel 2
                    // and angle 0 give (3, 0).
                    item.ent.getBody().init(new Vector2(pos.X + item.pos.X, pos.Y + item.pos.Y), new Vector2(parent.getBody().lastVelocity.X + item.vel * (float)Math.Cos(item.angle), parent.getBody().lastVelocity.Y + item.vel * (float)Math.Sin(item.angle)));
                    Game.addEnt(item.ent);
                    item.ent.isSelectable = true;
                    if (item.ent.hasSys(Info.AISYSTEM)) ((Ai)item.ent.getSystem(Info.AISYSTEM)).active = true;

                }

                // Only the releaser's own fx plays here, at the parent's position.
                if(fx != null)
                {
                    Game.soundManager.playAt(fx, pos, 0f, .05f);
                }

                if (pfx != null)
                {
                    pfx.trigger(pos);

                    Game.outsideParticleEffects.Add(pfx);
                }
            }
        }

        /// <summary>
        /// These setters match by reference and change every helper holding that ent. An ent not in
        /// the list changes nothing.
        /// </summary>
        public void setEntVel(Ent ent, float pVel)
        {
            foreach (ReleaseVelHelper item in aggregates)
            {
                if (ent == item.ent)
                {
                    item.vel = pVel;
                }
            }
        }

        public void setEntPos(Ent ent, Vector2 pPos)
        {
            foreach (ReleaseVelHelper item in aggregates)
            {
                if (ent == item.ent)
                {
                    item.pos = pPos;
                }
            }
        }

        public void setEntAngle(Ent ent, float pAngle)
        {
            foreach (ReleaseVelHelper item in aggregates)
            {
                if (ent == item.ent)
                {
                    item.angle = pAngle;
                }
            }
        }

        public void setEntSound(Ent ent, SoundEffect pFx)
        {
            foreach (ReleaseVelHelper item in aggregates)
            {
                if (ent == item.ent)
                {
                    item.fx = pFx;
                }
            }
        }

        /// <summary>
        /// Returns a new list of the current ents in helper order. For a periodic releaser, these
        /// are the ents waiting for the next release.
        /// </summary>
        public List<Ent> getEnts()
        {
            List<Ent> ents = new List<Ent>();
            foreach (ReleaseVelHelper sub in aggregates)
            {
                ents.Add(sub.ent);
            }
            return ents;
        }

        /// <summary>
        /// Returns the live list itself, so a caller's changes affect later releases.
        /// </summary>
        public List<ReleaseVelHelper> getAggregates()
        {
            return aggregates;
        }
    }
}
