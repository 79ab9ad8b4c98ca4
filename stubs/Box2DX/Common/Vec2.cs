// Replacement for the Box2DX physics library, written for this game.
// Vec2 is a plain 2D vector; the internal helpers serve the rest of the library.
using System;

namespace Box2DX.Common
{
    public struct Vec2
    {
        public float X;
        public float Y;

        public Vec2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public void Set(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static float DistanceSquared(Vec2 a, Vec2 b) => (a - b).LengthSquared();

        public static Vec2 operator +(Vec2 a, Vec2 b) => new Vec2(a.X + b.X, a.Y + b.Y);
        public static Vec2 operator -(Vec2 a, Vec2 b) => new Vec2(a.X - b.X, a.Y - b.Y);
        public static Vec2 operator -(Vec2 a) => new Vec2(-a.X, -a.Y);
        public static Vec2 operator *(Vec2 a, float s) => new Vec2(a.X * s, a.Y * s);

        internal float LengthSquared() => X * X + Y * Y;
        internal float Length() => (float)Math.Sqrt(X * X + Y * Y);
        internal bool IsFinite() => float.IsFinite(X) && float.IsFinite(Y);

        internal static float Dot(Vec2 a, Vec2 b) => a.X * b.X + a.Y * b.Y;
        internal static float Cross(Vec2 a, Vec2 b) => a.X * b.Y - a.Y * b.X;

        /// <summary>Velocity of a point at offset r on a body spinning at w.</summary>
        internal static Vec2 Cross(float w, Vec2 r) => new Vec2(-w * r.Y, w * r.X);
    }
}
