/*
 * Stores an entity's team number as a system with nothing to update, render or load. Other code
 * reads it through getTeam, and the parameterless constructor lets XmlSerializer build it before
 * the number is set.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
namespace BeeStruction
{
    [Serializable]
    [XmlRoot(Namespace = null, IsNullable = true, ElementName = "Team")]
    public class Team : system
    {
        [XmlIgnore]
        private Ent parent;
        /// <summary>
        /// Only this field is serialized. The parent reference is ignored and has to be restored
        /// with setParent.
        /// </summary>
        public int team;

        public Team()
        {

        }
        public Team(Ent parent, int team)
        {
            this.parent = parent;
            this.team = team;
        }

        public void loadAssets()
        {

        }

        public int getTeam()
        {
            return team;
        }

        public void setTeam(int team)
        {
            this.team = team;
        }

        public void update(GameTime delta)
        {
            // nothing to update
        }

        public void render(GameTime delta)
        {
            // nothing to render, it's just data
        }

        public int getType()
        {
            return Info.TEAM;
        }

        public Ent getParent()
        {
            return parent;
        }

        public void setParent(Ent parent)
        {
            this.parent = parent;
        }
    }
}
