/*
 * A game entity that owns a list of components, each implementing system, and keeps one flag per
 * system type so type checks skip the list scan. Each frame update runs every system and only then
 * applies the additions and removals queued during that pass, while render draws only the systems
 * whose type maps to the requested layer. The physics body is also cached in its own field, and
 * die tears the entity down through its waypoint, releaser, trigger and physics systems before
 * removing it from the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Box2DX;
using Box2DX.Collision;
using Box2DX.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury;

namespace BeeStruction
{
    [XmlRoot("Ent", IsNullable = true)]
    [Serializable]
    public class Ent
    {
        public int ID;
        public int type;
        private PhysBody body;
        public bool isSelectable = true;
        public bool initializedonStart=false;

        public string name = "";
        public string fileName = "";

        [XmlIgnore]
        public List<system> systems = new List<system>(); 
        /// <summary>
        /// Indexed by the value getType returns, so every system type must be below
        /// Info.NUMSYSTEMS; addSystem and removeSystem keep it in step with systems, and die clears
        /// the physics flag on its own.
        /// </summary>
        bool[] hasSystem = new bool[Info.NUMSYSTEMS];

        int deathcounter = 500;
        [XmlIgnore]
        Vector2 lastLinearVelocity = new Vector2(0,0);

        [XmlIgnore]
        public float lastAngularVelocity = 0;

        /// <summary>
        /// Holding lists that let systems be added or removed while update is looping over systems,
        /// where changing that list directly would throw.
        /// </summary>
        [XmlIgnore]
        List<system> systemsForAddition = new List<system>();
        [XmlIgnore]
        List<system> systemsForDeletion = new List<system>();

        public Ent()
        {
            this.ID = Info.nextID();
        }



        public Ent(int t)
        {
            this.type = t;
        }

        /**
         * Grabbers
         */
        public int getID()
        {
            return ID;
        }

        public int getType()
        {
            return type;
        }

        public bool hasSys(int s)
        {
            return hasSystem[s];
        }

        public void setFileName(string n)
        {
            fileName = n;
        }







        //calls upon updates for all systems


        public void update(GameTime delta)
        {

            foreach (system s in systems)
            {
                s.update(delta);
            }

            // Queued changes are applied only after every system has updated, so a system queued
            // for addition first updates next frame, and one queued for removal still ran this
            // frame.
            foreach (system s in systemsForAddition)
            {
                addSystem(s);
            }
            foreach (system s in systemsForDeletion)
            {
                removeSystem(s);
            }

            systemsForAddition.Clear();
            systemsForDeletion.Clear();

        }

        public void render(GameTime delta, int layer)
        {
            foreach (system s in systems)
            {
                // Info.getLayer maps each system type to a layer, so a system draws only in the
                // pass whose layer matches its type.
                if (Info.getLayer(s.getType()) == layer)
                {
                    s.render(delta);
                }
            }
        }

        /**
         * Returns the system of the given type, or null if the ent has none.
         */
        public system getSystem(int index)
        {
            // Answered from the cached field before the flag check, so after die clears the
            // physics flag this still returns the body.
            if (index == Info.PHYSBODY)
                return body;

            if (!hasSys(index))
                return null;
            
            foreach (system s in systems)
            {
                if (s.getType() == index)
                {
                    return s;
                }
            }

            return null;
        }

        public FRect getBoundingRect()
        {
            if (!hasSys(Info.PHYSBODY))
                return new FRect(1,1,1,1);

            AABB aabb;

            PhysBody body = (PhysBody)getSystem(Info.PHYSBODY);
            // Only the first shape in the body's shape list is measured, with the identity
            // transform, so rotation is ignored and lastPosition is added afterwards. For lower
            // (-1,-2), upper (1,2) and lastPosition (10,5) the arguments are 3, 9, 7, 11: lower Y,
            // lower X, upper Y, upper X.
            body.getBody().GetShapeList().ComputeAABB(out aabb, XForm.Identity);
            return new FRect(aabb.LowerBound.Y + body.lastPosition.Y, aabb.LowerBound.X + body.lastPosition.X, aabb.UpperBound.Y + body.lastPosition.Y, aabb.UpperBound.X + body.lastPosition.X);
        }

        public FRect getBoundingRect(float scale)
        {
            if (!hasSys(Info.PHYSBODY))
                return new FRect(1,1,1,1);

            AABB aabb;

            PhysBody body = (PhysBody)getSystem(Info.PHYSBODY);
            body.getBody().GetShapeList().ComputeAABB(out aabb, XForm.Identity);
            // Local bounds are scaled before the offset, so scale 2 on the same example gives 1,
            // 8, 9, 12.
            return new FRect(aabb.LowerBound.Y * scale + body.lastPosition.Y, aabb.LowerBound.X * scale + body.lastPosition.X, aabb.UpperBound.Y * scale + body.lastPosition.Y, aabb.UpperBound.X * scale + body.lastPosition.X);
        }

        public void loadAssets()
        {
            foreach (system s in systems)
            {
                s.loadAssets();
            }
        }


        /// <summary>
        /// Reaches only the systems already in the list, so it must run after they are added.
        /// </summary>
        public void setParents()
        {
            foreach (system s in systems)
            {
                s.setParent(this);
            }
        }
        /**
         * Release da bees too
         */
        public void die()
        {
            // Bees, held ents and the death trigger are handled while the body is still in the
            // physics world; it is removed and its flag cleared only afterwards, and the ent
            // leaves the game before any bee entry for its ID is destroyed.
            if(hasSys(Info.WAYPOINT))
                ((Waypoint)getSystem(Info.WAYPOINT)).releaseBees();
            if (hasSys(Info.PHYSBODY))
                if (Game.debugBeeHive.bodiesInhive.Contains((PhysBody)getSystem(Info.PHYSBODY)))
                {
                    Game.debugBeeHive.bodiesInhive.Remove((PhysBody)getSystem(Info.PHYSBODY));
                }
            if (hasSys(Info.ENTRELEASER))
            {
                ((EntReleaser)getSystem(Info.ENTRELEASER)).releaseEnts();
            }
            if (hasSys(Info.DEATH_TRIGGER))
            {
                ((DeathTrigger)getSystem(Info.DEATH_TRIGGER)).trigger();
            }
            if (hasSys(Info.PHYSBODY))
            {

                Game.getPhysics().remove(getBody());
                hasSystem[Info.PHYSBODY] = false;
            }
            Game.removeEnt(this);

            if (Game.debugBeeHive.bees.ContainsKey(getID()))
                Game.debugBeeHive.destroyBee(this);
        }


        /**
         * Systems
         */

        public void addSystemAtRuntime(system s)
        {
            // Safe to call from inside a system's update; the system joins at the end of the
            // current update pass.
            systemsForAddition.Add(s);
        }

        public void addSystem(system s)
        {
            systems.Add(s);
            int index = s.getType();
            hasSystem[index] = true;
            if(s.getType() == Info.PHYSBODY)
                body = (PhysBody)s;
        }


        public void removeSystemLater(system s)
        {
            systemsForDeletion.Add(s);
        }
        /** does not return anything to you. */
        public void removeSystem(system s)
        {
            if (systems.Remove(s))
            {
                int index = s.getType();
                // The flag stays while another system of the same type remains.
                hasSystem[index] = systems.Exists(other => other.getType() == index);
                if (s.getType() == Info.PHYSBODY)
                    body = null;
            }
            
        }

        /** Team logic..... determines an 'enemy' */
        public bool isEnemy(Ent ent)
        {
            // Ents without a Team system count as Info.NEUTRAL_TEAM, so two of them are never
            // enemies, while a neutral ent is an enemy of every teamed one.
            return getTeam() != ent.getTeam();
        }

        public int getTeam()
        {
            if (!hasSys(Info.TEAM))
                return Info.NEUTRAL_TEAM;

            return ((Team)getSystem(Info.TEAM)).getTeam();
        }

        public Sprite getSprite(){ return (Sprite)getSystem(Info.SPRITE); }
        public PhysBody getBody() { return body; }


    }



}
