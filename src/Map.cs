using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BeeStruction
{
    /// <summary>
    /// Serialized with XmlSerializer, which needs the parameterless constructor and sets the public
    /// fields afterwards.
    /// </summary>
    [XmlRoot("Map", IsNullable = true)]
    [Serializable]
    public class Map
    {
        public List<EntDefinition> definedEnts;
        public ScrollingBackground scrollingBackground;
        public Vector2 worldSize;
        public EntDefinition beeHive;
        public Vector2 viewTopLeft;
        public Vector2 viewBottomRight;
        public BackgroundMusic backgroundMusic;
        public List<WorldEvent> worldEvents;
        public List<WorldEvent> textEvents;
        /// <summary>
        /// Not saved; Load and setViewBoundary rebuild it from the two serialized world-space
        /// corners.
        /// </summary>
        [XmlIgnore]
        public FRect viewBoundary;
        public TutorialText tutorialText;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fromRunningGame"></param>
        /// <param name="world"></param>
        /// <param name="viewBoundary"></param>
        public Map(bool fromRunningGame, Vector2 world, FRect viewBoundary)
        {
            //copy the previous map's view settings, and maintains them
            if (Game.currentMap != null)
            {
                this.viewBoundary = Game.currentMap.viewBoundary;
                this.viewTopLeft = Game.currentMap.viewTopLeft;
                this.viewBottomRight = Game.currentMap.viewBottomRight;
                worldEvents = Game.currentMap.worldEvents;
                textEvents = Game.currentMap.textEvents;
            }

            this.worldSize = world;
            if (fromRunningGame)
            {
                definedEnts = new List<EntDefinition>();

                //put all ents existing ent in the map, store as entdefs
                foreach (int entID in Game.Ents.Keys)
                {
                    Ent ent = Game.Ents[entID];

                    // Bees are left out because the BeeHive system owns them.
                    if (Game.debugBeeHive.bees.ContainsKey(ent.getID()))
                    {
                        continue; //handled by BeeHive system
                    }
                    EntDefinition def;
                    if (ent.hasSys(Info.PHYSBODY))
                        def = new EntDefinition(ent, ent.fileName, false, Info.toVector2(ent.getBody().getBody().GetPosition())); //creates ent def from ent
                    else
                        def = new EntDefinition(ent, ent.fileName, false, Vector2.Zero); //creates ent def from ent
                    // Ents with an empty file name also keep the body's last position and velocity
                    // in the definition.
                    if (ent.hasSys(Info.PHYSBODY) && ent.fileName.Equals(""))
                    {
                        def.physBody.lastPosition = Info.toVector2(ent.getBody().getBody().GetPosition());
                        def.physBody.lastVelocity = Info.toVector2(ent.getBody().getBody().GetLinearVelocity());

                    }
                    def.name = ent.name;
                    definedEnts.Add(def);
                }

                scrollingBackground = Game.scrollingBackground;

                // The first definition saved is taken as the hive, so the hive must be the first
                // ent enumerated; an empty list throws here.
                beeHive = definedEnts.ElementAt(0);
            }
            

            tutorialText = Game.tutorialText;
        }
        /// <summary>
        /// No arg constructor
        /// </summary>
        public Map()
        {
        }

        /// <summary>
        /// Updates the world events and the first pending text event.
        /// </summary>
        /// <param name="delta"></param>
        public void Update(GameTime delta)
        {

            // Removing from the list ends the loop with a return, since moving on over a changed
            // List throws. At most one world event finishes per call. A map saved with no events
            // has none.
            if (worldEvents != null)
            {
                foreach (WorldEvent wEvent in worldEvents)
                {
                    if(wEvent.Update(delta))
                    {
                        worldEvents.Remove(wEvent);
                        return;
                    }
                }
            }

            if (textEvents != null)
            {
                // Text events run one at a time: only the head is updated, and the next starts on
                // the following call.
                if (textEvents.Count > 0)
                {
                    if (textEvents[0].Update(delta))
                    {
                        textEvents.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// Loads a map.
        /// </summary>
        public void Load()
        {

            //delete all ents
            Game.Ents.Clear();
            Game.entsForAddition.Clear();
        
            //load the physical system
            Game.physics = null;
            // The previous physics world is dropped, and the new one is sized from the saved
            // worldSize.
            Game.physics = new PhysicsManager(worldSize);

            //teh hive
            Ent e = beeHive.makeEnt(beeHive.spawnLocation);

            foreach (EntDefinition def in definedEnts)
            {
                Game.addEnt(def.makeEnt(def.spawnLocation));
            }

            scrollingBackground.loadAssets();
            Game.scrollingBackground = scrollingBackground;

            Game.camera.Position = ((BeeHive)e.getSystem(Info.BEEHIVE)).spawnPos;

            // Relies on the hive's ent being the first one in Game.entsForAddition, which is why
            // the hive is built before the other definitions.
            Game.debugBeeHive = (BeeHive)Game.entsForAddition.ElementAt(0).getSystem(Info.BEEHIVE);


            Game.input = new Input();

            viewBoundary = new FRect(Info.WorldToScreen(viewTopLeft), Info.WorldToScreen(viewBottomRight));

            Game.tutorialText = tutorialText;

            // A map with no music keeps whatever Game.backgroundMusic already holds.
            if (backgroundMusic != null)
            {
                Game.backgroundMusic = backgroundMusic;
                Game.backgroundMusic.loadAssets();
            }


            Game.config.Init();
        }

        public void setViewBoundary(Vector2 topLeft, Vector2 bottomRight)
        {
            
            viewTopLeft = topLeft;
            viewBottomRight = bottomRight;
            // Keeps the saved world corners and the screen-space rectangle in step.
            viewBoundary = new FRect(Info.WorldToScreen(viewTopLeft), Info.WorldToScreen(viewBottomRight));
        }

        
    }
}
