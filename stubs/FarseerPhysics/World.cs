// Stand-in for Farseer Physics: the world. Step moves bodies, keeps contacts between overlapping fixtures (outlines for
// polygons and edges, true distance for a circle against an edge, bounds otherwise), raises OnCollision and pushes
// dynamic bodies out of static and kinematic ones. Not a physics engine: dynamic bodies pass through each other, and
// there is no friction or restitution.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    // Answer -1 to skip the fixture, 0 to stop, the fraction to keep only nearer hits, 1 to go on.
    public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction);

    public class World
    {
        private readonly Vector2 _gravity;
        private readonly List<Body> _bodies = new List<Body>();
        private readonly List<Joint> _joints = new List<Joint>();
        private Dictionary<(int, int), Contact> _contacts = new Dictionary<(int, int), Contact>();

        public World(Vector2 gravity)
        {
            _gravity = gravity;
        }

        internal void AddBody(Body body)
        {
            body.World = this;
            _bodies.Add(body);
        }

        internal void AddJoint(Joint joint)
        {
            _joints.Add(joint);
        }

        public void RemoveBody(Body body)
        {
            if (body == null || !_bodies.Remove(body))
                return;
            _joints.RemoveAll(j => j.BodyA == body || j.BodyB == body);
            DropContacts(c => c.FixtureA.Body == body || c.FixtureB.Body == body);
            body.World = null;
            body.ContactList = null;
        }

        public void RemoveJoint(Joint joint)
        {
            _joints.Remove(joint);
        }

        public void Clear()
        {
            foreach (Contact c in _contacts.Values)
                c.Touching = false;
            _contacts.Clear();
            foreach (Body b in _bodies)
            {
                b.World = null;
                b.ContactList = null;
            }
            _bodies.Clear();
            _joints.Clear();
        }

        public void Step(float dt)
        {
            RunMotors();

            foreach (Body b in _bodies)
            {
                if (!b.Enabled || b.BodyType == BodyType.Static)
                    continue;
                if (b.BodyType == BodyType.Dynamic)
                {
                    Vector2 v = b.LinearVelocity;
                    if (!b.IgnoreGravity)
                        v += _gravity * dt;
                    v *= 1f / (1f + dt * b.LinearDamping);
                    b.LinearVelocity = v;
                }
                b.Position += b.LinearVelocity * dt;
                if (!b.FixedRotation || b.BodyType == BodyType.Kinematic)
                    b.Rotation += b.AngularVelocity * dt;
            }

            foreach (Joint j in _joints)
            {
                if (!j.BodyA.Enabled || !j.BodyB.Enabled)
                    continue;
                // Body B is snapped to body A's position plus the stored offset, and A's linear
                // velocity is copied to it. Body A's rotation is not applied, and neither is the
                // joint's type or its settings such as DampingRatio and Frequency. In Farseer, a
                // revolute joint lets B turn about its anchor, and a soft distance joint acts as a
                // spring.
                j.BodyB.Position = j.BodyA.Position + j.Offset;
                j.BodyB.LinearVelocity = j.BodyA.LinearVelocity;
            }

            UpdateContacts();
            PushOut();
        }

        // A motor whose circle body touches something (not a sensor) rolls both joined bodies at speed x radius.
        private void RunMotors()
        {
            foreach (Joint j in _joints)
            {
                RevoluteJoint motor = j as RevoluteJoint;
                if (motor == null || !motor.MotorEnabled || !j.BodyA.Enabled || !j.BodyB.Enabled)
                    continue;
                Body wheel = Circle(j.BodyB) != null ? j.BodyB : Circle(j.BodyA) != null ? j.BodyA : null;
                if (wheel == null || !OnSolidGround(wheel))
                    continue;
                // Both bodies are given the speed along x directly, and MaxMotorTorque is never
                // read. Farseer's motor instead drives the joint's relative angular speed toward
                // MotorSpeed with torque capped by MaxMotorTorque, so a heavy or blocked wheel can
                // stall.
                float speed = motor.MotorSpeed * Circle(wheel).Radius;
                j.BodyA.LinearVelocity = new Vector2(speed, j.BodyA.LinearVelocity.Y);
                j.BodyB.LinearVelocity = new Vector2(speed, j.BodyB.LinearVelocity.Y);
                wheel.AngularVelocity = motor.MotorSpeed;
            }
        }

        private static CircleShape Circle(Body body)
        {
            foreach (Fixture f in body.FixtureList)
                if (f.Shape is CircleShape)
                    return (CircleShape)f.Shape;
            return null;
        }

        private static bool OnSolidGround(Body body)
        {
            for (ContactEdge e = body.ContactList; e != null; e = e.Next)
                if (e.Contact.IsTouching() && !e.Contact.FixtureA.IsSensor && !e.Contact.FixtureB.IsSensor)
                    return true;
            return false;
        }

        private struct Entry
        {
            public Fixture Fixture;
            public Vector2 Min, Max;
        }

        private void UpdateContacts()
        {
            List<Entry> entries = new List<Entry>();
            foreach (Body b in _bodies)
            {
                if (!b.Enabled)
                    continue;
                foreach (Fixture f in b.FixtureList)
                {
                    Entry e = new Entry { Fixture = f };
                    f.GetBounds(out e.Min, out e.Max);
                    entries.Add(e);
                }
            }
            entries.Sort((x, y) => x.Min.X.CompareTo(y.Min.X));

            var current = new Dictionary<(int, int), Contact>();
            var begun = new List<Contact>();
            for (int i = 0; i < entries.Count; i++)
            {
                for (int k = i + 1; k < entries.Count && entries[k].Min.X <= entries[i].Max.X; k++)
                {
                    Fixture a = entries[i].Fixture, b = entries[k].Fixture;
                    if (!ShouldCollide(a.Body, b.Body))
                        continue;
                    Vector2 normal, point;
                    float depth;
                    if (!Collide(a, b, out normal, out depth, out point))
                        continue;
                    var key = a.Id < b.Id ? (a.Id, b.Id) : (b.Id, a.Id);
                    Contact contact;
                    if (!_contacts.TryGetValue(key, out contact))
                    {
                        // The dynamic body's fixture comes first, so the manifold point is relative to it.
                        bool swap = b.Body.BodyType == BodyType.Dynamic && a.Body.BodyType != BodyType.Dynamic;
                        contact = swap ? new Contact(b, a) : new Contact(a, b);
                        begun.Add(contact);
                    }
                    if (contact.FixtureA != a)
                        Collide(contact.FixtureA, contact.FixtureB, out normal, out depth, out point);
                    // The normal is stored as a world direction, and the point is taken relative
                    // to body A's position without undoing its rotation. In Farseer, LocalNormal
                    // and LocalPoint are in a body's local frame, chosen by the manifold type.
                    contact.Manifold = new Manifold
                    {
                        LocalNormal = normal,
                        PointCount = 1,
                        Points = new[] { new ManifoldPoint { LocalPoint = point - contact.FixtureA.Body.Position } }
                    };
                    current[key] = contact;
                }
            }

            // Contacts that no longer overlap are only marked not touching and dropped, and no
            // separation event is raised. Farseer reports the end of touching through
            // OnSeparation.
            foreach (var pair in _contacts)
                if (!current.ContainsKey(pair.Key))
                    pair.Value.Touching = false;
            _contacts = current;
            RebuildContactLists();

            foreach (Contact c in begun)
            {
                if (!c.Touching)
                    continue; // an earlier handler removed one of its bodies
                bool blockA = c.FixtureA.Body.RaiseOnCollision(c.FixtureA, c.FixtureB, c);
                bool blockB = c.FixtureB.Body.RaiseOnCollision(c.FixtureB, c.FixtureA, c);
                c.Enabled = blockA && blockB;
            }
        }

        private static bool ShouldCollide(Body a, Body b)
        {
            if (a == b || (a.BodyType != BodyType.Dynamic && b.BodyType != BodyType.Dynamic))
                return false;
            if ((a.CollisionCategories & b.CollidesWith) == 0 || (b.CollisionCategories & a.CollidesWith) == 0)
                return false;
            return !a.Ignores(b) && !b.Ignores(a);
        }

        // Overlap of two fixtures: normal (unit, from a towards b), depth and a world contact point.
        private static bool Collide(Fixture a, Fixture b, out Vector2 normal, out float depth, out Vector2 point)
        {
            if (a.Shape is CircleShape && b.Shape is EdgeShape)
                return CircleEdge(a, b, 1f, out normal, out depth, out point);
            if (a.Shape is EdgeShape && b.Shape is CircleShape)
                return CircleEdge(b, a, -1f, out normal, out depth, out point);
            if (!(a.Shape is CircleShape) && !(b.Shape is CircleShape))
                return Separate(Corners(a), Corners(b), out normal, out depth, out point);

            Vector2 aMin, aMax, bMin, bMax;
            a.GetBounds(out aMin, out aMax);
            b.GetBounds(out bMin, out bMax);
            normal = Vector2.Zero;
            depth = 0f;
            point = Vector2.Zero;
            if (aMin.X > bMax.X || bMin.X > aMax.X || aMin.Y > bMax.Y || bMin.Y > aMax.Y)
                return false;
            point = (Vector2.Max(aMin, bMin) + Vector2.Min(aMax, bMax)) * 0.5f;
            // The shortest of the four moves that would take a out of b (an edge's bounds can be flat).
            float[] moves = { aMax.X - bMin.X, bMax.X - aMin.X, aMax.Y - bMin.Y, bMax.Y - aMin.Y };
            Vector2[] normals = { Vector2.UnitX, -Vector2.UnitX, Vector2.UnitY, -Vector2.UnitY };
            int best = 0;
            for (int i = 1; i < 4; i++)
                if (moves[i] < moves[best])
                    best = i;
            depth = moves[best];
            normal = normals[best];
            return true;
        }

        private static Vector2[] Corners(Fixture f)
        {
            Body body = f.Body;
            EdgeShape edge = f.Shape as EdgeShape;
            if (edge != null)
                return new[] { Shape.Place(edge.Vertex1, body.Position, body.Rotation), Shape.Place(edge.Vertex2, body.Position, body.Rotation) };
            Vertices vertices = ((PolygonShape)f.Shape).Vertices;
            Vector2[] corners = new Vector2[vertices.Count];
            for (int i = 0; i < corners.Length; i++)
                corners[i] = Shape.Place(vertices[i], body.Position, body.Rotation);
            return corners;
        }

        // Polygons and edges (convex outlines): the shortest move out along the sides' normals, so slopes are slopes
        // and not their bounding boxes.
        private static bool Separate(Vector2[] a, Vector2[] b, out Vector2 normal, out float depth, out Vector2 point)
        {
            normal = Vector2.Zero;
            depth = float.MaxValue;
            point = Vector2.Zero;
            foreach (Vector2[] outline in new[] { a, b })
            {
                for (int i = 0; i < outline.Length; i++)
                {
                    Vector2 side = outline[(i + 1) % outline.Length] - outline[i];
                    if (side == Vector2.Zero)
                        continue;
                    Vector2 axis = Vector2.Normalize(new Vector2(-side.Y, side.X));
                    float aMin, aMax, bMin, bMax;
                    Project(a, axis, out aMin, out aMax);
                    Project(b, axis, out bMin, out bMax);
                    if (aMax < bMin || bMax < aMin)
                        return false;
                    if (aMax - bMin < depth)
                    {
                        depth = aMax - bMin;
                        normal = axis;
                    }
                    if (bMax - aMin < depth)
                    {
                        depth = bMax - aMin;
                        normal = -axis;
                    }
                }
            }
            // The corner of a deepest along the normal.
            float deepest = float.MinValue;
            foreach (Vector2 v in a)
                if (Vector2.Dot(v, normal) > deepest)
                {
                    deepest = Vector2.Dot(v, normal);
                    point = v;
                }
            return normal != Vector2.Zero;
        }

        private static void Project(Vector2[] outline, Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (Vector2 v in outline)
            {
                float d = Vector2.Dot(v, axis);
                min = Math.Min(min, d);
                max = Math.Max(max, d);
            }
        }

        // sign 1: normal from the circle towards the edge; -1: from the edge towards the circle.
        private static bool CircleEdge(Fixture circle, Fixture edge, float sign, out Vector2 normal, out float depth, out Vector2 point)
        {
            float radius = ((CircleShape)circle.Shape).Radius;
            EdgeShape e = (EdgeShape)edge.Shape;
            Vector2 centre = circle.Body.Position;
            Vector2 p1 = Shape.Place(e.Vertex1, edge.Body.Position, edge.Body.Rotation);
            Vector2 p2 = Shape.Place(e.Vertex2, edge.Body.Position, edge.Body.Rotation);
            Vector2 seg = p2 - p1;
            float len2 = seg.LengthSquared();
            float t = len2 > 0f ? MathHelper.Clamp(Vector2.Dot(centre - p1, seg) / len2, 0f, 1f) : 0f;
            point = p1 + seg * t;
            Vector2 away = centre - point;
            float dist = away.Length();
            depth = radius - dist;
            if (dist > 0f)
                away /= dist;
            else
                away = len2 > 0f ? Vector2.Normalize(new Vector2(seg.Y, -seg.X)) : new Vector2(0f, -1f);
            normal = -away * sign;
            return depth >= 0f;
        }

        // Moves dynamic bodies out of blocking static and kinematic fixtures and stops their velocity into them.
        private void PushOut()
        {
            foreach (Contact c in new List<Contact>(_contacts.Values))
            {
                if (!c.Touching || !c.Enabled || c.FixtureA.IsSensor || c.FixtureB.IsSensor)
                    continue;
                Fixture mover = c.FixtureA, wall = c.FixtureB;
                if (wall.Body.BodyType == BodyType.Dynamic)
                {
                    mover = c.FixtureB;
                    wall = c.FixtureA;
                }
                if (mover.Body.BodyType != BodyType.Dynamic || wall.Body.BodyType == BodyType.Dynamic)
                    continue;
                Vector2 normal, point;
                float depth;
                if (!Collide(mover, wall, out normal, out depth, out point))
                    continue;
                Vector2 push = -normal * depth;
                Vector2 wallVelocity = wall.Body.BodyType == BodyType.Kinematic ? wall.Body.LinearVelocity : Vector2.Zero;
                foreach (Body b in JointGroup(mover.Body))
                {
                    if (b.BodyType != BodyType.Dynamic || !b.Enabled)
                        continue;
                    b.Position += push;
                    float into = Vector2.Dot(b.LinearVelocity - wallVelocity, -normal);
                    if (into < 0f)
                        b.LinearVelocity -= into * -normal;
                }
            }
        }

        // The body, its joint root (body A of a joint where it is body B) and everything jointed to that root.
        private List<Body> JointGroup(Body body)
        {
            Body root = body;
            foreach (Joint j in _joints)
                if (j.BodyB == body)
                {
                    root = j.BodyA;
                    break;
                }
            List<Body> group = new List<Body> { root };
            foreach (Joint j in _joints)
                if (j.BodyA == root && !group.Contains(j.BodyB))
                    group.Add(j.BodyB);
            if (!group.Contains(body))
                group.Add(body);
            return group;
        }

        internal void DropContacts(Predicate<Contact> match)
        {
            List<(int, int)> gone = new List<(int, int)>();
            foreach (var pair in _contacts)
                if (match(pair.Value))
                    gone.Add(pair.Key);
            if (gone.Count == 0)
                return;
            foreach (var key in gone)
            {
                _contacts[key].Touching = false;
                _contacts.Remove(key);
            }
            RebuildContactLists();
        }

        private void RebuildContactLists()
        {
            foreach (Body b in _bodies)
                b.ContactList = null;
            foreach (Contact c in _contacts.Values)
            {
                c.FixtureB.Body.ContactList = new ContactEdge { Contact = c, Next = c.FixtureB.Body.ContactList };
                c.FixtureA.Body.ContactList = new ContactEdge { Contact = c, Next = c.FixtureA.Body.ContactList };
            }
        }

        // Reports, nearest first, the fixtures whose bounds the segment enters (not those it starts inside).
        public void RayCast(RayCastCallback callback, Vector2 point1, Vector2 point2)
        {
            // Hits are tested against each fixture's axis-aligned bounds, with the normal of the
            // box face entered, and are handed over sorted by fraction. Farseer casts against the
            // actual shape, so slopes and circles give their own points and normals, and it
            // reports fixtures in no guaranteed order.
            Vector2 d = point2 - point1;
            var hits = new List<(float t, Fixture f, Vector2 n)>();
            foreach (Body b in _bodies)
            {
                if (!b.Enabled)
                    continue;
                foreach (Fixture f in b.FixtureList)
                {
                    Vector2 min, max, n;
                    float t;
                    f.GetBounds(out min, out max);
                    if (Enters(point1, d, min, max, out t, out n))
                        hits.Add((t, f, n));
                }
            }
            hits.Sort((x, y) => x.t.CompareTo(y.t));

            float maxFraction = 1f;
            foreach (var hit in hits)
            {
                if (hit.t > maxFraction)
                    break;
                float answer = callback(hit.f, point1 + d * hit.t, hit.n, hit.t);
                if (answer == 0f)
                    return;
                if (answer > 0f && answer < maxFraction)
                    maxFraction = answer;
            }
        }

        private static bool Enters(Vector2 p, Vector2 d, Vector2 min, Vector2 max, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = Vector2.Zero;
            if (p.X >= min.X && p.X <= max.X && p.Y >= min.Y && p.Y <= max.Y)
                return false;
            float tMax = 1f;
            for (int axis = 0; axis < 2; axis++)
            {
                float pa = axis == 0 ? p.X : p.Y, da = axis == 0 ? d.X : d.Y;
                float lo = axis == 0 ? min.X : min.Y, hi = axis == 0 ? max.X : max.Y;
                if (Math.Abs(da) < 1e-12f)
                {
                    if (pa < lo || pa > hi)
                        return false;
                    continue;
                }
                float t1 = (lo - pa) / da, t2 = (hi - pa) / da;
                if (t1 > t2)
                {
                    float s = t1; t1 = t2; t2 = s;
                }
                if (t1 > t)
                {
                    t = t1;
                    normal = axis == 0 ? new Vector2(da > 0 ? -1f : 1f, 0f) : new Vector2(0f, da > 0 ? -1f : 1f);
                }
                tMax = Math.Min(tMax, t2);
                if (t > tMax)
                    return false;
            }
            return normal != Vector2.Zero;
        }
    }
}
