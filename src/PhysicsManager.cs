/*
 * Builds the Box2DX world, steps it at a fixed rate and answers collision queries from the contact
 * points the world reports. The world is bounded by a box centred on the origin, so a world size
 * of 800 by 600 gives bounds from -400 to 400 and from -300 to 300, with gravity Info.GRAVITY
 * along Y. Because the manager is its own contact listener, each step fills contacts, and the
 * query methods scan that list, matching a PhysBody by the first shape of its body. PhysBody calls
 * getWorld to create bodies and remove to destroy them.
 */
using System;
using System.Collections.Generic;
using Box2DX;
using Box2DX.Common;
using Box2DX.Collision;
using Box2DX.Dynamics;
using Microsoft.Xna.Framework;


namespace BeeStruction {
    /// <summary>
    /// Receives contact callbacks from the world it creates, so contacts holds the points that
    /// began or went on touching during the most recent step.
    /// </summary>
    public class PhysicsManager : ContactListener{
        
        private World world;
        /// <summary>
        /// Cleared before each step, so queries see only points from the latest step.
        /// </summary>
        private List<ContactPoint> contacts;
        private List<PhysBody> bodies;
        
        public PhysicsManager(Vector2 worldSize) {
            AABB aabb = new AABB();
            aabb.LowerBound.Set(-worldSize.X / 2.0f, -worldSize.Y / 2.0f);
            aabb.UpperBound.Set(worldSize.X / 2.0f, worldSize.Y / 2.0f);
            
            world = new World(aabb, new Vec2(0.0f, (float)Info.GRAVITY), true);
            contacts = new List<ContactPoint>();
            bodies = new List<PhysBody>();
            
            world.SetContactListener(this);
            world.SetWarmStarting(true);
        }


        /// <summary>
        /// Counts contact points in which the body's first shape is Shape2 and the other shape is
        /// not a sensor; touching two solid shapes at one point each gives 2.
        /// </summary>
        public int numCollisions(PhysBody bodyA) {
            int collisions = 0;
            foreach(ContactPoint c in contacts) {
                if (c.Shape2.Equals(bodyA.getBody().GetShapeList())) {
                    if(!c.Shape1.IsSensor) collisions ++;
                }

            }
            return collisions;
        }
        /// <summary>
        /// A Body is added once per matching contact point, so a neighbour touching at two points
        /// appears twice.
        /// </summary>
        public List<Body> collisionsOf(PhysBody bodyA) {
            List<Body> collisions = new List<Body>();
            foreach(ContactPoint c in contacts) {
                if (c.Shape1.Equals(bodyA.getBody().GetShapeList())) {
                    if(!c.Shape2.IsSensor) collisions.Add(c.Shape2.GetBody());
                }
                if (c.Shape2.Equals(bodyA.getBody().GetShapeList())) {
                    if(!c.Shape1.IsSensor) collisions.Add(c.Shape1.GetBody());
                }
                
            }
            return collisions;
        }

        /// <summary>
        /// True when some contact point joins the first shapes of the two bodies, in either order;
        /// sensor shapes count here too.
        /// </summary>
        public bool collides(PhysBody bodyA, PhysBody bodyB) {
            foreach(ContactPoint c in contacts) {
                if (c.Shape1.Equals(bodyA.getBody().GetShapeList()) || c.Shape2.Equals(bodyA.getBody().GetShapeList())) {
                    if (c.Shape1.Equals(bodyB.getBody().GetShapeList()) || c.Shape2.Equals(bodyB.getBody().GetShapeList())) {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Does nothing when the PhysBody has no body yet; otherwise destroys the body and drops
        /// the PhysBody from bodies.
        /// </summary>
        public void remove(PhysBody phys) {
            if (world != null && phys != null && phys.getBody() != null) {
                world.DestroyBody(phys.getBody());
                bodies.Remove(phys);
            }
        }
        public World getWorld() {
            return world;
        }
        
        public override void Add(ContactPoint point) {
            base.Add(point);
            contacts.Add(point);
        }
        public override void Persist(ContactPoint point) {
            base.Persist(point);
            contacts.Add(point);
        }
        public override void Remove(ContactPoint point) {
            base.Remove(point);
            contacts.Remove(point);
        }

        public void Add(PhysBody body) {
            bodies.Add(body);
        }
        /// <summary>
        /// Steps a fixed 1/60 s whatever time has passed, with 5 velocity iterations and 5 / 2 = 2
        /// position iterations.
        /// </summary>
        public void update(GameTime t) {

            float delta = 1.0f / 60.0f;

            int velocityIterations = 5;
            int positionIterations = velocityIterations / 2;

            // Contacts are cleared before stepping so the listener refills them with this step's
            // new and persisting points.
            contacts.Clear();
            world.Step(delta, velocityIterations, positionIterations);
        }
        public void render() {
        }
    
    }
}
