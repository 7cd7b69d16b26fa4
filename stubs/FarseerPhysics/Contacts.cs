// Stand-in for Farseer Physics: a contact between two overlapping fixtures, and the per-body linked list of contacts.
using FarseerPhysics.Collision;

namespace FarseerPhysics.Dynamics.Contacts
{
    public class ContactEdge
    {
        public Contact Contact { get; internal set; }
        public ContactEdge Next { get; internal set; }
    }

    public class Contact
    {
        // False when an OnCollision handler answered false: the contact is reported but does not block.
        internal bool Enabled = true;
        internal bool Touching = true;

        internal Contact(Fixture fixtureA, Fixture fixtureB)
        {
            FixtureA = fixtureA;
            FixtureB = fixtureB;
        }

        public Fixture FixtureA { get; private set; }
        public Fixture FixtureB { get; private set; }
        public Manifold Manifold { get; internal set; }

        public bool IsTouching()
        {
            return Touching;
        }

        public void GetManifold(out Manifold manifold)
        {
            manifold = Manifold;
        }
    }
}
