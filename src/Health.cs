/*
 * Tracks the hit points of one entity and kills that entity during update once it is marked dead.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using System.Xml.Serialization;

namespace BeeStruction
{
	[XmlRoot("Health", IsNullable = true)]
	[Serializable]
	public class Health : system
	{
		/// <summary>
		/// Not serialized, so a deserialized instance needs setParent before update can call die on
		/// it.
		/// </summary>
		[XmlIgnore]
		Ent parent;
		public float health;
		bool dead = false;

		public Health()
		{ }

		public Health(Ent parent, float health)
		{
			this.parent = parent;
			this.health = health;
		}

		public bool isDead()
		{
			return dead;
		}

		public void setDead(bool dead)
		{
			this.dead = dead;
		}

		/// <summary>
		/// Health at or below zero marks the entity dead, and a later positive value clears the
		/// mark.
		/// </summary>
		public void setHealth(float h)
		{
			health = h;
			dead = (health <= 0);
		}

		public float getHealth()
		{
			return health;
		}

		public void setParent(Ent parent)
		{
			this.parent = parent;
		}
		public Ent getParent()
		{
			return parent;
		}

		public int getType()
		{
			return Info.HEALTH;
		}

		/// <summary>
		/// While the dead flag stays set, every update calls die on the parent again.
		/// </summary>
		public void update(GameTime delta)
		{
			if (dead)
				parent.die();
		}

		public void loadAssets()
		{
		}

		public void render(GameTime delta)
		{
		}
	}
}
