// Replacement for the Box2DX physics library, written for this game.
// Narrow phase: finds where two placed shapes overlap. The normal points from shape A to
// shape B; a separation below zero is a penetration depth.
using System;
using Box2DX.Common;

namespace Box2DX.Collision
{
    internal struct Manifold
    {
        internal Vec2 Normal;
        internal int Count;
        internal Vec2 Point0, Point1;
        internal float Separation0, Separation1;
        /// <summary>Identifies the touching features, so a persisting contact can be recognised.</summary>
        internal int Feature;

        internal Vec2 Point(int i) => i == 0 ? Point0 : Point1;

        internal void AddPoint(Vec2 point, float separation)
        {
            if (Count++ == 0) { Point0 = point; Separation0 = separation; }
            else { Point1 = point; Separation1 = separation; }
        }
    }

    internal static class Collide
    {
        /// <summary>Points whose gap is at most this count as touching.</summary>
        private const float Tolerance = 0.001f;

        internal static bool Shapes(Shape a, XForm xa, Shape b, XForm xb, out Manifold m)
        {
            m = default;
            CircleShape circleA = a as CircleShape, circleB = b as CircleShape;
            if (circleA != null && circleB != null)
                return Circles(circleA, xa, circleB, xb, ref m);
            if (circleB != null)
                return PolygonCircle((PolygonShape)a, xa, circleB, xb, ref m);
            if (circleA != null)
            {
                bool hit = PolygonCircle((PolygonShape)b, xb, circleA, xa, ref m);
                m.Normal = -m.Normal;
                return hit;
            }
            return Polygons((PolygonShape)a, xa, (PolygonShape)b, xb, ref m);
        }

        private static bool Circles(CircleShape a, XForm xa, CircleShape b, XForm xb, ref Manifold m)
        {
            Vec2 d = xb.Position - xa.Position;
            float reach = a.Radius + b.Radius;
            float distSq = d.LengthSquared();
            if (distSq > reach * reach)
                return false;
            float dist = (float)Math.Sqrt(distSq);
            m.Normal = dist > 1e-6f ? d * (1.0f / dist) : new Vec2(0, 1);
            float separation = dist - reach;
            Vec2 surfaceA = xa.Position + m.Normal * a.Radius;
            m.AddPoint(surfaceA - m.Normal * (0.5f * -separation), separation);
            return true;
        }

        private static bool PolygonCircle(PolygonShape poly, XForm xp, CircleShape circle, XForm xc, ref Manifold m)
        {
            Vec2 c = xp.ApplyBack(xc.Position);
            float r = circle.Radius;
            Vec2[] v = poly.Vertices;
            int edge = 0;
            float best = float.MinValue;
            for (int i = 0; i < v.Length; i++)
            {
                float s = Vec2.Dot(poly.Normals[i], c - v[i]);
                if (s > best) { best = s; edge = i; }
            }
            if (best > r)
                return false;

            Vec2 v1 = v[edge], v2 = v[(edge + 1) % v.Length];
            Vec2 normal = poly.Normals[edge];
            Vec2 surface = c - normal * best;
            float separation = best - r;
            if (best > 0)
            {
                // Outside the polygon: the nearest feature may be a corner rather than the face.
                Vec2 corner = v1;
                bool useCorner = Vec2.Dot(c - v1, v2 - v1) <= 0;
                if (!useCorner && Vec2.Dot(c - v2, v1 - v2) <= 0) { corner = v2; useCorner = true; }
                if (useCorner)
                {
                    Vec2 d = c - corner;
                    float dist = d.Length();
                    if (dist > r)
                        return false;
                    normal = dist > 1e-6f ? d * (1.0f / dist) : normal;
                    surface = corner;
                    separation = dist - r;
                }
            }
            Vec2 deepest = c - normal * r;
            m.Normal = xp.Rotate(normal);
            m.AddPoint(xp.Apply((surface + deepest) * 0.5f), separation);
            m.Feature = edge;
            return true;
        }

        private static bool Polygons(PolygonShape a, XForm xa, PolygonShape b, XForm xb, ref Manifold m)
        {
            Vec2[] worldA = Array.ConvertAll(a.Vertices, xa.Apply), worldB = Array.ConvertAll(b.Vertices, xb.Apply);
            int edgeA, edgeB;
            float separationA = MaxSeparation(a, xa, worldA, worldB, out edgeA);
            float separationB = MaxSeparation(b, xb, worldB, worldA, out edgeB);
            if (separationA > Tolerance || separationB > Tolerance)
                return false;

            // The reference face is the one of least penetration; A is preferred on near ties so
            // the choice does not flicker between steps.
            bool flip = separationB > separationA + 0.0005f;
            PolygonShape reference = flip ? b : a, incident = flip ? a : b;
            XForm xr = flip ? xb : xa, xi = flip ? xa : xb;
            Vec2[] refWorld = flip ? worldB : worldA, incWorld = flip ? worldA : worldB;
            int refEdge = flip ? edgeB : edgeA;
            Vec2 normal = xr.Rotate(reference.Normals[refEdge]);

            // The incident edge is the one facing most against the reference normal.
            int incEdge = 0;
            float lowest = float.MaxValue;
            for (int i = 0; i < incident.Normals.Length; i++)
            {
                float dot = Vec2.Dot(xi.Rotate(incident.Normals[i]), normal);
                if (dot < lowest) { lowest = dot; incEdge = i; }
            }
            Vec2 p0 = incWorld[incEdge], p1 = incWorld[(incEdge + 1) % incWorld.Length];

            // Trim the incident edge to the width of the reference edge.
            Vec2 r1 = refWorld[refEdge], r2 = refWorld[(refEdge + 1) % refWorld.Length];
            Vec2 tangent = (r2 - r1) * (1.0f / (r2 - r1).Length());
            if (!Clip(ref p0, ref p1, -tangent, -Vec2.Dot(tangent, r1)) || !Clip(ref p0, ref p1, tangent, Vec2.Dot(tangent, r2)))
                return false;

            m.Normal = flip ? -normal : normal;
            m.Feature = (refEdge * 64 + incEdge) * 2 + (flip ? 1 : 0);
            float s0 = Vec2.Dot(normal, p0 - r1), s1 = Vec2.Dot(normal, p1 - r1);
            if (s0 <= Tolerance) m.AddPoint(p0 - normal * (0.5f * s0), s0);
            if (s1 <= Tolerance) m.AddPoint(p1 - normal * (0.5f * s1), s1);
            return m.Count > 0;
        }

        /// <summary>
        /// The largest gap between an edge of the first polygon and the second polygon's vertices
        /// (negative when they overlap along that edge's normal).
        /// </summary>
        private static float MaxSeparation(PolygonShape poly, XForm xf, Vec2[] own, Vec2[] other, out int edge)
        {
            edge = 0;
            float best = float.MinValue;
            for (int i = 0; i < own.Length; i++)
            {
                Vec2 n = xf.Rotate(poly.Normals[i]);
                float nearest = float.MaxValue;
                foreach (Vec2 w in other)
                    nearest = Math.Min(nearest, Vec2.Dot(n, w - own[i]));
                if (nearest > best) { best = nearest; edge = i; }
            }
            return best;
        }

        /// <summary>Keeps the part of segment p0-p1 where dot(n, p) is at most offset.</summary>
        private static bool Clip(ref Vec2 p0, ref Vec2 p1, Vec2 n, float offset)
        {
            float d0 = Vec2.Dot(n, p0) - offset, d1 = Vec2.Dot(n, p1) - offset;
            if (d0 > 0 && d1 > 0)
                return false;
            if (d0 > 0)
                p0 = p0 + (p1 - p0) * (d0 / (d0 - d1));
            else if (d1 > 0)
                p1 = p1 + (p0 - p1) * (d1 / (d1 - d0));
            return true;
        }
    }
}
