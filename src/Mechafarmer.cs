using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace BeeStruction
{
    /// <summary>
    /// The mecha farmer system. EntDefinition saves and restores it; it holds no behaviour yet.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "Mechafarmer")]
    public class Mechafarmer : system
    {
        [XmlIgnore]
        public Ent parent;

        public Mechafarmer()
        {
        }

        public Ent getParent() { return parent; }
        public int getType() { return Info.MECHAFARMER; }
        public void update(GameTime delta) { }
        public void render(GameTime delta) { }
        public void loadAssets() { }
        public void setParent(Ent p) { parent = p; }
    }
}
