/*
 * A system that switches the ent's AI to flee toward the debug bee hive's spawn point when it is
 * attacked, and back to wandering once a timer runs out. It flees either on any attack or only
 * when health is below a limit. underAttack is the entry point and restarts the timer on each
 * call, and update counts the timer down in seconds. The parent must have an Ai system, plus
 * Health when only the health limit is set.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace BeeStruction
{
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

        /// <summary>
        /// 0 turns the health rule off.
        /// </summary>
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
            // The timer restarts on every hit, even while already fleeing, so repeated attacks
            // extend the flee.
            fleeTimer = fleeTime;
            if (!fleeing) {
                // fleeOnAttack takes precedence, and the health limit is checked only when it is
                // false.
                if (fleeOnAttack) {
                    Ai ai = (Ai)parent.getSystem(Info.AISYSTEM);
                    ai.flee(Game.debugBeeHive.spawnPos);
                    fleeing = true;
                    if (parent.hasSys(Info.ANIMATION_SYSTEM)) {
                        AnimationSystem animSys = (AnimationSystem)parent.getSystem(Info.ANIMATION_SYSTEM);
                        // The flee animation is switched on only if the ent has one.
                        if (animSys.hasAnimation[Info.ANIMATION_FLEE]) animSys.setAnimation(Info.ANIMATION_FLEE);
                    }
                }
                else {
                    if (fleeIfHealthUnder != 0) {
                        Health health = (Health)parent.getSystem(Info.HEALTH);
                        // Strictly below, so a limit of 20 triggers at health 19 but not at 20.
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
            // Uses the 0 to 999 millisecond part of the elapsed TimeSpan. At 16 ms a frame, the 4
            // second timer lasts about 250 updates.
            fleeTimer -= delta.ElapsedGameTime.Milliseconds / 1000f;
            // The timer keeps running below zero while idle; underAttack sets it back to fleeTime.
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
}
