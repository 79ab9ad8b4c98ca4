// Replacement for the Box2DX physics library, written for this game.
// A rigid body: a frame (origin and angle) carrying shapes, moved by velocities that forces,
// gravity, contacts and joints change. A body with zero mass is static and never moves.
using System;
using System.Collections.Generic;
using Box2DX.Collision;
using Box2DX.Common;

namespace Box2DX.Dynamics
{
    public class BodyDef
    {
        public Vec2 Position;
        public float Angle;
        public bool IsBullet;
        public float AngularDamping;
        public bool FixedRotation;
        /// <summary>Mass the body starts with; a field, so definition.MassData.Mass = 1 works.</summary>
        public MassData MassData;
    }

    public class Body
    {
        internal World World;
        internal Body Prev, Next;
        internal readonly List<Shape> Shapes = new List<Shape>();

        internal XForm Frame;
        internal float Angle;
        internal Vec2 LocalCenter;
        internal Vec2 Center;
        internal Vec2 LinearVelocity;
        internal float AngularVelocity;
        internal float InvMass, InvI;
        internal bool Sleeping;

        private Vec2 force;
        private float torque;
        private float mass, inertia;
        private readonly float angularDamping;
        private readonly bool fixedRotation;
        private bool bullet;
        private object userData;

        internal Body(BodyDef def, World world)
        {
            World = world;
            Angle = def.Angle;
            Frame = new XForm(def.Position, def.Angle);
            Center = def.Position;
            angularDamping = def.AngularDamping;
            fixedRotation = def.FixedRotation;
            bullet = def.IsBullet;
            ApplyMass(def.MassData.Mass, def.MassData.I, new Vec2(0, 0));
        }

        internal bool IsStatic => InvMass == 0;
        internal bool IsAwake => InvMass > 0 && !Sleeping;

        /// <summary>Inverse mass as the solver sees it: bodies that are not awake do not move.</summary>
        internal float SolverInvMass => IsAwake ? InvMass : 0;
        internal float SolverInvI => IsAwake ? InvI : 0;

        public Shape CreateShape(ShapeDef def)
        {
            Shape shape = def.Create(this);
            Shapes.Add(shape);
            return shape;
        }

        /// <summary>The first shape created on this body, or null if it has none.</summary>
        public Shape GetShapeList() => Shapes.Count > 0 ? Shapes[0] : null;

        public void SetMass(MassData data) => ApplyMass(data.Mass, data.I, new Vec2(0, 0));

        /// <summary>Mass from every shape's density and area; the body turns about their centroid.</summary>
        public void SetMassFromShapes()
        {
            float total = 0, inertiaAboutOrigin = 0;
            Vec2 moment = new Vec2(0, 0);
            foreach (Shape shape in Shapes)
            {
                float m, i;
                Vec2 centroid;
                shape.ComputeMass(out m, out centroid, out i);
                total += m;
                moment += centroid * m;
                inertiaAboutOrigin += i;
            }
            Vec2 center = total > 0 ? moment * (1.0f / total) : new Vec2(0, 0);
            ApplyMass(total, inertiaAboutOrigin - total * center.LengthSquared(), center);
        }

        private void ApplyMass(float m, float i, Vec2 localCenter)
        {
            mass = m > 0 ? m : 0;
            inertia = i > 0 ? i : 0;
            InvMass = mass > 0 ? 1.0f / mass : 0;
            InvI = mass > 0 && inertia > 0 && !fixedRotation ? 1.0f / inertia : 0;
            // The origin stays put; only the point the body turns about moves.
            LocalCenter = localCenter;
            Center = Frame.Apply(localCenter);
            Sleeping = false;
            if (mass == 0)
            {
                LinearVelocity = new Vec2(0, 0);
                AngularVelocity = 0;
            }
        }

        public float GetMass() => mass;
        public float GetInertia() => inertia;
        public bool IsBullet() => bullet;
        public void SetBullet(bool flag) => bullet = flag;
        public void SetUserData(object data) => userData = data;
        public object GetUserData() => userData;
        public Vec2 GetPosition() => Frame.Position;
        public float GetAngle() => Angle;
        public Vec2 GetLinearVelocity() => LinearVelocity;
        public Body GetNext() => Next;

        /// <summary>Sets the velocity of the centre of mass and wakes the body; static bodies ignore it.</summary>
        public void SetLinearVelocity(Vec2 v)
        {
            if (IsStatic || !v.IsFinite())
                return;
            LinearVelocity = v;
            Sleeping = false;
        }

        /// <summary>
        /// Adds a force for the next step, applied at a world point, so a force off the centre of
        /// mass also turns the body. Wakes the body. Non-finite forces are ignored.
        /// </summary>
        public void ApplyForce(Vec2 f, Vec2 point)
        {
            if (IsStatic || !f.IsFinite() || !point.IsFinite())
                return;
            Sleeping = false;
            force += f;
            torque += Vec2.Cross(point - Center, f);
        }

        /// <summary>Holds the body still until a force or a velocity is given to it.</summary>
        public void PutToSleep()
        {
            Sleeping = true;
            LinearVelocity = new Vec2(0, 0);
            AngularVelocity = 0;
            force = new Vec2(0, 0);
            torque = 0;
        }

        internal void IntegrateVelocity(Vec2 gravity, float dt)
        {
            LinearVelocity += (gravity + force * InvMass) * dt;
            AngularVelocity += torque * InvI * dt;
            AngularVelocity *= Math.Clamp(1.0f - dt * angularDamping, 0.0f, 1.0f);
        }

        internal void ClearForces()
        {
            force = new Vec2(0, 0);
            torque = 0;
        }

        internal void IntegratePosition(float dt)
        {
            Center += LinearVelocity * dt;
            Angle += AngularVelocity * dt;
            SyncFrame();
        }

        internal void MoveCenter(Vec2 delta)
        {
            Center += delta;
            SyncFrame();
        }

        private void SyncFrame() => Frame = new XForm(Center - new XForm(new Vec2(0, 0), Angle).Rotate(LocalCenter), Angle);
    }
}
