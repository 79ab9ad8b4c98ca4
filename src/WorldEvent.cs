/*
 * Describes a scripted level event that is loaded from XML: a trigger condition paired with one
 * action. Update runs once per tick and, when the condition holds, calls Trigger and returns true;
 * otherwise it returns false. Trigger dispatches on actionType, reads its arguments from the
 * strings in actionValues, and acts on static Game state such as tutorial text, music, camera
 * zoom, the loaded map and the entity list. Conditions are read from the same static Game state,
 * mostly the debug bee hive and the entity table.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace BeeStruction
{
    [Serializable()]
    [XmlRoot(IsNullable = true, ElementName="WorldEvent", Namespace=null)]
    public class WorldEvent
    {
        public int triggerType;
        public float triggerValue;
        public string triggerString;
        public int actionType;
        public int msToTrigger;
        /// <summary>
        /// These are positional string arguments whose meaning depends on actionType and which are
        /// parsed when the event fires.
        /// </summary>
        public List<string> actionValues;
        /// <summary>
        /// This is not serialized state; it starts at 0 and only grows.
        /// </summary>
        private int msSinceLastTextUpdate = 0;

        public WorldEvent(){
        }

        public void Trigger(){
            if(this.actionType == Info.EVENT_ACTION_TEXT){
                Game.tutorialText.next();
            }
            else if(this.actionType == Info.EVENT_ACTION_MUSIC_CHANGE){
                // The first value is parsed as an integer song index; text that is not an integer
                // makes int.Parse throw.
                int songInd = int.Parse(actionValues.ElementAt(0));
                Game.backgroundMusic.setSong(songInd);
            }
            else if(this.actionType == Info.EVENT_ACTION_RESCALE){
                Vector2 startRelative = new Vector2(float.Parse(actionValues[0]), float.Parse(actionValues[1]));
                Vector2 endRelative = new Vector2(float.Parse(actionValues[2]), float.Parse(actionValues[3]));
                Game.currentMap.setViewBoundary(startRelative, endRelative);
                float newMinZoom = float.Parse(actionValues[4]);
                // For example, with an old minZoom of 1 and a new one of 0.5, the rate is 2, so
                // the zoom velocity is set to 1000.
                float decreaseRate = (Game.cameraController.minZoom / newMinZoom);
                Game.cameraController.minZoom = newMinZoom;
                Game.cameraController.setZoomVelocity(decreaseRate * 500);
            }
            else if(this.actionType == Info.EVENT_ACTION_LOAD_MAP){
                Game.loadMap(actionValues[0]);

            }
            else if(actionType == Info.EVENT_ACTION_SPAWN_ENT){
                // The values are the entity file name, then its x and y position.
                Vector2 pos = new Vector2(float.Parse(actionValues[1]), float.Parse(actionValues[2]));
                Ent ent = Game.fileSystem.loadEnt(actionValues[0], pos);
                ent.getBody().init(pos, new Vector2(0f,0f));
                ent.fileName = actionValues[0];
                Game.addEnt(ent);
            }
            else{
                // An actionType that matches no case throws an exception instead of being ignored.
                throw new Exception("No action type with ID: " + actionType);
            }
        }

        /// <summary>
        /// A true result means the action has run during this call.
        /// </summary>
        public bool Update(GameTime delta){
            msSinceLastTextUpdate += delta.ElapsedGameTime.Milliseconds;
            // A positive msToTrigger acts as a delay that blocks every trigger type until that
            // many milliseconds have accumulated; a value of 0 or less means no delay.
            if((this.msToTrigger > 0 && msSinceLastTextUpdate < this.msToTrigger)){
                return false;
            }
            if(triggerType == Info.EVENT_TRIGGER_MS_SINCE_TEXT){
                msSinceLastTextUpdate += delta.ElapsedGameTime.Milliseconds;
                if(msSinceLastTextUpdate > this.msToTrigger){
                    Trigger();
                    return true;
                }

            }
            else if(triggerType == Info.EVENT_TRIGGER_HIVE_BODIES){
                if(Game.debugBeeHive.bodiesInhive.Count >= this.triggerValue){
                    Trigger();
                    return true;
                }
            }
            else if(triggerType == Info.EVENT_TRIGGER_NUM_BEES){
                // The comparison is strict, so a triggerValue of 5 requires at least 6 bees.
                if(Game.debugBeeHive.bees.Count > (int)this.triggerValue){
                    Trigger();
                    return true;
                }
            }
            else if(triggerType == Info.EVENT_TRIGGER_HIVE_CONTAINS_BODY){
                int found = 0;
                foreach(PhysBody p in Game.debugBeeHive.bodiesInhive){
                    string name = p.getParent().name;
                    if(name != null){
                        // triggerString is used as a case-insensitive regular expression, so it
                        // matches any part of the name unless it is anchored.
                        if(Regex.IsMatch(name, this.triggerString, RegexOptions.IgnoreCase)){
                            found++;
                        }
                    }
                }
                if(found >= this.triggerValue){
                    Trigger();
                    return true;
                }
            }
            else if(triggerType == Info.EVENT_TRIGGER_WORLD_CONTAINS_BODY){
                // The count runs only on ticks where the total game time in ticks is divisible by
                // 100; on other ticks the method returns false.
                if(delta.TotalGameTime.Ticks % 100 == 0){
                    int found = 0;
                    foreach(int i in Game.Ents.Keys){
                        Ent e = Game.Ents[i];
                        if(e.name != null){
                            if(Regex.IsMatch(e.name, this.triggerString, RegexOptions.IgnoreCase)){
                                found++;
                            }
                        }
                    }
                    // A positive triggerValue means at least that many matches; zero or a negative
                    // value means at most its absolute value, so -2 fires when there are 0, 1 or 2
                    // matches, and 0 fires only when there are none.
                    if((this.triggerValue > 0 && found >= this.triggerValue) || (this.triggerValue <= 0 && -1 * found >= this.triggerValue)){
                        Trigger();
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
