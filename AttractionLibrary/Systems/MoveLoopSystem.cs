/*
 * Moves kinematic bodies along a MovementComponent's node path. OnAdded makes the body kinematic,
 * records a relative path's offset, snaps the body to the first target, advances and sets its
 * velocity. Each Process adds to the easing time, detects when the body has passed NextNode, snaps
 * it there and advances, then recalculates velocity. Linear paths move by body velocity, while
 * cubic paths are positioned directly. A non-looping mover drops its MovementComponent at the
 * final node, and OnDisabled returns relative movers to their offset.
 */
using System;

using Artemis;
using AttractionLibrary.Components;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;

namespace AttractionLibrary.Systems
{
    public class MoveLoopSystem : EntityProcessingSystem
    {
        public MoveLoopSystem()
            : base(typeof(MovementComponent), typeof(PhysicsComponent))
        {
        }

        protected override void Begin()
        {
            base.Begin();
        }

        /// <summary>
        /// Puts in result the point at most dist along the line toward dest, and returns the
        /// distance covered. From (0,0) toward (10,0) with dist 3, it gives (3,0) and returns 3. At
        /// dest it gives current and returns 0.
        /// </summary>
        private float moveToward(Vector2 current, Vector2 dest, float dist, out Vector2 result)
        {
            Vector2.Subtract(ref dest, ref current, out result);
            var length = result.Length();
            if (length < float.Epsilon)
            {
                result = current;
                return 0.0f;
            }
            if (length > dist)
            {
                result.Normalize();
                Vector2.Multiply(ref result, dist, out result);
                length = dist;
            }
            Vector2.Add(ref result, ref current, out result);
            return length;
        }

        public override void OnChange(Entity e)
        {
            base.OnChange(e);
            var physics = e.GetComponent<PhysicsComponent>();
            var movement = e.GetComponent<MovementComponent>();
            // Offset is filled only while still null: relative paths record the current position,
            // absolute ones use zero.
            if (movement != null && movement.Offset == null && physics != null)
            {
                if (movement.IsRelative) movement.Offset = physics.Position;
                else movement.Offset = Vector2.Zero;
            }
        }

        /// <summary>
        /// Derivative of the smoothstep curve 3t^2 - 2t^3: 0 at both ends and 1.5 at 0.5.
        /// </summary>
        private float cubicVelocity(float amount)
        {
            return 6.0f * amount * (1.0f - amount);
        }

        public override void Process(Entity entity)
        {
            // ElapsedTime is divided by 1000 to give seconds for scaling StepSize.
            var elapsedTime = (float)World.ElapsedTime / 1000.0f;
            var movement = entity.GetComponent<MovementComponent>();
            var physics = entity.GetComponent<PhysicsComponent>();
            if (movement.LastNode != movement.NextNode)
            {
                switch (movement.Easing)
                {
                    case MovementComponent.EasingMethod.Linear:
                        movement.EasingTime += movement.StepSize * elapsedTime;
                        // The body has reached or passed NextNode once its distance from LastNode
                        // is at least the segment length. With LastNode (0,0), NextNode (4,0) and
                        // position (4.2,0), 17.64 >= 16, so the body snaps to (4,0) and advances.
                        var reachTest = movement.LastNode - physics.Position;
                        if (reachTest.LengthSquared() >= (movement.LastNode - movement.NextNode).LengthSquared())
                        {
                            physics.Position = movement.NextNode;
                            movement.Advance();
                        }
                        break;
                    case MovementComponent.EasingMethod.Cubic:
                        movement.EasingTime += movement.StepSize * elapsedTime;
                        var reachTest2 = movement.LastNode - physics.Position;
                        if (reachTest2.LengthSquared() >= (movement.LastNode - movement.NextNode).LengthSquared())
                        {
                            physics.Position = movement.NextNode;
                            movement.Advance();
                        }
                        // Runs after the arrival check. Even on a frame that snapped and advanced,
                        // the body ends up placed along the current segment at EasingTime.
                        physics.Position = Vector2.SmoothStep(movement.LastNode, movement.NextNode, movement.EasingTime);
                        break;
                }
                RecalcVelocity(movement, physics);
            }
            if (physics.PhysicsBody != null)
                physics.PhysicsBody.AngularVelocity = movement.RotationVelocity;
            // Ends only when not looping and the body sits exactly on the last node. Refresh then
            // lets the system drop the entity.
            if (!movement.IsLooping && movement.NextNode == physics.Position && movement.NextNode == movement.Nodes[movement.Nodes.Count - 1])
            {
                entity.RemoveComponent<MovementComponent>();
                entity.Refresh();
            }
        }

        protected override void End()
        {
            base.End();
        }

        public static void RecalcVelocity(MovementComponent movement, PhysicsComponent physics)
        {
            if (physics.PhysicsBody != null)
            {
                switch (movement.Easing)
                {
                    case MovementComponent.EasingMethod.Linear:
                        if (movement.NextNode != movement.LastNode && !float.IsNaN(movement.Velocity))
                        {
                            var distance = movement.NextNode - movement.LastNode;
                            distance.Normalize();
                            // Segment (3,4) with Velocity 10 gives unit direction (0.6, 0.8),
                            // times 10 times 0.59, so (3.54, 4.72).
                            distance *= movement.Velocity * 0.59f;
                            physics.PhysicsBody.LinearVelocity = distance;
                        }
                        else physics.PhysicsBody.LinearVelocity = Vector2.Zero;
                        break;
                    case MovementComponent.EasingMethod.Cubic:
                        // Cubic movers get zero velocity because Process sets their position
                        // directly.
                        physics.PhysicsBody.LinearVelocity = Vector2.Zero;
                        break;
                }
            }
        }

        public override void OnAdded(Entity e)
        {
            var physics = e.GetComponent<PhysicsComponent>();
            var movement = e.GetComponent<MovementComponent>();
            if (physics != null && movement != null && physics.PhysicsBody != null)
            {
                // The offset is recorded from the current position before the body snaps to
                // NextNode. Advance then moves to the next segment before velocity is computed.
                physics.BodyType = BodyType.Kinematic;
                if (movement.IsRelative) movement.Offset = physics.Position;
                physics.Position = movement.NextNode;
                movement.Advance();
                RecalcVelocity(movement, physics);
            }
        }

        public override void OnDisabled(Entity entity)
        {
            var movement = entity.GetComponent<MovementComponent>();
            var physics = entity.GetComponent<PhysicsComponent>();
            // Relative movers return to their recorded offset and stop; absolute movers keep their
            // position and velocity.
            if (movement != null && physics != null && physics.PhysicsBody != null && movement.IsRelative)
            {
                physics.Position = movement.Offset.Value;
                physics.PhysicsBody.LinearVelocity = Vector2.Zero;
            }
        }
    }
}
