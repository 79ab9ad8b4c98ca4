// Replacement for the Box2DX physics library, written for this game.
// The world owns the bodies and joints and advances them: forces and gravity, contact
// detection and reporting, velocity solving, integration and position correction.
using System;
using System.Collections.Generic;
using Box2DX.Collision;
using Box2DX.Common;

namespace Box2DX.Dynamics
{
    public class World
    {
        private const float Baumgarte = 0.2f;
        private const float Slop = 0.005f;
        private const float MaxCorrection = 0.2f;

        private readonly Vec2 gravity;
        private ContactListener listener;
        private bool warmStarting = true;
        private Body bodyList;
        private Joint jointList;
        private int stamp;

        private readonly Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();
        private readonly List<Contact> touching = new List<Contact>();
        private readonly List<Contact> parted = new List<Contact>();
        private readonly List<(AABB box, Shape shape)> proxies = new List<(AABB, Shape)>();

        /// <summary>
        /// The bounds are not enforced (bodies outside them keep moving) and bodies never fall
        /// asleep by themselves, so worldBounds and doSleep are accepted but unused.
        /// </summary>
        public World(AABB worldBounds, Vec2 gravity, bool doSleep)
        {
            this.gravity = gravity;
        }

        public void SetContactListener(ContactListener listener) => this.listener = listener;
        public void SetWarmStarting(bool flag) => warmStarting = flag;
        public Body GetBodyList() => bodyList;
        public Joint GetJointList() => jointList;

        public Body CreateBody(BodyDef def)
        {
            Body body = new Body(def, this);
            body.Next = bodyList;
            if (bodyList != null) bodyList.Prev = body;
            bodyList = body;
            return body;
        }

        /// <summary>
        /// Removes the body, its joints and its contacts (reporting Remove for each contact point).
        /// The body's GetNext still answers, so a caller walking the list can carry on.
        /// </summary>
        public void DestroyBody(Body body)
        {
            if (body == null || body.World != this)
                return;
            for (Joint j = jointList; j != null; j = j.Next)
            {
                if (j.Body1 == body || j.Body2 == body)
                    DestroyJoint(j);
            }
            parted.Clear();
            if (body.Shapes.Count > 0)
            {
                foreach (Contact c in contacts.Values)
                {
                    if (c.A.Body == body || c.B.Body == body)
                        parted.Add(c);
                }
            }
            ReportParted();
            if (body.Prev != null) body.Prev.Next = body.Next;
            else bodyList = body.Next;
            if (body.Next != null) body.Next.Prev = body.Prev;
            body.World = null;
        }

        public Joint CreateJoint(DistanceJointDef def)
        {
            Joint joint = new DistanceJoint(def);
            joint.World = this;
            joint.Next = jointList;
            if (jointList != null) jointList.Prev = joint;
            jointList = joint;
            return joint;
        }

        /// <summary>Like DestroyBody, leaves the joint's GetNext intact; a second call does nothing.</summary>
        public void DestroyJoint(Joint joint)
        {
            if (joint == null || joint.World != this)
                return;
            if (joint.Prev != null) joint.Prev.Next = joint.Next;
            else jointList = joint.Next;
            if (joint.Next != null) joint.Next.Prev = joint.Prev;
            joint.World = null;
        }

        /// <summary>
        /// A dt of zero or less returns at once, so contacts are not updated either; Box2D still
        /// updates contacts in such a step and skips only the solving. This stub also never runs
        /// the continuous-collision pass that Box2D uses for bullet bodies, so IsBullet has no
        /// effect on stepping here.
        /// </summary>
        public void Step(float dt, int velocityIterations, int positionIterations)
        {
            if (dt <= 0)
                return;
            stamp++;
            for (Body b = bodyList; b != null; b = b.Next)
            {
                if (b.IsAwake)
                    b.IntegrateVelocity(gravity, dt);
                b.ClearForces();
            }
            for (Joint j = jointList; j != null; j = j.Next)
                WakeTogether(j.Body1, j.Body2);
            FindContacts();

            for (Joint j = jointList; j != null; j = j.Next)
                j.Prepare(dt);
            foreach (Contact c in touching)
                c.Prepare(warmStarting);
            for (int i = 0; i < Math.Max(velocityIterations, 1); i++)
            {
                for (Joint j = jointList; j != null; j = j.Next)
                    j.SolveVelocity();
                foreach (Contact c in touching)
                    c.SolveVelocity();
            }

            for (Body b = bodyList; b != null; b = b.Next)
            {
                if (b.IsAwake)
                    b.IntegratePosition(dt);
            }

            for (int i = 0; i < Math.Max(positionIterations, 1); i++)
            {
                foreach (Contact c in touching)
                    Separate(c);
                for (Joint j = jointList; j != null; j = j.Next)
                    j.SolvePosition();
            }
        }

        /// <summary>A sleeping body joined to or pressed by an awake one wakes up.</summary>
        private static void WakeTogether(Body a, Body b)
        {
            if (a.IsAwake && b.Sleeping && !b.IsStatic) b.Sleeping = false;
            if (b.IsAwake && a.Sleeping && !a.IsStatic) a.Sleeping = false;
        }

        /// <summary>
        /// Sweeps the shapes' bounding boxes along x to find overlapping pairs, tests them, reports
        /// new, continuing and ended contacts, and gathers this step's solid contacts into
        /// touching. Pairs in which neither body is awake are not tested and keep their last state.
        /// </summary>
        private void FindContacts()
        {
            proxies.Clear();
            for (Body b = bodyList; b != null; b = b.Next)
            {
                foreach (Shape s in b.Shapes)
                {
                    AABB box;
                    s.ComputeAABB(out box, b.Frame);
                    proxies.Add((box, s));
                }
            }
            proxies.Sort((p, q) => p.box.LowerBound.X.CompareTo(q.box.LowerBound.X));

            touching.Clear();
            for (int i = 0; i < proxies.Count; i++)
            {
                Shape s1 = proxies[i].shape;
                for (int k = i + 1; k < proxies.Count && proxies[k].box.LowerBound.X <= proxies[i].box.UpperBound.X; k++)
                {
                    Shape s2 = proxies[k].shape;
                    // Bodies linked by a joint are still tested against each other here. In Box2D,
                    // a pair joined by a joint does not collide unless the joint's definition
                    // allows connected collision, and by default it does not.
                    if (s1.Body == s2.Body || !(s1.Body.IsAwake || s2.Body.IsAwake))
                        continue;
                    if (!proxies[i].box.Overlaps(proxies[k].box) || !s1.Filter.Accepts(s2.Filter))
                        continue;
                    Shape a = s1.Id < s2.Id ? s1 : s2, b = a == s1 ? s2 : s1;
                    Manifold m;
                    if (Collide.Shapes(a, a.Body.Frame, b, b.Body.Frame, out m))
                        Touch(a, b, m);
                }
            }

            parted.Clear();
            foreach (Contact c in contacts.Values)
            {
                if (c.Stamp != stamp && (c.A.Body.IsAwake || c.B.Body.IsAwake))
                    parted.Add(c);
            }
            ReportParted();
        }

        private void Touch(Shape a, Shape b, Manifold m)
        {
            long key = Key(a, b);
            Contact c;
            if (contacts.TryGetValue(key, out c))
            {
                c.Manifold = m;
                if (listener != null)
                {
                    foreach (ContactPoint p in c.Points)
                        listener.Persist(p);
                }
            }
            else
            {
                c = new Contact(a, b, m);
                contacts.Add(key, c);
                if (listener != null)
                {
                    foreach (ContactPoint p in c.Points)
                        listener.Add(p);
                }
            }
            c.Stamp = stamp;
            if (!c.IsSensor)
            {
                WakeTogether(a.Body, b.Body);
                touching.Add(c);
            }
        }

        private static long Key(Shape a, Shape b) => ((long)a.Id << 32) | (uint)b.Id;

        private void ReportParted()
        {
            foreach (Contact c in parted)
            {
                contacts.Remove(Key(c.A, c.B));
                if (listener != null)
                {
                    foreach (ContactPoint p in c.Points)
                        listener.Remove(p);
                }
            }
            parted.Clear();
        }

        /// <summary>Pushes a pair apart along the contact normal, lighter bodies moving more.</summary>
        private static void Separate(Contact c)
        {
            Body a = c.A.Body, b = c.B.Body;
            float ima = a.SolverInvMass, imb = b.SolverInvMass;
            Manifold m;
            if (ima + imb == 0 || !Collide.Shapes(c.A, a.Frame, c.B, b.Frame, out m))
                return;
            float deepest = m.Separation0;
            if (m.Count > 1) deepest = Math.Min(deepest, m.Separation1);
            float correction = Math.Clamp(Baumgarte * (deepest + Slop), -MaxCorrection, 0);
            if (correction == 0)
                return;
            Vec2 push = m.Normal * (-correction / (ima + imb));
            a.MoveCenter(-push * ima);
            b.MoveCenter(push * imb);
        }
    }
}
