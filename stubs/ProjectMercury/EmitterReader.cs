// Replacement for the ProjectMercury particle library, written for this game.
// Reads an emitter .xnb: an int32 character count, then the Emitter's XmlSerializer text.
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;

namespace ProjectMercury.Emitters
{
    public class EmitterReader : ContentTypeReader<Emitter>
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Emitter));

        protected override Emitter Read(ContentReader input, Emitter existingInstance)
        {
            int n = input.ReadInt32();
            char[] c = input.ReadChars(n);
            using (StringReader reader = new StringReader(new string(c)))
            {
                return (Emitter)serializer.Deserialize(reader);
            }
        }
    }
}
