/*
 * Hooks custom content into the XNA content pipeline. Each reader reads a 32-bit length followed
 * by that many characters, rebuilds the source text, and passes it to a new IO instance that
 * builds a Map or an Ent from it. The system interface is the common contract shared by entity
 * components such as Animation and Flammable.
 */
using System.Xml.Serialization;
using Box2DX.Collision;
using Box2DX.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using NfTextBox = TomShane.Neoforce.Controls.TextBox;

namespace BeeStruction{
    //Reader that turns XNB files into map objects
    class MapXnbReader: ContentTypeReader<Map>{
        protected override Map Read(ContentReader input, Map existingInstance){
            int source_length = input.ReadInt32();
            char[] source = input.ReadChars(source_length);
            string source_string = new string(source, 0, source.Length);
            IO io = new IO();
            return io.loadMapFromSource(source_string);
        }
    }

    //Reader thta turns XNB files into Ents
    class EntXnbReader: ContentTypeReader<Ent>{
        protected override Ent Read(ContentReader input, Ent existingInstance){
            int source_length = input.ReadInt32();
            char[] source = input.ReadChars(source_length);
            string source_string = new string(source, 0, source.Length);
            IO io = new IO();
            return io.loadEntFromSource(source_string);
        }
    }

    //Systems that can be serialized
    [XmlRoot(IsNullable = true, ElementName="system", Namespace=null)]
    public interface system{
        //Returns the ent this system belongs to
        Ent getParent();
        /// <summary>
        /// Each implementation returns its own Info constant, such as Info.ANIMATION.
        /// </summary>
        int getType();
        void update(GameTime delta);
        void render(GameTime delta);
        /// <summary>
        /// This is called after deserialization to rebuild state that is not serialized, such as
        /// textures or particle effects.
        /// </summary>
        void loadAssets();
        void setParent(Ent p);
    }
}
