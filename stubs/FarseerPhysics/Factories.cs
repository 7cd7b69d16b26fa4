// Stand-in for Farseer Physics: factories that make bodies, attach fixtures and join bodies.
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Factories
{
    public static class BodyFactory
    {
        public static Body CreateBody(World world)
        {
            return new Body(world);
        }

        /// <summary>
        /// Sizes are not checked here, while Farseer throws ArgumentOutOfRangeException when the
        /// width or height is not positive.
        /// </summary>
        public static Body CreateRectangle(World world, float width, float height, float density, Vector2 position, object userData)
        {
            Body body = new Body(world) { Position = position, UserData = userData };
            body.CreateFixture(new PolygonShape(PolygonTools.CreateRectangle(width * 0.5f, height * 0.5f), density), userData);
            return body;
        }

        /// <summary>
        /// A radius of zero or less is accepted here, while Farseer throws
        /// ArgumentOutOfRangeException for it.
        /// </summary>
        public static Body CreateCircle(World world, float radius, float density, Vector2 position, object userData)
        {
            Body body = new Body(world) { Position = position, UserData = userData };
            body.CreateFixture(new CircleShape(radius, density), userData);
            return body;
        }
    }

    public static class FixtureFactory
    {
        public static Fixture AttachEdge(Vector2 start, Vector2 end, Body body, object userData)
        {
            return body.CreateFixture(new EdgeShape(start, end), userData);
        }

        public static Fixture AttachRectangle(float width, float height, float density, Vector2 offset, Body body)
        {
            Vertices box = PolygonTools.CreateRectangle(width * 0.5f, height * 0.5f);
            for (int i = 0; i < box.Count; i++)
                box[i] += offset;
            return body.CreateFixture(new PolygonShape(box, density));
        }
    }

    // The anchors are not used: a joint keeps body B at the offset from body A it has now.
    public static class JointFactory
    {
        public static RevoluteJoint CreateRevoluteJoint(World world, Body bodyA, Body bodyB, Vector2 anchor)
        {
            RevoluteJoint joint = new RevoluteJoint(bodyA, bodyB);
            world.AddJoint(joint);
            return joint;
        }

        public static DistanceJoint CreateDistanceJoint(World world, Body bodyA, Body bodyB, Vector2 anchorA, Vector2 anchorB)
        {
            DistanceJoint joint = new DistanceJoint(bodyA, bodyB);
            world.AddJoint(joint);
            return joint;
        }
    }
}
