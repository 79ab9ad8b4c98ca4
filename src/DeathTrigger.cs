/*
 * A system that acts according to its type when trigger is called: it loads the map named in file,
 * exits the game, or opens the options popup and spawns the options ent. It has no per-frame work.
 * type and file come from the ent's XML.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace BeeStruction
{
    [Serializable()]
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "DeathTrigger")]
    public class DeathTrigger : system {
        [XmlIgnore]
        public Ent parent;
        public int type;
        public string file;

        public DeathTrigger() {
        }

        public void loadAssets() {

        }

        public void update(GameTime delta) {
 
        }

        public void trigger() {
            System.Console.Out.WriteLine("Triggered\n");
            if (type == Info.DEATH_LOAD_MAP) {
                // loadMap runs before mapToLoad is set, so code inside loadMap that reads
                // mapToLoad still sees the previous value.
                Game.loadMap(file);
                Game.mapToLoad = file;
            }
            else if (type == Info.DEATH_QUIT) {
                Program.game.Exit();
            }
            else if (type == Info.DEATH_OPTIONS) {
                Game.input.popupOptions();
                // The options ent is placed at (10, -10) both when loaded and when its body is
                // initialised.
                Vector2 pos = new Vector2(10, -10);
                Ent ent = Game.fileSystem.loadEnt("options.xml", pos);
                ent.getBody().init(pos, new Vector2(10, -10));
                // With fileName set, an EntDefinition made from this ent records the file path
                // instead of copying its systems.
                ent.fileName = "options.xml";
                Game.addEnt(ent);
            }
        }

        public void render(GameTime delta) {
        }

        public int getType() {
            return Info.DEATH_TRIGGER;
        }

        public Ent getParent() {
            return parent;
        }

        public void setParent(Ent parent) {
            this.parent = parent;
        }
    }
}
