/*
 * Converts configurations, maps and entity definitions to and from XML with XmlSerializer.
 * Configurations use the caller's path as given. Maps and entities are written under a Content
 * folder three levels above the working directory. Loading an entity or a map goes through the
 * content manager, then serializes the loaded object and deserializes it again, so callers receive
 * a freshly built object. DeepClone uses the same round trip.
 */
using System.IO;
using System.Xml.Serialization;
using System.Text;
using Microsoft.Xna.Framework;

namespace BeeStruction
{
    public class IO
    {
        public IO()
        {
        }

        public void SaveConfiguration(Configuration thing, string filepath)
        {
            // StreamWriter creates the file or overwrites one that already exists.
            TextWriter textWriter = new StreamWriter(filepath);
            XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
            serializer.Serialize(textWriter, thing);
            textWriter.Close();
        }
        public Configuration loadConfiguration(string filepath)
        {
            TextReader textReader = new StreamReader(filepath);
            XmlSerializer deserializer = new XmlSerializer(typeof(Configuration));
            Configuration returnValue = (Configuration)deserializer.Deserialize(textReader);
            textReader.Close();
            return returnValue;
        }
        public void SaveMap(Map thing, string filepath)
        {
            // The path is relative to the working directory, so "debugmap.xml" is written to
            // ../../../Content/debugmap.xml.
            TextWriter textWriter = new StreamWriter("../../../Content/" + filepath);
            XmlSerializer serializer = new XmlSerializer(typeof(Map));
            serializer.Serialize(textWriter, thing);
            textWriter.Close();
        }


        public string SerializeEnt(EntDefinition thing)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter textWriter = new StringWriter(sb);
            XmlSerializer serializer = new XmlSerializer(typeof(EntDefinition));
            serializer.Serialize(textWriter, thing);
            textWriter.Close();
            return sb.ToString();
        }

        public string SerializeMap(Map thing)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter textWriter = new StringWriter(sb);
            XmlSerializer serializer = new XmlSerializer(typeof(Map));
            serializer.Serialize(textWriter, thing);
            textWriter.Close();
            return sb.ToString();
        }
        public void SaveEnt(EntDefinition thing, string filepath)
        {
            TextWriter textWriter = new StreamWriter("../../../Content/" + filepath);
            XmlSerializer serializer = new XmlSerializer(typeof(EntDefinition));
            serializer.Serialize(textWriter, thing);
            textWriter.Close();
        }

        public EntDefinition DeepClone(EntDefinition e)
        {
            string source = SerializeEnt(e);
            using (StringReader textReader = new StringReader(source))
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(EntDefinition));
                return (EntDefinition)deserializer.Deserialize(textReader);
            }
        }

        public Ent loadEnt(string filepath, Vector2 pos)
        {
            // The last four characters are dropped to turn a file name into a content asset name,
            // so "cow.xml" loads asset "cow". A path shorter than four characters throws.
            string s = filepath.Substring(0, filepath.Length - 4);
            // ContentManager.Load returns its cached instance for a name it has already loaded.
            // This entity therefore serves only as a template, and a new one is rebuilt from XML
            // below.
            Ent thing = Game.contentManager.Load<Ent>(s);
            EntDefinition entdef = new EntDefinition(thing, "", false, pos);
            // The template is taken out of the game before the copy is built from it.
            Game.removeEnt(thing);
            entdef.name = thing.name;
            entdef.physBody.addedToWorldOnInitialization = thing.initializedonStart;
            string source = SerializeEnt(entdef);
            Ent newEnt = loadEntFromSource(source);
            newEnt.getBody().addedToWorldOnInitialization = thing.initializedonStart;
            // The template's Box2D body is removed from physics only if it is still found in the
            // world's body list.
            Box2DX.Dynamics.Body b = Game.getPhysics().getWorld().GetBodyList();
            while(b != null)
            {
                if(b == thing.getBody().getBody())
                {
                    Game.physics.remove(thing.getBody());
                    break;
                }
                b = b.GetNext();
            }
            return newEnt;
        }
        public Ent loadEntFromSource(string source)
        {
            StringReader textReader = new StringReader(source);
            XmlSerializer deserializer = new XmlSerializer(typeof(EntDefinition));
            EntDefinition returnValue = (EntDefinition)deserializer.Deserialize(textReader);
            // The entity is built at the spawn location stored in the definition.
            Ent newEnt = returnValue.makeEnt(returnValue.spawnLocation);
            newEnt.initializedonStart = returnValue.physBody.addedToWorldOnInitialization;
            // The body flag is copied from the entity because makeEnt does not carry it over.
            newEnt.getBody().addedToWorldOnInitialization = newEnt.initializedonStart;
            return newEnt;
        }
        public Map loadMapFromSource(string source)
        {
            StringReader textReader = new StringReader(source);
            XmlSerializer deserializer = new XmlSerializer(typeof(Map));
            return (Map)deserializer.Deserialize(textReader);
        }
        public Map loadMap(string filepath)
        {
            // The asset name follows the same rule as in loadEnt. Returning a re-serialized copy
            // keeps edits to the map off the content manager's cached instance.
            string s = filepath.Substring(0, filepath.Length - 4);
            Map thing = Game.contentManager.Load<Map>(s);
            string source = SerializeMap(thing);
            return loadMapFromSource(source);
        }
    }
}
