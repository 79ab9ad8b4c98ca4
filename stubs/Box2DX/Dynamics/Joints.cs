// Replacement for the Box2DX physics library, written for this game.
// Joints tie two bodies together. Only the distance joint is needed: it keeps the centres of
// mass of its two bodies Length apart, firmly or springily depending on DampingRatio.
using System;
using Box2DX.Common;

namespace Box2DX.Dynamics
{
    public abstract class Joint
    {
        internal Joint Prev, Next;
        internal World World;
        internal readonly Body Body1, Body2;

        internal Joint(Body body1, Body body2)
        {
            Body1 = body1;
            Body2 = body2;
        }

        public Joint GetNext() => Next;

        internal abstract void Prepare(float dt);
        internal abstract void SolveVelocity();
        internal abstract void SolvePosition();
    }

    public class DistanceJointDef
    {
        public Body Body1;
        public Body Body2;
        public float Length = 1.0f;
        /// <summary>0 gives a stiff rod; larger values give a softer, more damped link.</summary>
        public float DampingRatio;
    }

    public class DistanceJoint : Joint
    {
        private const float Baumgarte = 0.2f;
        private const float MaxCorrection = 0.2f;

        private readonly float length, softness;
        private Vec2 axis;
        private float effectiveMass, compliance, bias, impulse;
        private bool active;

        internal DistanceJoint(DistanceJointDef def) : base(def.Body1, def.Body2)
        {
            length = def.Length;
            softness = Math.Max(def.DampingRatio, 0);
        }

        internal override void Prepare(float dt)
        {
            Vec2 d = Body2.Center - Body1.Center;
            float distance = d.Length();
            float k = Body1.SolverInvMass + Body2.SolverInvMass;
            impulse = 0;
            active = k > 0 && distance > 1e-6f;
            if (!active)
                return;
            axis = d * (1.0f / distance);
            // A soft joint lets its accumulated impulse give way (compliance) and pulls the length
            // back through a velocity bias; a stiff one is put right in SolvePosition instead.
            compliance = softness * k;
            bias = softness > 0 ? Baumgarte * (distance - length) / dt : 0;
            effectiveMass = 1.0f / (k + compliance);
        }

        internal override void SolveVelocity()
        {
            if (!active)
                return;
            float stretchRate = Vec2.Dot(Body2.LinearVelocity - Body1.LinearVelocity, axis);
            float step = -effectiveMass * (stretchRate + bias + compliance * impulse);
            impulse += step;
            Body1.LinearVelocity -= axis * (step * Body1.SolverInvMass);
            Body2.LinearVelocity += axis * (step * Body2.SolverInvMass);
        }

        internal override void SolvePosition()
        {
            float k = Body1.SolverInvMass + Body2.SolverInvMass;
            if (softness > 0 || k == 0)
                return;
            Vec2 d = Body2.Center - Body1.Center;
            float distance = d.Length();
            if (distance < 1e-6f)
                return;
            Vec2 u = d * (1.0f / distance);
            float error = Math.Clamp(distance - length, -MaxCorrection, MaxCorrection);
            Body1.MoveCenter(u * (error * Body1.SolverInvMass / k));
            Body2.MoveCenter(-u * (error * Body2.SolverInvMass / k));
        }
    }
}
