/*
 * The PhysicsComponent is the shared state: it holds this system's world, the shape and settings a
 * body is built from, and the body once it is built; OnRemoved clears that body after taking it
 * out of the world, so an entity that matches again gets a new one.
 */
using System.Collections.Generic;
using Artemis;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;

using AttractionLibrary.Components;

namespace AttractionLibrary.Systems
{
    /// <summary>
    /// Owns the physics world: gives each physics component that has a shape but no body
    /// its body, removes the body when the entity goes, and steps the world on each update.
    /// </summary>
    public class PhysicsSystem : EntitySystem
    {
        private World _physicsWorld;

        public PhysicsSystem(Vector2 gravity)
            : base(typeof(PhysicsComponent))
        {
            _physicsWorld = new World(gravity);
        }

        public World PhysicsWorld
        {
            get { return _physicsWorld; }
        }

        public override void OnAdded(Entity e)
        {
            PhysicsComponent physics = e.GetComponent<PhysicsComponent>();
            physics.PhysicsWorld = _physicsWorld;
            // A component that already has a body keeps it untouched, and one with no shape gets
            // only the world reference.
            if (physics.PhysicsShape != null && physics.PhysicsBody == null)
            {
                Body body = BodyFactory.CreateBody(_physicsWorld);
                body.Position = physics.Position;
                body.Rotation = physics.Rotation;
                body.CreateFixture(physics.PhysicsShape);
                body.BodyType = physics.BodyType;
                // IsSensor applies to the fixtures the body has when it is set, so the fixture
                // must already exist.
                body.IsSensor = physics.IsSensor;
                body.Friction = physics.Friction;
                body.UserData = e;
                physics.PhysicsBody = body;
                physics.SetFilter();
            }
        }

        public override void OnRemoved(Entity e)
        {
            PhysicsComponent physics = e.GetComponent<PhysicsComponent>();
            if (physics != null && physics.PhysicsBody != null)
            {
                _physicsWorld.RemoveBody(physics.PhysicsBody);
                physics.PhysicsBody = null;
            }
        }

        protected override void ProcessEntities(Dictionary<int, Entity> entities)
        {
            // ElapsedTime is taken as milliseconds: 16 gives a 0.016 s step.
            _physicsWorld.Step(world.ElapsedTime / 1000f);
        }
    }
}
