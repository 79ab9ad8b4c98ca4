// Replacement for the Box2DX physics library, written for this game.
// Shapes attached to bodies: circles centred on the body origin and convex polygons given in
// body coordinates.
using System;
using Box2DX.Common;
using Box2DX.Dynamics;

namespace Box2DX.Collision
{
    public abstract class Shape
    {
        private static int lastId;

        internal readonly int Id;
        internal readonly Body Body;
        internal readonly CollisionFilter Filter;
        internal readonly float Density;

        public float Friction { get; }
        public float Restitution { get; }
        public bool IsSensor { get; }

        internal Shape(ShapeDef def, Body body)
        {
            Id = ++lastId;
            Body = body;
            Filter = def.Filter;
            Density = def.Density;
            Friction = def.Friction;
            Restitution = def.Restitution;
            IsSensor = def.IsSensor;
        }

        public Body GetBody() => Body;

        /// <summary>Distance from the body origin to the farthest point of the shape.</summary>
        public abstract float GetSweepRadius();

        /// <summary>Bounds of the shape when its body's frame is placed by xf.</summary>
        public abstract void ComputeAABB(out AABB aabb, XForm xf);

        /// <summary>True if the world point p lies inside the shape placed by xf.</summary>
        public abstract bool TestPoint(XForm xf, Vec2 p);

        /// <summary>Mass, centroid (body coordinates) and inertia about the body origin.</summary>
        internal abstract void ComputeMass(out float mass, out Vec2 centroid, out float inertia);
    }

    internal sealed class CircleShape : Shape
    {
        internal readonly float Radius;

        internal CircleShape(ShapeDef def, Body body, float radius) : base(def, body)
        {
            Radius = radius;
        }

        public override float GetSweepRadius() => Radius;

        public override void ComputeAABB(out AABB aabb, XForm xf)
        {
            aabb.LowerBound = new Vec2(xf.Position.X - Radius, xf.Position.Y - Radius);
            aabb.UpperBound = new Vec2(xf.Position.X + Radius, xf.Position.Y + Radius);
        }

        public override bool TestPoint(XForm xf, Vec2 p) => Vec2.DistanceSquared(xf.Position, p) <= Radius * Radius;

        internal override void ComputeMass(out float mass, out Vec2 centroid, out float inertia)
        {
            mass = Density * (float)Math.PI * Radius * Radius;
            centroid = new Vec2(0, 0);
            inertia = 0.5f * mass * Radius * Radius;
        }
    }

    internal sealed class PolygonShape : Shape
    {
        internal readonly Vec2[] Vertices;
        internal readonly Vec2[] Normals;

        internal PolygonShape(ShapeDef def, Body body, Vec2[] vertices) : base(def, body)
        {
            // Wind the vertices counter-clockwise so every edge normal points outwards.
            if (SignedArea(vertices) < 0)
                Array.Reverse(vertices);
            Vertices = vertices;
            Normals = new Vec2[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                Vec2 edge = vertices[(i + 1) % vertices.Length] - vertices[i];
                Normals[i] = new Vec2(edge.Y, -edge.X) * (1.0f / edge.Length());
            }
        }

        private static float SignedArea(Vec2[] v)
        {
            float area = 0;
            for (int i = 0; i < v.Length; i++)
                area += Vec2.Cross(v[i], v[(i + 1) % v.Length]);
            return area * 0.5f;
        }

        public override float GetSweepRadius()
        {
            float farthest = 0;
            foreach (Vec2 v in Vertices)
                farthest = Math.Max(farthest, v.LengthSquared());
            return (float)Math.Sqrt(farthest);
        }

        public override void ComputeAABB(out AABB aabb, XForm xf)
        {
            Vec2 low = xf.Apply(Vertices[0]), high = low;
            for (int i = 1; i < Vertices.Length; i++)
            {
                Vec2 v = xf.Apply(Vertices[i]);
                low = new Vec2(Math.Min(low.X, v.X), Math.Min(low.Y, v.Y));
                high = new Vec2(Math.Max(high.X, v.X), Math.Max(high.Y, v.Y));
            }
            aabb.LowerBound = low;
            aabb.UpperBound = high;
        }

        public override bool TestPoint(XForm xf, Vec2 p)
        {
            Vec2 local = xf.ApplyBack(p);
            for (int i = 0; i < Vertices.Length; i++)
            {
                if (Vec2.Dot(Normals[i], local - Vertices[i]) > 0)
                    return false;
            }
            return true;
        }

        internal override void ComputeMass(out float mass, out Vec2 centroid, out float inertia)
        {
            // Sum the triangles fanned out from the body origin; signed areas make this work
            // even when the origin lies outside the polygon.
            float area = 0, second = 0;
            Vec2 moment = new Vec2(0, 0);
            for (int i = 0; i < Vertices.Length; i++)
            {
                Vec2 p1 = Vertices[i], p2 = Vertices[(i + 1) % Vertices.Length];
                float triangle = 0.5f * Vec2.Cross(p1, p2);
                area += triangle;
                moment += (p1 + p2) * (triangle / 3.0f);
                second += triangle * (Vec2.Dot(p1, p1) + Vec2.Dot(p1, p2) + Vec2.Dot(p2, p2)) / 6.0f;
            }
            mass = Density * area;
            centroid = area > 1e-9f ? moment * (1.0f / area) : new Vec2(0, 0);
            inertia = Density * second;
        }
    }
}
