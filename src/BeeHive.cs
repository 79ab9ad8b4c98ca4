/*
 * Runs a bee hive as an entity system. Each update derives the bee cap from the mass of the hive's
 * physics bodies and a spawn interval from that cap, then spawns bees at a random hive body while
 * a millisecond counter allows. spawnBee registers each new bee with the game, a debug waypoint,
 * the bees dictionary and a quad tree. update keeps the quad-tree positions current, and
 * destroyBee undoes those registrations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;


namespace BeeStruction
{
    [Serializable]
    [XmlRoot(Namespace=null,IsNullable=true, ElementName="BeeHive")]
    public class BeeHive : system
    {
        [XmlIgnore]
        public Ent parent;

        public Vector2 spawnPos;

        [XmlIgnore]
        public Dictionary<int, Ent> bees = new Dictionary<int, Ent>();
        [XmlIgnore]
        public List<Ent> waypoints = new List<Ent>();
        [XmlIgnore]
        public List<Ent> unfilledWaypoints = new List<Ent>();

        /// <summary>
        /// Milliseconds accumulated toward the next spawn, while spawnSpeed is the number of
        /// milliseconds each bee consumes.
        /// </summary>
        public int spawnCounter;
        public int spawnSpeed;

        public int maxBees;

        [XmlIgnore]
        public Dictionary<int, QuadTreePositionItem<Ent>> beeCollisions = new Dictionary<int, QuadTreePositionItem<Ent>>();

        /// <summary>
        /// Bodies making up the hive: their masses set the cap, and their positions serve as spawn
        /// points and as the shape tested by intersects.
        /// </summary>
        [XmlIgnore]
        public List<PhysBody> bodiesInhive = new List<PhysBody>();

        [XmlIgnore]
        private float freezeRadius = 10f;

        public BeeHive()
        {
            bees = new Dictionary<int, Ent>();
            waypoints = new List<Ent>();
            unfilledWaypoints = new List<Ent>();
            bodiesInhive = new List<PhysBody>();
            beeCollisions = new Dictionary<int, QuadTreePositionItem<Ent>>();

            freezeRadius = 10f;
        }

        /// <summary>
        /// Spawns numBees bees at location right away. The first update recomputes maxBees and
        /// spawnSpeed from the hive bodies, replacing the values passed here.
        /// </summary>
        public BeeHive(Ent parent, Vector2 location, int numBees, int spawnSpeed, int maxBees)
        {
            this.parent = parent;
            spawnPos = location;


            this.spawnSpeed = spawnSpeed;
            this.maxBees = maxBees;
           
            for (int i = 0; i < numBees; i++)
                spawnBee();
        }

        /// <summary>
        /// The cap is 30 percent of total hive mass plus 50, truncated: bodies totalling 100 give
        /// 80 bees, and an empty hive gives 50.
        /// </summary>
        private void setMaxBees()
        {
            double totalMass = 0;

            if (bodiesInhive != null)
            {
                for (int i = 0; i < bodiesInhive.Count; i++)
                {
                    totalMass += bodiesInhive.ElementAt(i).mass;
                }
            }

            maxBees = (int)(totalMass * 0.3) + 50;
        }

        /// <summary>
        /// The interval drops by half a millisecond per allowed bee from 500, floored at 200:
        /// maxBees 80 gives 460 ms, and any cap of 602 or more gives 200.
        /// </summary>
        private void setSpawnRate()
        {
            if (500 - (int)(maxBees * 0.5) < 200)
                spawnSpeed = 200;
            else
                spawnSpeed = 500 - (int)(maxBees * 0.5);
        }
   
        public int getType()
        {
            return Info.BEEHIVE;
        }

        public Ent getParent()
        {
            return parent;
        }

        public void setParent(Ent p)
        {
            parent = p;
        }

        public void loadAssets()
        {

        }

        public void render(GameTime delta)
        {

        }

        public void update(GameTime delta)
        {
            setMaxBees();
            setSpawnRate();
            randomSpawnPos();

            // A large counter spawns several bees in one frame: with spawnSpeed 475 and a counter
            // of 1000, two bees spawn and 50 ms remain.
            while (spawnCounter >= spawnSpeed && bees.Count < maxBees)
            {
                spawnBee();
                spawnCounter -= spawnSpeed;
            }

            // The counter only grows while under the cap, so time spent full does not bank extra
            // spawns.
            if (bees.Count < maxBees)
                spawnCounter += delta.ElapsedGameTime.Milliseconds;

            // Milliseconds is the 0-999 component of total game time, so this refresh runs only on
            // frames where that component is exactly 0 or 500.
            if (delta.TotalGameTime.Milliseconds % 500 == 0)
            {
                foreach(int beeID in beeCollisions.Keys)
                {
                    // IDs no longer in bees take the position of any hive body whose parent has
                    // that ID.
                    if (bees.ContainsKey(beeID))
                    {
                        beeCollisions[beeID].Position = bees[beeID].getBody().lastPosition;
                    }
                    else
                    {
                        foreach (PhysBody item in bodiesInhive)
                        {
                            if (item.parent.getID() == beeID)
                            {
                                beeCollisions[beeID].Position = item.lastPosition;
                            }
                        }
                    }
                }
            }
        }

        public void randomSpawnPos()
        {
            if (bodiesInhive.Count > 0)
            {
                int randIndex = Info.generator.Next(bodiesInhive.Count);
                PhysBody item = bodiesInhive.ElementAt(randIndex);
                spawnPos = item.lastPosition;
            }
        }

        public Ent randomItem()
        {
            if (bodiesInhive.Count > 0)
            {
                int randIndex = Info.generator.Next(bodiesInhive.Count);
                PhysBody item = bodiesInhive.ElementAt(randIndex);
                return item.parent;
            }
            else
                return parent;
        }


        /// <summary>
        /// Builds a bee at spawnPos; its quad-tree item is a 0.1 by 0.1 box that update moves
        /// later.
        /// </summary>
        public Ent spawnBee()
        {
            Ent ent = new Ent();

            PhysBody physBody = new PhysBody(ent, spawnPos, 0.01f, 1f, false, true, Info.BEE_TEAM, Info.getMaskBits(Info.BEE_TEAM));
            physBody.lastPosition = spawnPos;

            ent.addSystem(physBody);

            ent.name = "bee";

            Ai ai = new Ai(ent, 150f, (float)Info.generator.NextDouble() * 50 + 75, 50f, true);
            ent.addSystem(ai);
                Sprite sprite = new Sprite(Game.bee);
                sprite.rotatesWithParent = true;
                sprite.parent = ent;
                sprite.simpleRotation = true;
                sprite.setPosition(spawnPos);
                sprite.setLayer(1f);
                ent.addSystem(sprite);

            Attack attack = new Attack(ent, 1f, 1f);
            ent.addSystem(attack);

            Team entTeam = new Team(ent, Info.BEE_TEAM);
            ent.addSystem(entTeam);

            Game.addEnt(ent);
            Game.debugBeeHiveWaypoint.addBee(ent);
            bees.Add(ent.getID(), ent);

            beeCollisions.Add(ent.getID(), new QuadTreePositionItem<Ent>(ent, new Vector2(spawnPos.X, spawnPos.Y), new Vector2(.1f, 0.1f)));
            Game.beeTree.Insert(beeCollisions[ent.getID()]);

            Health health = new Health(ent, 10);
            ent.addSystem(health);

            // This releaser holds no ents, so releasing it only fires the dead-bee particle effect
            // at the bee's position.
            EntReleaser sourceHealthDeath = new EntReleaser(ent, new List<Ent>(), 0f);

            List<string> dpartName = new List<string>();
            dpartName.Add("Particles/deadbee");

            sourceHealthDeath.pfx = new ParticleEffect(ent, dpartName);

            ent.addSystem(sourceHealthDeath);
            
            return ent;
        }

        /// <summary>
        /// The bee must carry an Ai system. Its home waypoint is told separately only when it is
        /// not the debug waypoint already handled.
        /// </summary>
        public void destroyBee(Ent bee)
        {
            Ai ai = (Ai)bee.getSystem(Info.AISYSTEM);
            bees.Remove(bee.getID());
            Game.debugBeeHiveWaypoint.removeBee(bee);
            if (ai.getHome() != Game.debugBeeHiveWaypoint)
                ai.getHome().removeBee(bee);

            // Every quad-tree item whose parent is the bee is deleted from the tree before the
            // bee's entry is dropped.
            foreach (int key in beeCollisions.Keys)
            {
                if (beeCollisions[key].Parent == bee)
                {
                    beeCollisions[key].Delete();
                }
            }

            beeCollisions.Remove(bee.getID());
        }

        /// <summary>
        /// True when other lies within 1.1 times the summed sweep radii of any hive body: radii 2
        /// and 3 match at a distance of 5.5 or less.
        /// </summary>
        public bool intersects(PhysBody other)
        {
            foreach (PhysBody item in bodiesInhive)
            {
                if (Vector2.Distance(other.lastPosition, item.lastPosition) <= (other.getBody().GetShapeList().GetSweepRadius() + item.getBody().GetShapeList().GetSweepRadius()) * 1.1)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
