/*
 * Directs bees toward points, the hive or targets, and the meaning depends on level. Level 0 is
 * the hive waypoint, Game.debugBeeHiveWaypoint, which sends bees to random hive items. Level 1 is
 * a marker that captures enemy entities touching it. Level 2 and above sits on a target that bees
 * pursue. Level 0 and 1 waypoints keep a list of child waypoints, share their beesRequested count
 * among those children and assign their unallocated bees to them at random. When a level 1 marker
 * or a target is done, releaseBees hands its bees back to the hive. Every waypoint outside the
 * hive is listed in the static allWaypoints, for radius queries.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using System.Collections.Generic;
using System.Xml.Serialization;
using Box2DX.Dynamics;

namespace BeeStruction
{
	[Serializable]
	public class Waypoint : system
	{
		public List<Ent> bees = new List<Ent>();
		public List<Ent> unallocated = new List<Ent>();
		public Ent parent;
		public int level;
		public List<Waypoint> waypoints = new List<Waypoint>();
		public int beesRequested;

		/// <summary>
		/// Every waypoint not on Game.debugBeeHive's parent registers globally and with the hive
		/// waypoint, so the hive can later send bees to it.
		/// </summary>
		public Waypoint(Ent parent, int level, int beesRequested)
		{
			this.parent = parent;
			this.level = level;
			this.beesRequested = beesRequested;
			tint = Info.WAYPOINT_COLOR;
			if (parent != Game.debugBeeHive.parent)
			{
				allWaypoints.Add(this);
				Game.debugBeeHiveWaypoint.addWayPoint(this);
			}
			alpha = 1;
		}

		public int getType()
		{
			return Info.WAYPOINT;
		}

		public int getLevel()
		{
			return level;
		}

		public Ent getParent()
		{
			return parent;
		}

		public void setParent(Ent p)
		{
			parent = p;
		}

		/// <summary>
		/// Throws if the bee is already assigned. Through acceptBee the bee also enters unallocated
		/// and receives its movement order. Targets at level 2 and above also attach the bee to the
		/// parent's Carryable.
		/// </summary>
		public void addBee(Ent bee)
		{
			if (bees.Contains(bee))
				throw new Exception("Error");
			bees.Add(bee);
			acceptBee(bee);
			if (level > 1 && parent.hasSys(Info.CARRYABLE))
				((Carryable)parent.getSystem(Info.CARRYABLE)).addBee(bee);
		}

		/// <summary>
		/// Makes this waypoint the bee's home and gives it a movement order. Level 0 sends it to a
		/// random hive item, level 1 to the marker entity, and any higher level makes it pursue the
		/// parent.
		/// </summary>
		public void acceptBee(Ent bee)
		{
			if (unallocated.Contains(bee))
				return;
			Ai ai = (Ai)bee.getSystem(Info.AISYSTEM);
			ai.setHome(this);
			unallocated.Add(bee);

			if (level == 0)
				ai.goTo(Game.debugBeeHive.randomItem());
			else if (level == 1)
				ai.goTo(parent);
			else
				ai.pursue(parent);
		}

		public float alpha;
		public void setAlpha(float alpha)
		{
			this.alpha = alpha;
		}

		/// <summary>
		/// Loaded during static initialization, so Game.contentManager must be ready before the
		/// Waypoint type is first used.
		/// </summary>
		static public Texture2D WAYPOINT_TEX = Game.contentManager.Load<Texture2D>("waypoint");
		static public Vector2 TEX_ORIGIN = new Vector2(WAYPOINT_TEX.Width / 2, WAYPOINT_TEX.Height / 2);
		static public byte TEX_MIN_ALPHA = 5;
		public Color tint;

		/// <summary>
		/// Matches a waypoint when the parent body's last position lies within radius plus the
		/// shape's sweep radius times scale. Parents without a body or shapes are skipped.
		/// </summary>
		static public List<Waypoint> getWayPointsInRadius(Vector2 center, float radius, float scale)
		{
			List<Waypoint> inRadius = new List<Waypoint>();
			foreach (Waypoint waypoint in allWaypoints)
			{
				PhysBody b = waypoint.getParent().getBody();
				if (b != null && b.getBody() != null && b.getBody().GetShapeList() != null && Vector2.Distance(b.lastPosition, center) <= radius + b.getBody().GetShapeList().GetSweepRadius() * scale)
					inRadius.Add(waypoint);
			}
			return inRadius;
		}

		static public void clearWaypoints()
		{
			allWaypoints.Clear();
		}

		public static List<Waypoint> allWaypoints = new List<Waypoint>();

		/// <summary>
		/// For levels above 0 the waypoint is offered to the hive again, so the hive can replace
		/// the lost bee. addWayPoint ignores duplicates.
		/// </summary>
		public void removeBee(Ent bee)
		{
			bees.Remove(bee);
			unallocated.Remove(bee);
			if (level > 0)
				Game.debugBeeHiveWaypoint.addWayPoint(this);
		}

		public void setBeesRequested(int bees)
		{
			beesRequested = bees;
		}

		public int getBeesRequested()
		{
			return beesRequested;
		}

		/// <summary>
		/// Goes negative when more bees are assigned than were requested.
		/// </summary>
		public int getBeesNeeded()
		{
			return beesRequested - bees.Count;
		}

		public void setTint(Color tint)
		{
			this.tint = tint;
		}

		public List<Ent> getBees()
		{
			return bees;
		}

		public void loadAssets()
		{
		}

		/// <summary>
		/// Scales the texture so that its width covers the shape's diameter on screen.
		/// </summary>
		public void render(GameTime delta)
		{
			if (level == 0 || beesRequested <= 0)
				return;
			Vector2 screenPosition = Info.WorldToScreen(parent.getBody().lastPosition);

			string count = bees.Count + "";
			float scale = parent.getBody().getBody().GetShapeList().GetSweepRadius() * Info.SCREENCONSTANT * 2.0f / WAYPOINT_TEX.Width;
			Color t = tint;
			// A fading marker blends its alpha from TEX_MIN_ALPHA up to the tint's alpha. With
			// tint alpha 255 and alpha 0.5 this gives (250*0.5)+5 = 130.
			if (alpha < 1)
				t = new Color(tint.R, tint.G, tint.B, (byte)((tint.A - TEX_MIN_ALPHA) * alpha + TEX_MIN_ALPHA));

			Game.spriteBatch.Draw(WAYPOINT_TEX, screenPosition, null, t, 0f, TEX_ORIGIN, scale,SpriteEffects.None, 0.05f);
			if (alpha > 0)
			{
				Color color = new Color(0, 0, 0, alpha);
				string requested = "/" + beesRequested;
				// Draws the assigned count above the centre and "/requested" below it. Each string
				// is shifted left by 78 scaled pixels per character.
				Game.spriteBatch.DrawString(Game.kootL, count, screenPosition + new Vector2(-count.Length * 78 * scale, -290 * scale), color, 0f, new Vector2(0, 0), scale, SpriteEffects.None, .2f);
				Game.spriteBatch.DrawString(Game.kootL, requested, screenPosition + new Vector2(-requested.Length * 78 * scale, -70 * scale), color, 0f, new Vector2(0, 0), scale, SpriteEffects.None, .2f);
			}
		}

		public void addWayPoint(Waypoint waypoint)
		{
			if (!waypoints.Contains(waypoint))
				waypoints.Add(waypoint);
		}

		/// <summary>
		/// Requires at least one child waypoint, because it divides by their count. The whole
		/// request moves to the children: 7 bees across 3 waypoints gives each 2, and the remaining
		/// 1 goes to a random waypoint. beesRequested ends at 0.
		/// </summary>
		private void distributeBeeRequest()
		{
			int count = beesRequested / waypoints.Count;
			if (count > 0)
			{
				foreach (Waypoint w in waypoints)
					w.setBeesRequested(w.getBeesRequested() + count);
				beesRequested = beesRequested - count * waypoints.Count;
			}
			while (beesRequested > 0)
			{
				int index = Info.generator.Next(waypoints.Count);
				Waypoint w = waypoints.ElementAt(index);
				w.setBeesRequested(w.getBeesRequested() + 1);
				beesRequested--;
			}
		}

		/// <summary>
		/// Takes the bees from the front of unallocated. addBee on the chosen child calls acceptBee
		/// there, which changes each bee's home and order.
		/// </summary>
		private void allocateBees()
		{
			while (waypoints.Count > 0 && unallocated.Count > 0)
			{
				int index = Info.generator.Next(waypoints.Count);
				Waypoint w = waypoints.ElementAt(index);
				// Waypoints with no bees left to take are dropped when picked, so the loop ends when
				// either list runs out.
				if (w.getBeesNeeded() < 1)
				{
					waypoints.RemoveAt(index);
					continue;
				}
				Ent bee = unallocated.ElementAt(0);
				unallocated.RemoveAt(0);
				w.addBee(bee);
			}
		}

		/// <summary>
		/// alpha drops by FADE_RATE for each millisecond reported. Level 2 and above and waypoints
		/// with no request only fade.
		/// </summary>
		public void update(GameTime delta)
		{
			if (alpha > 0)
				alpha = Math.Max(0, alpha - FADE_RATE * delta.ElapsedGameTime.Milliseconds);
			if (level > 1 || beesRequested < 1)
				return;
			bool release = false;
			// A level 1 marker gathers each selectable enemy entity whose body touches it and
			// gives each one a level 2 waypoint, reusing an existing one. If it found any, it
			// hands its request to them and then releases itself after allocating.
			if (level == 1)
			{
				List<Body> collisions = Game.physics.collisionsOf(this.parent.getBody());
				foreach (Body body in collisions)
				{
					if (body.GetUserData() != null)
					{
						Ent ent = (Ent)body.GetUserData();
						if (parent.isEnemy(ent) && ent.isSelectable)
						{
							if (!ent.hasSys(Info.WAYPOINT))
							{
								Waypoint w = new Waypoint(ent, 2, 0);
								ent.addSystemAtRuntime(w);
								waypoints.Add(w);
								w.setAlpha(1);
							}
							else
							{
								Waypoint w = (Waypoint)ent.getSystem(Info.WAYPOINT);
								w.setAlpha(1);
								waypoints.Add(w);
							}
						}
					}
				}
				if (waypoints.Count > 0)
				{
					release = true;
					distributeBeeRequest();
				}
			}
			if (level == 0)
			{
				// The hive drops children that need no more bees. i-- keeps the loop on the same
				// index after a removal.
				for (int i = 0; i < waypoints.Count; i++)
				{
					Waypoint w = waypoints.ElementAt(i);
					if (w.getBeesNeeded() < 1)
						waypoints.RemoveAt(i--);
				}
			}
			allocateBees();
			if (release)
				releaseBees();
		}

		/// <summary>
		/// Leaves the radius queries and ends with no request and no bees.
		/// </summary>
		public void releaseBees()
		{
			allWaypoints.Remove(this);
			// The level 1 marker entity is queued for removal, and its bees that were not yet
			// handed out return to the hive.
			if (level == 1)
			{
				Game.entsForRemoval.Add(parent);
				foreach (Ent ent in unallocated)
					Game.debugBeeHiveWaypoint.acceptBee(ent);
			}
			else
			{
				// A dead target that releases pieces passes its request on to those pieces.
				parent.removeSystemLater(this);
				// A dead target that releases pieces passes its request on to those pieces.
				if (parent.hasSys(Info.HEALTH) && ((Health)parent.getSystem(Info.HEALTH)).isDead() && parent.hasSys(Info.ENTRELEASER))
				{
					EntReleaser rel = (EntReleaser)parent.getSystem(Info.ENTRELEASER);
					waypoints.Clear();
					foreach (EntReleaser.ReleaseVelHelper helper in rel.aggregates)
					{
						Ent ent = helper.ent;
						if (!ent.hasSys(Info.WAYPOINT))
						{
							Waypoint w = new Waypoint(ent, 2, 0);
							ent.addSystemAtRuntime(w);
							waypoints.Add(w);
						}
						else
						{
							Waypoint w = (Waypoint)ent.getSystem(Info.WAYPOINT);
							waypoints.Add(w);
						}
					}
					distributeBeeRequest();
					allocateBees();
					// Bees the pieces did not take go back to the hive.
					foreach (Ent ent in unallocated)
						Game.debugBeeHiveWaypoint.acceptBee(ent);
				}
				else
				{
					// Otherwise every assigned bee returns to the hive, and the target's Carryable
					// lets go of them.
					foreach (Ent ent in bees)
						Game.debugBeeHiveWaypoint.acceptBee(ent);
					if (parent.hasSys(Info.CARRYABLE))
						((Carryable)parent.getSystem(Info.CARRYABLE)).clearBees();
				}
			}

			beesRequested = 0;
			bees.Clear();
			unallocated.Clear();
		}

		/// <summary>
		/// Per millisecond, so alpha falls from 1 to 0 in 750 ms.
		/// </summary>
		static public float FADE_RATE = 1.0f / 750f;
	}
}
