// Stand-in for Farseer Physics: joints. Every joint keeps body B at the offset from body A it had when the joint was made;
// a revolute joint's motor rolls the pair (see World.Step).
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Joints
{
    public abstract class Joint
    {
        internal Body BodyA, BodyB;
        internal Vector2 Offset;

        internal Joint(Body bodyA, Body bodyB)
        {
            BodyA = bodyA;
            BodyB = bodyB;
            Offset = bodyB.Position - bodyA.Position;
        }
    }

    public class RevoluteJoint : Joint
    {
        internal RevoluteJoint(Body bodyA, Body bodyB) : base(bodyA, bodyB) { }

        public float MotorSpeed { get; set; }
        public float MaxMotorTorque { get; set; }
        public bool MotorEnabled { get; set; }
    }

    public class DistanceJoint : Joint
    {
        internal DistanceJoint(Body bodyA, Body bodyB) : base(bodyA, bodyB) { }

        public float DampingRatio { get; set; }
        public float Frequency { get; set; }
    }
}
