/*
 * A serializable template for an ent. It holds either a file path to reload from, or one field per
 * system type copied out of a live ent. The constructor captures an ent this way, and makeEnt
 * builds an ent from it, cloning the systems so no ent shares them with the template. makeList
 * gathers the system fields into a list in a fixed order, which is the order they are added to the
 * ent. Because the list is not serialized, it must be rebuilt after deserialization or after any
 * field changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace BeeStruction
{
    [Serializable()]
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "EntDefinition")]
    public class EntDefinition {

        //ENTS
        public Mechafarmer mechafarm;
        public Ai aiSystem;
        public Animation animation;
        public EntReleaser entReleaser;
        public Material material;
        public PhysBody physBody;
        public Sprite sprite;
        public Attack attack;
        public BeeHive beeHive;
        public Carryable carryable;
        public Flammable flammable;
        public Flee flee;
        public Health health;
        public ParticleEffect particleEffect;
        public Team team;
        public AnimationSystem animationSystem;
        public DeathTrigger deathTrigger;
        public Voice voice;

        public string name;
        public Vector2 spawnLocation;

        public string filePath = "";
        public bool loadedFromFile = false;

        [XmlIgnore]
        private List<system> stuff = new List<system>();

        public EntDefinition() {

        }

        public EntDefinition(Ent e, string filepath, bool loadedFromFile, Vector2 spawnLocation) {
            filePath = filepath;
            this.loadedFromFile = loadedFromFile;
            this.spawnLocation = spawnLocation;

            // An ent with a file name overrides the path and flag passed in, so it is saved as a
            // reference to that file.
            if (!e.fileName.Equals("")) {
                filePath = e.fileName;
                this.loadedFromFile = true;
            }

            // Systems are copied only from ents without a file. The fields of a file-backed
            // definition stay null.
            if (e.fileName.Equals("")) {
                mechafarm = (Mechafarmer)e.getSystem(Info.MECHAFARMER);
                aiSystem = (Ai)e.getSystem(Info.AISYSTEM);
                animation = (Animation)e.getSystem(Info.ANIMATION);
                animationSystem = (AnimationSystem)e.getSystem(Info.ANIMATION_SYSTEM);
                deathTrigger = (DeathTrigger)e.getSystem(Info.DEATH_TRIGGER);
                entReleaser = (EntReleaser)e.getSystem(Info.ENTRELEASER);
                material = (Material)e.getSystem(Info.MATERIAL);
                physBody = (PhysBody)e.getSystem(Info.PHYSBODY);
                sprite = (Sprite)e.getSystem(Info.SPRITE);
                attack = (Attack)e.getSystem(Info.ATTACK);
                beeHive = (BeeHive)e.getSystem(Info.BEEHIVE);
                carryable = (Carryable)e.getSystem(Info.CARRYABLE);
                flammable = (Flammable)e.getSystem(Info.FLAMMABLE);
                flee = (Flee)e.getSystem(Info.FLEE);
                health = (Health)e.getSystem(Info.HEALTH);
                particleEffect = (ParticleEffect)e.getSystem(Info.PARTICLE);
                team = (Team)e.getSystem(Info.TEAM);
                voice = (Voice)e.getSystem(Info.VOICE);
            }
            makeList();
        }

        public void makeList() {
            // Each call builds a fresh list, so repeated calls do not duplicate entries. Absent
            // systems go in as null, and makeEnt skips them.
            stuff = new List<system>();
            // The order here is the order addSystem receives the systems, with physBody first.
            stuff.Add(physBody);
            stuff.Add(animation);
            stuff.Add(animationSystem);
            stuff.Add(deathTrigger);
            stuff.Add(entReleaser);
            stuff.Add(material);
            stuff.Add(aiSystem);
            stuff.Add(sprite);
            stuff.Add(attack);
            stuff.Add(beeHive);
            stuff.Add(carryable);
            stuff.Add(flammable);
            stuff.Add(flee);
            stuff.Add(health);
            stuff.Add(particleEffect);
            stuff.Add(team);
            stuff.Add(voice);
            stuff.Add(mechafarm);
        }

        public Ent makeEnt(Vector2 position) {
            // File-backed definitions ignore their system fields and reload from the file at the
            // given position.
            if (loadedFromFile) return Game.fileSystem.loadEnt(filePath, position);
            // Each ent gets its own copy of the template's systems, so one template can spawn many.
            EntDefinition copy = Game.fileSystem.DeepClone(this);
            // The list is rebuilt on the clone so that it holds the cloned systems, not this
            // template's.
            copy.makeList();
            Ent ent = new Ent();
            foreach (system s in copy.stuff) {
                if (s != null) {
                    ent.addSystem(s);
                }
            }

            // With a body, lastPosition takes the requested position; without one, it takes
            // spawnLocation. getBody is called in both cases.
            if (ent.hasSys(Info.PHYSBODY))
                ent.getBody().lastPosition = position;
            else ent.getBody().lastPosition = spawnLocation;

            // setParents runs on both sides of loadAssets: first so systems have their ent while
            // loading, then to reapply the ent after loading.
            ent.setParents();
            ent.loadAssets();
            ent.setParents();

            // A name set during building or loading is kept; otherwise the template's name is
            // used.
            if (ent.name == "") ent.name = name;

            return ent;
        }
    }
}
