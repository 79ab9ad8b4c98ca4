// Replacement for the Box2DX physics library, written for this game.
// Contact reporting (listener and points) and the world's record of each touching shape pair,
// which also carries that pair's solver data from step to step.
using System;
using Box2DX.Collision;
using Box2DX.Common;

namespace Box2DX.Dynamics
{
    /// <summary>
    /// Told when two shapes begin to touch (Add, once per contact point), in each later step they
    /// still touch (Persist) and when they part (Remove), always with the same point objects.
    /// </summary>
    public class ContactListener
    {
        public virtual void Add(ContactPoint point) { }
        public virtual void Persist(ContactPoint point) { }
        public virtual void Remove(ContactPoint point) { }
    }

    public class ContactPoint
    {
        public Shape Shape1 { get; }
        public Shape Shape2 { get; }

        internal ContactPoint(Shape shape1, Shape shape2)
        {
            Shape1 = shape1;
            Shape2 = shape2;
        }
    }

    internal sealed class Contact
    {
        private const float RestitutionThreshold = 1.0f;

        internal readonly Shape A, B;
        internal readonly ContactPoint[] Points;
        internal Manifold Manifold;
        /// <summary>The step in which the pair was last found touching.</summary>
        internal int Stamp;

        private readonly float friction, restitution;
        private readonly float[] normalImpulse = new float[2], tangentImpulse = new float[2];
        private readonly Vec2[] offsetA = new Vec2[2], offsetB = new Vec2[2];
        private readonly float[] normalMass = new float[2], tangentMass = new float[2], bounce = new float[2];
        private int lastFeature = -1, lastCount;

        internal Contact(Shape a, Shape b, Manifold manifold)
        {
            A = a;
            B = b;
            Manifold = manifold;
            Points = new ContactPoint[manifold.Count];
            for (int i = 0; i < Points.Length; i++)
                Points[i] = new ContactPoint(a, b);
            friction = (float)Math.Sqrt(a.Friction * b.Friction);
            restitution = Math.Max(a.Restitution, b.Restitution);
        }

        internal bool IsSensor => A.IsSensor || B.IsSensor;

        internal void Prepare(bool warmStart)
        {
            Body a = A.Body, b = B.Body;
            float ima = a.SolverInvMass, imb = b.SolverInvMass, iia = a.SolverInvI, iib = b.SolverInvI;
            Vec2 n = Manifold.Normal, t = new Vec2(n.Y, -n.X);
            // Impulses from the last step are reused only while the same features touch.
            bool reuse = warmStart && Manifold.Feature == lastFeature && Manifold.Count == lastCount;
            lastFeature = Manifold.Feature;
            lastCount = Manifold.Count;
            for (int i = 0; i < Manifold.Count; i++)
            {
                Vec2 ra = Manifold.Point(i) - a.Center, rb = Manifold.Point(i) - b.Center;
                offsetA[i] = ra;
                offsetB[i] = rb;
                float rna = Vec2.Cross(ra, n), rnb = Vec2.Cross(rb, n);
                float rta = Vec2.Cross(ra, t), rtb = Vec2.Cross(rb, t);
                float kn = ima + imb + iia * rna * rna + iib * rnb * rnb;
                float kt = ima + imb + iia * rta * rta + iib * rtb * rtb;
                normalMass[i] = kn > 0 ? 1.0f / kn : 0;
                tangentMass[i] = kt > 0 ? 1.0f / kt : 0;
                float approach = Vec2.Dot(RelativeVelocity(i), n);
                bounce[i] = approach < -RestitutionThreshold ? -restitution * approach : 0;
                if (!reuse)
                {
                    normalImpulse[i] = 0;
                    tangentImpulse[i] = 0;
                }
                Push(i, n * normalImpulse[i] + t * tangentImpulse[i]);
            }
        }

        internal void SolveVelocity()
        {
            Vec2 n = Manifold.Normal, t = new Vec2(n.Y, -n.X);
            for (int i = 0; i < Manifold.Count; i++)
            {
                // Friction is limited by the normal impulse, so a harder press grips better.
                float limit = friction * normalImpulse[i];
                float old = tangentImpulse[i];
                tangentImpulse[i] = Math.Clamp(old - tangentMass[i] * Vec2.Dot(RelativeVelocity(i), t), -limit, limit);
                Push(i, t * (tangentImpulse[i] - old));

                old = normalImpulse[i];
                float vn = Vec2.Dot(RelativeVelocity(i), n);
                normalImpulse[i] = Math.Max(old - normalMass[i] * (vn - bounce[i]), 0);
                Push(i, n * (normalImpulse[i] - old));
            }
        }

        /// <summary>Velocity of B's contact point relative to A's.</summary>
        private Vec2 RelativeVelocity(int i)
        {
            Body a = A.Body, b = B.Body;
            return b.LinearVelocity + Vec2.Cross(b.AngularVelocity, offsetB[i])
                 - a.LinearVelocity - Vec2.Cross(a.AngularVelocity, offsetA[i]);
        }

        /// <summary>Applies impulse p to B at point i, and its opposite to A.</summary>
        private void Push(int i, Vec2 p)
        {
            Body a = A.Body, b = B.Body;
            a.LinearVelocity -= p * a.SolverInvMass;
            a.AngularVelocity -= a.SolverInvI * Vec2.Cross(offsetA[i], p);
            b.LinearVelocity += p * b.SolverInvMass;
            b.AngularVelocity += b.SolverInvI * Vec2.Cross(offsetB[i], p);
        }
    }
}
