using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Box2DX;
using Box2DX.Collision;
using Box2DX.Common;
using System.Xml.Serialization;

namespace BeeStruction
{
    [Serializable()]
    [XmlRoot("Ai")]
    public class Ai : system
    {
        public bool active = true; //whether or not the AISystem is active.
        [XmlIgnore]
        public Vector2 locationRelative = new Vector2(0.0f, 0.0f);

        [XmlIgnore]
        private bool frozen = false;
        [XmlIgnore]
        Waypoint home;
        public int action = Info.AI_NONE;
        [XmlIgnore]
        public float decelerationDistance = 1.0f;
        public float dTerm = 1.1f;
        Ent parent;
        public float maxspeed;   //this is measured in meters/sec
        public float targetingRadius;
        PhysBody targetingSensor;
        public float maxThrust;
        public bool isSeekingEnt;
        [XmlIgnore]
        Ent targetEnt;
        [XmlIgnore]
        public bool isCarrying;
        public bool flying;

        [XmlIgnore]
        public bool debug;
        public Vector2 target;
        private int wanderRadius;
        private int defaultWanderRadius;

        public void loadAssets()
        {
            if (action == Info.AI_WANDER)
                randomTarget();
        }


        /// <summary>
        /// default constructor.
        /// </summary>
        public Ai()
        {
            // The serializer's constructor gives radius 1, so wander offsets are always -0, that
            // is none.
            defaultWanderRadius = 1;
            dTerm = 1.1f;
        }

        /// <summary>
        /// This method sets all the variables that are required for this thing to properly move about the board
        /// </summary>
        /// <param name="parent">entity this AISystem is attached to</param>
        /// <param name="maxThrust">Maximium thrust of the AI</param>
        /// <param name="maxSpeed">Maximium linear velocity magnitude that the system can attain</param>
        /// <param name="targetingRadius">The effective range of the AI</param>
        /// <param name="flying">a boolian determining if the entity is flying around or not.</param>
        public Ai(Ent parent, float maxThrust, float maxSpeed, bool flying, float targetingRadius)
        {
            this.parent = parent;
            this.maxThrust = maxThrust;
            this.maxspeed = maxSpeed;
            this.targetingRadius = targetingRadius;
            this.flying = flying;
            this.defaultWanderRadius = 4;
        }

        /// <summary>
        /// Same as the last, except no hp specified because it doesn't need to be
        /// </summary>
        public Ai(Ent parent, float maxThrust, float maxSpeed, float targetingRadius, bool flying)
        {
            this.parent = parent;
            this.maxThrust = maxThrust;
            this.maxspeed = maxSpeed;
            this.targetingRadius = targetingRadius;
            this.flying = flying;
            // This overload leaves a wander radius of 0, so pursue and goTo through it ask for
            // Next(0) offsets of 0 when not seeking.
            this.defaultWanderRadius = 0;
        }

        /// <summary>
        /// Accesor method for retrieving this bee's home waypoint (exp. da hive).
        /// </summary>
        /// <returns>the current waypoint that this system is assigned to.</returns>
        public Waypoint getHome()
        {
            return home;
        }
        /// <summary>
        /// Set the home of this bee. The home is the waypoint that the bee will when they set target to go home.
        /// </summary>
        /// <param name="home">the home waypoint of this bee.</param>
        public void setHome(Waypoint home)
        {
            this.home = home;
        }
        /// <summary>
        /// Get the ent that this ai is pursuing.
        /// </summary>
        /// <returns>null if no entity is being pursued, otherwise returns that entity.</returns>
        public Ent getTargetEnt()
        {
            return targetEnt;
        }

        /// <summary>
        /// Get the target vector2 that this system is attempting to pursue.
        /// </summary>
        /// <returns></returns>
        public Vector2 getTarget()
        {
            return target;
        }

        /// <summary>
        /// Send an entity attached to this ai to pursue another thing
        /// </summary>
        /// <param name="target">another entity that the enity attached to this ai will seek out.</param>
        public void pursue(Ent target)
        {
            this.targetEnt = target;
            this.isSeekingEnt = true;
            this.wanderRadius = defaultWanderRadius;
        }
        
        /// <summary>
        /// Causes the entity attached to this ai to fiee away from the specified target
        /// </summary>
        /// <param name="target"></param>
        public void flee(Vector2 target)
        {
            this.target = target;
            this.action = Info.AI_FLEE;
            this.isSeekingEnt = false;
            this.wanderRadius = defaultWanderRadius;
        }

        /// <summary>
        /// Cause the entity specified to run away from the specified entity.
        /// </summary>
        /// <param name="target"></param>
        public void flee(Ent target)
        {
            this.targetEnt = target;
            this.action = Info.AI_FLEE;
            this.isSeekingEnt = true;
        }

        /// <summary>
        /// cause the ent specified to move the designated location
        /// </summary>
        /// <param name="target">the location specified</param>
        public void goTo(Vector2 target)
        {
            goTo(target, defaultWanderRadius);
        }
        public void goTo(Vector2 target, int radius)
        {
            wanderRadius = radius;
            this.target = target;
            this.action = Info.AI_GOTO;
            this.isSeekingEnt = false;

        }

        /// <summary>
        /// cause the entity attached to this AI to move to the specified ent
        /// </summary>
        /// <param name="target">the specified ent</param>
        public void goTo(Ent target)
        {
            goTo(target, defaultWanderRadius);
        }
        public void goTo(Ent target, int radius)
        {
            wanderRadius = radius;
            this.targetEnt = target;
            this.action = Info.AI_GOTO;
            this.isSeekingEnt = true;

        }

        /// <summary>
        /// Tell the system to become idle and wander about its current look
        /// </summary>
        public void wander()
        {
            action = Info.AI_WANDER;
            randomTarget();
            isSeekingEnt = false;
        }

        /// <summary>
        /// Activate or deactivate this AI system
        /// </summary>
        /// <param name="active">true to activate, false to stop the system from movign things</param>
        public void setActive(bool active)
        {
            this.active = active;
        }

        private int idleTimer = -1;
        private int stationaryTimer = 0;

        /// <summary>
        /// Update this object, namely computing the linear velocity and setting the force
        /// to be applied to the physbody to the physbody.
        /// </summary>
        /// <param name="delta"></param>
        public void update(GameTime delta)
        {
            if (targetingSensor != null)
            {
                // The targeting sensor is dragged along at the parent's velocity instead of being
                // jointed to it.
                targetingSensor.getBody().SetLinearVelocity(this.parent.getBody().getBody().GetLinearVelocity());

            }


            if (action == Info.AI_NONE && idleTimer >= 0)
            {
                // The idle countdown runs from zero up; -1 marks it inactive.
                idleTimer -= delta.ElapsedGameTime.Milliseconds;
                if (idleTimer <= 0)
                {
                    idleTimer = -1;
                    wander();
                }
            }


            if (active && !frozen && action != Info.AI_NONE)
            {
                // Every action other than flee, including wander and pursue, steers through goTo.
                if (action != Info.AI_FLEE)
                    goTo();
                else
                    flee();
            }

            if (frozen)
                freeze();


            if (parent.hasSys(Info.ANIMATION_SYSTEM) && parent.getBody() != null && parent.getBody().lastVelocity.Length() < 0.1f)
            {
                if (action != Info.AI_NONE)
                {
                    // Anything ordered to move but slower than 0.1 m/s for over a second is
                    // assumed stuck and sent wandering.
                    stationaryTimer += delta.ElapsedGameTime.Milliseconds;
                    if (stationaryTimer > 1000)
                    {
                        stationaryTimer = 0;
                        wander();
                    }
                }
                AnimationSystem anim = (AnimationSystem)parent.getSystem(Info.ANIMATION_SYSTEM);
                Attack attack = (Attack)parent.getSystem(Info.ATTACK);
                Flee flee = (Flee)parent.getSystem(Info.FLEE);
                // Attack and flee animations take priority; idle or move only replaces them once
                // those states end.
                if (anim != null && anim.getAnimation() != Info.ANIMATION_IDLE &&
                    anim.hasAnimation[Info.ANIMATION_IDLE]
                    && !(attack != null && attack.attacking)
                    && (flee == null || !flee.fleeing))
                {
                    anim.setAnimation(Info.ANIMATION_IDLE);
                }
            }
            else if (parent.getBody() != null && parent.getBody().lastVelocity.Length() > 0.1f)
            {
                stationaryTimer = 0;
                AnimationSystem anim = (AnimationSystem)parent.getSystem(Info.ANIMATION_SYSTEM);
                Attack attack = (Attack)parent.getSystem(Info.ATTACK);
                Flee flee = (Flee)parent.getSystem(Info.FLEE);
                if (anim != null && anim.getAnimation() != Info.ANIMATION_MOVE &&
                    anim.hasAnimation[Info.ANIMATION_MOVE]
                    && !(attack != null && attack.attacking)
                    && (flee == null || !flee.fleeing))
                {
                    anim.setAnimation(Info.ANIMATION_MOVE);
                }
            }
        }

        /// <summary>
        /// force any physical bodies to be frozen without thrust.
        /// </summary>
        /// <param name="frozen"></param>
        public void setFrozen(bool frozen)
        {
            this.frozen = frozen;
        }

        /// <summary>
        /// force this body to freeze
        /// </summary>
        public void freeze()
        {
            // The velocity is zeroed and the body slept each frame while frozen, overriding any
            // force applied this step.
            parent.getBody().getBody().SetLinearVelocity(new Vec2(0, 0));
            parent.getBody().getBody().PutToSleep();
        }


        /// <summary>
        /// This method renders all animations and sprites that are associated with the body
        /// associated with this daggum thing.
        /// </summary>
        /// <param name="delta">The change in time since the last frame was rendered.</param>
        public void render(GameTime delta)
        {
            
        }
        public int getType()
        {
            return Info.AISYSTEM;
        }

        /// <summary>
        /// accessor method for retrieving the Ent object that this system is attached to
        /// </summary>
        /// <returns></returns>
        public Ent getParent()
        {
            return parent;
        }

        /// <summary>
        /// sets the parent Ent
        /// </summary>
        /// <param name="p"></param>
        public void setParent(Ent p)
        {
            this.parent = p;
        }

        /// <summary>
        /// retreive the current action, the action can be idle, waypoint, or chase, anything else
        /// will cause the thing to become idle.
        /// </summary>
        /// <returns>an integer representing the current action of this ai</returns>
        public int getAction()
        {
            return this.action;
        }

        /// <summary>
        /// Set the the AI to begin doing somethng different than what it was doing before.
        /// </summary>
        /// <param name="action"></param>
        public void setAction(int action)
        {
            this.action = action;
        }

        //a little helper method for finding random points for the thing to go to,
        //allowing the bees to choose a random place to fly to, as an actual roaming idle.
        private void randomTarget()
        {
            if (parent.getBody().getBody() != null)
            {
                // Flyers always pick a new point; walkers idle one time in three.
                if (Info.generator.Next(3) != 0 || flying)
                {
                    Vector2 body = Info.toVector2(parent.getBody().getBody().GetPosition());

                    // X is within -30 to 29 m of the current x; Y is always -30 to -1, absolute,
                    // not relative to the body.
                    this.target = new Vector2((Info.generator.Next(60) - 30 + body.X), (float)(Info.generator.Next(30) - 30));
                }
                else
                {
                    action = Info.AI_NONE;
                    // Idle lasts 0 to 19 whole seconds; a zero roll wanders again on the next update.
                    idleTimer = Info.generator.Next(20) * 1000;
                }
            }
            else
            {
                action = Info.AI_NONE;
                idleTimer = Info.generator.Next(20) * 1000;
            }
        }
        /// <summary>
        /// Set the general radius that the bees will wander from their target
        /// </summary>
        /// <param name="radius"></param>
        public void setWanderRadius(int radius)
        {
            defaultWanderRadius = radius;
        }

        /// <summary>
        /// Retrieve the wander radius from their target of this mob.
        /// </summary>
        /// <param name="radius"></param>
        /// <returns></returns>
        public int getWanderRadius(int radius)
        {
            return defaultWanderRadius;
        }

        /// <summary>
        /// This is a new AI method that runs a bit slower but is bulletproof
        /// </summary>
        private void goTo()
        {
          
            Vector2 goTo;
            if (action == Info.AI_PURSUE)
            {
                // A random offset of -1, 0 or 1 on each axis is added to the pursuer's own
                // position every frame to jitter the approach.
                Vector2 myPosition = Info.toVector2(parent.getBody().getBody().GetPosition()) + new Vector2(BeeStruction.Info.generator.Next(3) - 1, BeeStruction.Info.generator.Next(3) - 1);
                Vector2 myLinearVelocity = Info.toVector2(parent.getBody().getBody().GetLinearVelocity());
                // Pursuit assumes targetEnt and its body exist; unlike the seeking branch there is
                // no null check.
                Vector2 targetPosition = Info.toVector2(targetEnt.getBody().getBody().GetPosition());
                Vector2 targetLinearVelocity = Info.toVector2(targetEnt.getBody().getBody().GetLinearVelocity());
                float time = 0;
                // Lead time is the distance divided by the pursuer's own speed: 10 m at 5 m/s
                // predicts the target 2 s ahead. When standing still, a fixed 100 s lead is used.
                if (myLinearVelocity.Length() > 0)
                    time = Vector2.Distance(myPosition, targetPosition) / myLinearVelocity.Length();
                else
                    time = 100;
                Vector2 predictedPosition = targetPosition + targetLinearVelocity * time;

                Vector2 moveTo = predictedPosition - myPosition;
                // If the predicted point equals the jittered position, normalizing a zero vector
                // yields NaN components.
                Vector2 moveToNormalized = Vector2.Normalize(moveTo);
                // The unit perpendicular (y, -x) shifts the aim one meter to the side, so pursuers
                // curve in rather than meet head on.
                Vector2 left = new Vector2(moveToNormalized.Y, moveToNormalized.X * -1);
                moveTo += left;

                moveTo += myPosition;
                // The full speed is kept until within 1 m of the pursuit point.
                decelerationDistance = 1f;
                target = moveTo;
            }
            else if (isSeekingEnt && targetEnt != null && targetEnt.getBody() != null 
                && targetEnt.getBody().getBody() != null && targetEnt.getBody().getBody().GetShapeList() != null)
            {
                target = Info.toVector2(targetEnt.getBody().getBody().GetPosition()) + new Vector2(BeeStruction.Info.generator.Next(3) - 1, BeeStruction.Info.generator.Next(3) - 1);
                float radius = targetEnt.getBody().getBody().GetShapeList().GetSweepRadius();
                // Random spread within the target's sweep radius, truncated to whole units,
                // spreads seekers over the body; a radius under 1 gives Next(0, 0), which is
                // always 0.
                target += new Vector2(BeeStruction.Info.generator.Next(-(int)radius, (int)radius), BeeStruction.Info.generator.Next(-(int)radius, (int)radius));
            }

            goTo = target;
            //adjust the location so that we make them go places that pass the center so they bunch up
            if (!isSeekingEnt)
                goTo += new Vector2(Info.generator.Next(wanderRadius) - wanderRadius / 2, Info.generator.Next(wanderRadius) - wanderRadius / 2);
            Vector2 location = Info.toVector2(parent.getBody().getBody().GetPosition());

            Vector2 dist = goTo - location;
            float distance = dist.Length();
            

            //core ship controls
            float ramped = maxspeed * (distance / decelerationDistance);
            float clipped = Math.Min(ramped, maxspeed);

            // A distance of zero divides zero by zero, producing a NaN velocity.
            Vector2 DesiredVelocity = (clipped / distance) * dist;
            // dTerm above 1 overdamps the current velocity, reducing overshoot.
            Vector2 steeringForce = DesiredVelocity - Info.toVector2(parent.getBody().getBody().GetLinearVelocity()) * dTerm;
            // Ground creatures steer only horizontally; gravity and contacts handle vertical
            // motion.
            if (!flying)
                steeringForce.Y = 0;
            if (steeringForce.Length() > maxThrust)
            {
                steeringForce.Normalize();
                steeringForce *= maxThrust;
            }
            
            parent.getBody().applyForce(steeringForce, this.locationRelative);

            // Walkers compare only x within 2 m because they can't reach target heights; flyers
            // need true distance under 2.
            if (action == Info.AI_WANDER && ((flying && distance < 2) || (!flying && -2 < dist.X && dist.X < 2)))
            {
                randomTarget();
            }
        }


        //flees backwards
        private void flee()
        {
            Vector2 desiredVelocity;

            if (isSeekingEnt && targetEnt != null)
            {
                Vector2 myPosition = Info.toVector2(parent.getBody().getBody().GetPosition());
                Vector2 myLinearVelocity = Info.toVector2(parent.getBody().getBody().GetLinearVelocity());
                Vector2 targetPosition = Info.toVector2(targetEnt.getBody().getBody().GetPosition());
                Vector2 targetLinearVelocity = Info.toVector2(targetEnt.getBody().getBody().GetLinearVelocity());
                // This product is always overwritten by the branch below.
                float time = maxspeed * Vector2.Distance(myPosition, targetPosition);
                if (myLinearVelocity.Length() > 0)
                    time = Vector2.Distance(myPosition, targetPosition) / myLinearVelocity.Length();
                else
                    time = 100;
                // Fleeing runs from where the pursuer is predicted to be, using the same lead time
                // as pursuit.
                Vector2 predictedPosition = targetPosition + targetLinearVelocity * time;
                this.target = predictedPosition;
            }
            // Without an Ent to flee, the last stored target point is used. Being exactly on it
            // normalizes zero into NaN.
            desiredVelocity = Vector2.Normalize(Info.toVector2(parent.getBody().getBody().GetPosition()) - this.target) * maxspeed;

            // Unlike goTo, this force is neither damped nor clamped to maxThrust.
            Vector2 steeringForce = desiredVelocity - Info.toVector2(parent.getBody().getBody().GetLinearVelocity());
            if (!flying)
                steeringForce.Y = 0;
            parent.getBody().applyForce(steeringForce);
        }
    }
}
