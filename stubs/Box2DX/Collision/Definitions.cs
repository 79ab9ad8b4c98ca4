// Replacement for the Box2DX physics library, written for this game.
// Plain data: bounding boxes, mass data, collision filters and the shape definitions a body's
// shapes are built from.
using System;
using System.Collections.Generic;
using Box2DX.Common;
using Box2DX.Dynamics;

namespace Box2DX.Collision
{
    /// <summary>Axis-aligned box. The bounds are fields, so aabb.LowerBound.Set(..) edits in place.</summary>
    public struct AABB
    {
        public Vec2 LowerBound;
        public Vec2 UpperBound;

        internal bool Overlaps(AABB o) => LowerBound.X <= o.UpperBound.X && o.LowerBound.X <= UpperBound.X
                                       && LowerBound.Y <= o.UpperBound.Y && o.LowerBound.Y <= UpperBound.Y;
    }

    /// <summary>Mass and rotational inertia (about the centre of mass). Zero mass means static.</summary>
    public struct MassData
    {
        public float Mass;
        public float I;
    }

    /// <summary>Two shapes may touch only when each one's category is in the other's mask.</summary>
    public struct CollisionFilter
    {
        public ushort CategoryBits;
        public ushort MaskBits;

        internal bool Accepts(CollisionFilter o) => (CategoryBits & o.MaskBits) != 0 && (o.CategoryBits & MaskBits) != 0;
    }

    public abstract class ShapeDef
    {
        public float Friction = 0.2f;
        public float Restitution = 0.0f;
        public float Density = 0.0f;
        public bool IsSensor = false;
        public CollisionFilter Filter = new CollisionFilter { CategoryBits = 0x0001, MaskBits = 0xFFFF };

        internal abstract Shape Create(Body body);
    }

    public class CircleDef : ShapeDef
    {
        public float Radius = 1.0f;

        internal override Shape Create(Body body) => new CircleShape(this, body, Radius);
    }

    /// <summary>
    /// A convex polygon. Only the first VertexCount vertices are used; when VertexCount is left at
    /// zero every vertex is used.
    /// </summary>
    public class PolygonDef : ShapeDef
    {
        public Vec2[] Vertices;
        public int VertexCount;

        /// <summary>A box centred on the body origin, hx and hy being half the width and height.</summary>
        public void SetAsBox(float hx, float hy)
        {
            Vertices = new Vec2[] { new Vec2(-hx, -hy), new Vec2(hx, -hy), new Vec2(hx, hy), new Vec2(-hx, hy) };
            VertexCount = 4;
        }

        internal override Shape Create(Body body)
        {
            int count = Vertices == null ? 0 : VertexCount > 0 ? Math.Min(VertexCount, Vertices.Length) : Vertices.Length;
            // Repeated vertices would give edges without a direction, so they are dropped.
            List<Vec2> points = new List<Vec2>();
            for (int i = 0; i < count; i++)
            {
                if (points.Count == 0 || Vec2.DistanceSquared(points[points.Count - 1], Vertices[i]) > 1e-12f)
                    points.Add(Vertices[i]);
            }
            if (points.Count > 1 && Vec2.DistanceSquared(points[0], points[points.Count - 1]) <= 1e-12f)
                points.RemoveAt(points.Count - 1);
            if (points.Count < 3)
                throw new InvalidOperationException("PolygonDef needs at least three distinct vertices.");
            return new PolygonShape(this, body, points.ToArray());
        }
    }
}
