using System.Collections.Generic;
using Artemis;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace AttractionLibrary.Components
{
    /// <summary>
    /// The player's input state and the bodies it drives: the player body, the tire
    /// rolled by the wheel joint's motor, and the jump sensor under the tire.
    /// </summary>
    public class PlayerInputComponent : Component
    {
        /// <summary>
        /// These are the tire's offset from the player body and the jump sensor's offset from the
        /// tire. With the body at (2, 1), the tire goes to (2, 1.58) and the sensor to (2, 1.88).
        /// </summary>
        private static readonly Vector2 _tireOffset = new Vector2(0f, 0.58f);
        private static readonly Vector2 _jumpSensorOffset = new Vector2(0f, 0.3f);

        public PlayerInputComponent()
        {
            LockedTargets = new List<Entity>();
        }

        /// <summary>
        /// The entity argument is not used.
        /// </summary>
        public PlayerInputComponent(Entity parentEntity) : this()
        {
        }

        public List<Entity> LockedTargets { get; private set; }
        public PLAYERINPUTSTATE PlayerInputState { get; set; }
        public float MoveAxis { get; set; }
        public float MagAxis { get; set; }
        public Vector2 AimAxis { get; set; }
        public bool JumpButton { get; set; }
        public bool SprintButton { get; set; }
        public bool FacingRight { get; set; }

        public Body PlayerBody { get; set; }
        public Body Tire { get; set; }
        public Body JumpSensor { get; set; }
        public RevoluteJoint WheelJoint { get; set; }

        /// <summary>
        /// Puts the player at the given position, at rest.
        /// </summary>
        public void UpdateLocation(Vector2 position)
        {
            // PlayerBody, Tire and JumpSensor must all be set before calling this.
            PlayerBody.Position = position;
            Tire.Position = position + _tireOffset;
            JumpSensor.Position = Tire.Position + _jumpSensorOffset;
            // Clearing velocity on all three bodies keeps the player from carrying momentum across
            // the move.
            foreach (Body body in new Body[] { PlayerBody, Tire, JumpSensor })
            {
                body.LinearVelocity = Vector2.Zero;
                body.AngularVelocity = 0f;
            }
        }
    }
}
