/*
 * Lets a group of bee entities carry a parent entity back to the hive. Bees are queued by addBee.
 * Once a second, update moves every queued bee within reach into the carrying list, ties it to the
 * parent with a damped Box2D distance joint and sends it toward the hive waypoint. The same tick
 * checks whether the parent has reached the hive. If it has, the parent joins the hive, its bee
 * joints are destroyed and this system asks the parent to remove it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Box2DX.Collision;
using Box2DX.Common;
using Box2DX.Dynamics;
using System.Xml.Serialization;

namespace BeeStruction
{
    [Serializable, XmlRoot(Namespace = null, ElementName = "Carryable", IsNullable = true)]
    public class Carryable : system
    {
        [XmlIgnore]
        private Ent parent;
        /// <summary>
        /// A sweep radius of 1.3 gives 6.5, which is truncated to 6.
        /// </summary>
        private int numBeesNeeded; //Amount of bees needed in order to move the object, if collapse is true this is automatically computed.
        [XmlIgnore]
        private List<Ent> beesCarrying = new List<Ent>();
        [XmlIgnore]
        private List<Ent> beesSeeking = new List<Ent>();
        [XmlIgnore]
        private List<Joint> beeJoints = new List<Joint>();

        private long updateTime = 1000; //update every 1000 milliseconds or 1 second.
        private long updateCounter = 0; //counter

        public Carryable()
        {
        }

        public Carryable(Ent parent)
        {
            setParent(parent);
            computeBeesNeeded();
        }

        public int getType() { return Info.CARRYABLE; }

        public Ent getParent() { return parent; }
        public void setParent(Ent p) { parent = p; }

        public void loadAssets()
        {
            computeBeesNeeded();
        }

        public void render(Microsoft.Xna.Framework.GameTime delta)
        {
        }

        public void update(Microsoft.Xna.Framework.GameTime delta)
        {
            // The test is strictly greater and the reset drops any overshoot, so with 16 ms frames
            // the work runs once every 63 frames, after 1008 ms.
            updateCounter += delta.ElapsedGameTime.Milliseconds;
            if (updateCounter > updateTime)
            {
                updateBees();
                checkForFreeze();
                updateCounter = 0;
            }
        }
        //Called by the temp system (bee generator) to add bees that want to help.
        public void addBee(Ent ent)
        {
            beesSeeking.Add(ent);
        }
        public void clearBees()
        {
            beesCarrying.Clear();
            beesSeeking.Clear();
            // A joint is destroyed only if it is still in the world's joint list. Each entry is
            // cast to DistanceJoint, which holds because updateBees creates only distance joints.
            foreach (DistanceJoint j in beeJoints)
            {
                Joint j2 = Game.getPhysics().getWorld().GetJointList();
                while (j2 != null)
                {
                    if (j2 == j) Game.getPhysics().getWorld().DestroyJoint(j);
                    j2 = j2.GetNext();
                }
            }
            beeJoints.Clear();
        }
        public void checkForFreeze()
        {
            //If the object is in the waypoint
            if(parent.hasSys(Info.WAYPOINT) )
            {
                BeeHive bh = Game.debugBeeHive;
                // The parent freezes when its last position, less its sweep radius, is under 0.75
                // from the hive spawn point, or when the hive reports an intersection. A centre
                // 2.5 away with radius 2 gives 0.5, so it freezes.
                if (Vector2.Distance(parent.getBody().lastPosition, bh.spawnPos) - parent.getBody().getBody().GetShapeList().GetSweepRadius() < 0.75f || bh.intersects(parent.getBody()))
                {
                   
                    Team t = (Team)(parent.getSystem(Info.TEAM));
                    t.setTeam(Info.BEE_TEAM);
                    // Health is sized from the current mass, so it has to be built before the mass
                    // is zeroed below.
                    Health h = new Health(parent, parent.getBody().getBody().GetMass());
                    parent.addSystemAtRuntime(h);

                    parent.getBody().body.SetMass(new MassData());
                    Waypoint wp = (Waypoint)(parent.getSystem(Info.WAYPOINT));
                    wp.releaseBees();
                    bh.bodiesInhive.Add(parent.getBody());
                    // A 0.5 by 0.5 quadtree item keyed by the parent's ID is stored on the hive
                    // and then inserted into the shared bee tree.
                    Game.debugBeeHive.beeCollisions.Add(parent.getID(), new QuadTreePositionItem<Ent>(parent, parent.getBody().lastPosition, new Vector2(0.5f, 0.5f)));
                    Game.beeTree.Insert(Game.debugBeeHive.beeCollisions[parent.getID()]);
                    if (parent.hasSys(Info.FLAMMABLE))
                    {
                        //Set this ent's temperature to zero.
                        Flammable f = ((Flammable)(parent.getSystem(Info.FLAMMABLE)));
                        f.setTemp(0.0f);
                    }
                    clearBees();
                    parent.removeSystemLater(this);
                }
             
            }
        }
        public void updateBees()
        {
            // Moved bees are removed after the loop, because removing from beesSeeking while
            // iterating it would throw.
            List<Ent> beesTransfer = new List<Ent>();
            foreach (Ent e in beesSeeking)
            {
                // The count is checked before each add, so up to 21 bees can be attached.
                if (beesCarrying.Count <= 20)
                {
                    // Bees out of reach stay queued and are tried again on the next tick.
                    if (Vector2.Distance(parent.getBody().lastPosition, e.getBody().lastPosition) <= Info.CARRY_BUFFER_RANGE + (parent.getBody().getBody().GetShapeList().GetSweepRadius()))
                    {
                        Ai ai = (Ai)(e.getSystem(Info.AISYSTEM));
                        beesCarrying.Add(e);
                        beesTransfer.Add(e);
                        ai.isCarrying = true;
                        ai.goTo(Game.debugBeeHiveWaypoint.parent);
                        DistanceJointDef d = new DistanceJointDef();
                        d.Body1 = parent.getBody().getBody();
                        d.Body2 = e.getBody().getBody();
                        d.DampingRatio = 0.95f; //Boing....
                        // With radius 2 the rest length falls between 0.1 and 2.1.
                        d.Length = (float)Info.generator.NextDouble() * (parent.getBody().getBody().GetShapeList().GetSweepRadius()) + 0.1f;
                        beeJoints.Add(Game.getPhysics().getWorld().CreateJoint(d));
                    }
                }
            }
            foreach (Ent e in beesTransfer) { beesSeeking.Remove(e); }
        }

        public void computeBeesNeeded()
        {
            // With no parent or no Box2D body, the count keeps its previous value, which is zero
            // by default.
            if (!(parent == null || parent.getBody().getBody() == null))
            {
                float radius = parent.getBody().getBody().GetShapeList().GetSweepRadius();
                numBeesNeeded = (int)(radius * 5.0f);
            }
        }
    }
}
