// Replacement for the Box2DX physics library, written for this game.
// XForm places a body's local frame in the world: a position plus a rotation.
using System;

namespace Box2DX.Common
{
    public struct XForm
    {
        internal Vec2 Position;
        internal float Cos;
        internal float Sin;

        /// <summary>No translation and no rotation: local and world coordinates coincide.</summary>
        public static readonly XForm Identity = new XForm(new Vec2(0, 0), 0);

        internal XForm(Vec2 position, float angle)
        {
            Position = position;
            Cos = (float)Math.Cos(angle);
            Sin = (float)Math.Sin(angle);
        }

        internal Vec2 Rotate(Vec2 v) => new Vec2(Cos * v.X - Sin * v.Y, Sin * v.X + Cos * v.Y);
        internal Vec2 RotateBack(Vec2 v) => new Vec2(Cos * v.X + Sin * v.Y, -Sin * v.X + Cos * v.Y);

        /// <summary>Local point to world point.</summary>
        internal Vec2 Apply(Vec2 local) => Position + Rotate(local);

        /// <summary>World point to local point.</summary>
        internal Vec2 ApplyBack(Vec2 world) => RotateBack(world - Position);
    }
}
