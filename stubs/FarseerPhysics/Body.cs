// Stand-in for Farseer Physics: bodies and their fixtures. A body holds position, rotation, velocities and collision
// filters; its mass is the sum of density x area of its fixtures (1 when that is not positive).
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic
    }

    [Flags]
    public enum Category
    {
        None = 0,
        All = int.MaxValue,
        Cat1 = 1,
        Cat2 = 2,
        Cat3 = 4,
        Cat4 = 8,
        Cat5 = 16,
        Cat6 = 32,
        Cat7 = 64
    }

    // fixtureA is the fixture of the body whose handler is called.
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    public class Fixture
    {
        private static int _nextId;
        internal readonly int Id = System.Threading.Interlocked.Increment(ref _nextId);

        internal Fixture(Body body, Shape shape, object userData)
        {
            Body = body;
            Shape = shape;
            UserData = userData;
        }

        public Body Body { get; internal set; }
        public Shape Shape { get; private set; }
        public ShapeType ShapeType { get { return Shape.ShapeType; } }
        public bool IsSensor { get; set; }
        public object UserData { get; set; }

        internal void GetBounds(out Vector2 min, out Vector2 max)
        {
            Shape.GetBounds(Body.Position, Body.Rotation, out min, out max);
        }
    }

    public class Body
    {
        internal World World;
        private readonly System.Collections.Generic.HashSet<Body> _ignored = new System.Collections.Generic.HashSet<Body>();
        private bool _enabled = true;
        private bool _isSensor;

        public Body(World world)
        {
            BodyType = BodyType.Static;
            CollisionCategories = Category.Cat1;
            CollidesWith = Category.All;
            FixtureList = new List<Fixture>();
            if (world != null)
                world.AddBody(this);
        }

        public BodyType BodyType { get; set; }
        public Vector2 Position { get; set; }
        public float Rotation { get; set; }
        /// <summary>
        /// Here a velocity is stored for any body type, while Farseer ignores a linear or angular
        /// velocity set on a static body.
        /// </summary>
        public Vector2 LinearVelocity { get; set; }
        public float AngularVelocity { get; set; }
        public float LinearDamping { get; set; }
        public bool IgnoreGravity { get; set; }
        public bool FixedRotation { get; set; }
        public float Friction { get; set; }
        public float Restitution { get; set; }
        public object UserData { get; set; }
        public Category CollisionCategories { get; set; }
        public Category CollidesWith { get; set; }
        public List<Fixture> FixtureList { get; private set; }
        public ContactEdge ContactList { get; internal set; }

        public event OnCollisionEventHandler OnCollision;

        // A disabled body neither moves nor collides; its contacts go at once.
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                if (!value && World != null)
                    World.DropContacts(c => c.FixtureA.Body == this || c.FixtureB.Body == this);
            }
        }

        // Sets every fixture the body has now.
        public bool IsSensor
        {
            get { return _isSensor; }
            set
            {
                _isSensor = value;
                foreach (Fixture f in FixtureList)
                    f.IsSensor = value;
            }
        }

        internal float Mass
        {
            get
            {
                float mass = 0f;
                foreach (Fixture f in FixtureList)
                    mass += f.Shape.Density * f.Shape.Area;
                return mass > 0f ? mass : 1f;
            }
        }

        public Fixture CreateFixture(Shape shape, object userData = null)
        {
            Fixture fixture = new Fixture(this, shape, userData);
            FixtureList.Add(fixture);
            return fixture;
        }

        public void DestroyFixture(Fixture fixture)
        {
            if (!FixtureList.Remove(fixture))
                return;
            if (World != null)
                World.DropContacts(c => c.FixtureA == fixture || c.FixtureB == fixture);
        }

        // Only dynamic bodies respond to impulses.
        public void ApplyLinearImpulse(Vector2 impulse)
        {
            // Farseer's version also wakes a sleeping body, but this stub's Body has no sleep
            // state, so nothing else changes.
            if (BodyType == BodyType.Dynamic)
                LinearVelocity += impulse / Mass;
        }

        public void IgnoreCollisionWith(Body other)
        {
            _ignored.Add(other);
        }

        internal bool Ignores(Body other)
        {
            return _ignored.Contains(other);
        }

        // Calls every handler; the contact blocks only if none answers false.
        internal bool RaiseOnCollision(Fixture own, Fixture other, Contact contact)
        {
            OnCollisionEventHandler handlers = OnCollision;
            if (handlers == null)
                return true;
            bool result = true;
            foreach (OnCollisionEventHandler h in handlers.GetInvocationList())
                result = h(own, other, contact) && result;
            return result;
        }
    }
}
