/*
 * Deals damage on behalf of the parent entity in one of two ways, chosen by its Team. A bee-team
 * parent damages the entity its Ai is targeting, a little each frame, while it is within reach.
 * Any other team damages every entity that the shared bee quad tree returns inside a square around
 * the parent, either every update or once per interval. Taking damage notifies the victim's Flee
 * and Attack systems, and underAttack both opens an attack window and extends it. Without a timer,
 * loadAssets puts the parent into attacking mode at once.
 */
using System;
using System.Collections.Generic;
using BeeStruction;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;


namespace BeeStruction
{
    [Serializable()]
    [XmlRoot("Attack")]
    public class Attack : system
    {
        [XmlIgnore]
        public float attackTimer;
        [XmlIgnore]
        public int attackTime;
        /// <summary>
        /// Milliseconds gathered since the last timed attack; underAttack resets it to zero.
        /// </summary>
        private float timer = 0;
        [XmlIgnore]
        public bool attacking = false;
        [XmlIgnore]
        public Ent parent;

        public float dps;
        public float range;
        public bool useTimer = false;
        /// <summary>
        /// Interval in milliseconds between timed attacks, used only when useTimer is set.
        /// </summary>
        public float time = 0;
        
        public Attack()
        {
        }

        public Attack(Ent parent, float dps, float range)
        {
            this.parent = parent;
            this.dps = dps;
            this.range = range;
            this.useTimer = false;
        }

        /// <summary>
        /// Load all sprites and constants.
        /// </summary>
        /// 
        public void loadAssets()
        {
            // attackTimer counts down in seconds, so an attackTime of 1 keeps a timed attacker
            // engaged for about one second after each hit.
            attackTimer = 0;
            attackTime = 1;
            attacking = !useTimer;
        }

        /// <summary>
        /// Retrieve DPS.
        /// </summary>
        /// <returns></returns>
        public float getDPS()
        {
            return dps;
        }

        /// <summary>
        /// Set the DPS.
        /// </summary>
        /// <param name="dps"></param>
        public void setDPS(float dps)
        {
            this.dps = dps;
        }

        /// <summary>
        /// Get range.
        /// </summary>
        /// <returns></returns>
        public float getRange()
        {
            return range;
        }

        /// <summary>
        /// Set the range.
        /// </summary>
        /// <param name="range"></param>
        public void setRange(float range)
        {
            this.range = range;
        }

        /// <summary>
        /// Call this method when attacked for proper recoiling behavior.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="damage"></param>
        public void damage(Ent target, float damage)
        {
            Health health = (Health)target.getSystem(Info.HEALTH);
            // Health is lowered by the raw amount; no floor is applied here.
            health.setHealth(health.getHealth() - damage);

            // Both victim systems are notified, so a target that has Attack can start striking
            // back.
            if (target.hasSys(Info.FLEE))
            {
                Flee flee = (Flee)target.getSystem(Info.FLEE);
                flee.underAttack();
            }

            if (target.hasSys(Info.ATTACK))
            {
                Attack a = (Attack)target.getSystem(Info.ATTACK);
                a.underAttack();
            }
        }

        /// <summary>
        /// Update logic on target entities.
        /// </summary>
        /// <param name="delta"></param>
        /// 
        public void update(GameTime delta)
        {
            // Milliseconds are converted to seconds; a 16 ms frame takes 0.016 off the timer.
            attackTimer = attackTimer - ((float)delta.ElapsedGameTime.Milliseconds/1000);
            // Only timed attackers leave attack mode, once a full attackTime has passed without a
            // new underAttack.
            if (attacking && attackTimer < 0 && useTimer)
            {
                Console.Out.WriteLine("Done attacking");
                attacking = false;
                AnimationSystem an = (AnimationSystem)parent.getSystem(Info.ANIMATION_SYSTEM);
                if (an.hasAnimation[Info.ANIMATION_MOVE])
                    an.setAnimation(Info.ANIMATION_MOVE);
            }
            if (parent.hasSys(Info.TEAM))
            {
                Team t = (Team)parent.getSystem(Info.TEAM);
                if (t.team == Info.BEE_TEAM)
                {
                    Ai ai = (Ai)parent.getSystem(Info.AISYSTEM);
                    Ent target = ai.getTargetEnt();

                    if (target == null) return;
                    if (!parent.isEnemy(target)) return;

                    if (!target.hasSys(Info.HEALTH)) return;
                    Health h = (Health)target.getSystem(Info.HEALTH);

                    if (h.isDead()) return;

                    // Reach is measured between the lastPosition values and widened by the sweep
                    // radius of the target's first shape, so larger targets can be hit from
                    // farther away.
                    if (Vector2.Distance(parent.getBody().lastPosition, target.getBody().lastPosition)
                        <= range + target.getBody().getBody().GetShapeList().GetSweepRadius())
                    {
                        // The damage scales with frame time: at 10 dps, a 16 ms frame deals 0.16.
                        damage(target, dps * delta.ElapsedGameTime.Milliseconds / 1000);
                    }

                }
                else
                {
                    timer += delta.ElapsedGameTime.Milliseconds;
                    if (attacking && ( (useTimer && timer > time) || !useTimer))
                    {
                        computeAttacks();
                        // Subtracting the interval instead of zeroing it keeps the surplus: with
                        // time 500 and timer 520, the next count starts at 20.
                        if (useTimer) timer -= time;
                    }
                }
            }
        }
        public bool computeAttacks()
        {
            if (parent.hasSys(Info.TEAM))
            {
                Team t = (Team)parent.getSystem(Info.TEAM);
                if (t.team != Info.BEE_TEAM)
                {
                    // The query box is a square of side 2 × range centred on the parent. Each
                    // entity found takes the full dps in a single call, with no scaling by frame
                    // time.
                    FRect bounds = new FRect(parent.getBody().lastPosition - new Vector2(range, range), parent.getBody().lastPosition + new Vector2(range, range));
                    List<QuadTreePositionItem<Ent>> entities = new List<QuadTreePositionItem<Ent>>();
                    Game.beeTree.GetItems(bounds, ref entities);
                    foreach (QuadTreePositionItem<Ent> ei in entities)
                    {
                        damage(ei.Parent, dps);
                    }
                    // Reports whether at least one entity was in range and so took damage.
                    if (entities.Count > 0) return true;
                }
            }
            return false;
        }
        public void underAttack()
        {
            attackTimer = attackTime;
            // An attack already under way is only extended by the timer reset above.
            if (attacking) return;
            if (useTimer)
            {
                AnimationSystem an = (AnimationSystem)parent.getSystem(Info.ANIMATION_SYSTEM);
                if (an.hasAnimation[Info.ANIMATION_ATTACK])
                    an.setAnimation(Info.ANIMATION_ATTACK);
                attacking = true;
                timer = 0;
            }
        }
        public void render(GameTime delta)
        {
        }
        public int getType()
        {
            return Info.ATTACK;
        }
        public Ent getParent()
        {
            return parent;
        }
        public void setParent(Ent parent)
        {
            this.parent = parent;
        }
    }
}
