/*
 * PhysicsComponent holds the physics settings for one entity and relays them to a Farseer Body
 * once one is assigned to PhysicsBody. Most property setters write to the attached body, if any,
 * and always store the value in a backing field. Friction, UserData, Rotation and Position read
 * back from the body when it exists and from the field otherwise. Assigning a body copies none of
 * these stored values onto it; only the stored collision handler is subscribed. CollisionGroup
 * drives SetFilter, which sets the body's category and mask, and equality compares shape,
 * friction, body type and sensor flag.
 */
using System;
using Artemis;
using FarseerPhysics.Common;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;

namespace AttractionLibrary.Components
{
	/// <summary>
	/// A physics component.
	/// </summary>
	public class PhysicsComponent : Component
    {
        private Shape _physicsShape;

        private Body _physicsBody;

        private bool _ignore_collisions_with_player;

        private float _friction;

        private object _userData;

        private BodyType _bodyType;

        private bool _isSensor;

        private float _rotation;

        public World PhysicsWorld { get; set; }

        public Shape PhysicsShape
        {
            get
            {
                return _physicsShape;
            }
            set
            {
                _physicsShape = value;
            }
        }

        public Body PhysicsBody
        {
            get
            {
                return _physicsBody;
            }
            set
            {
                // The handler is subscribed only when the body actually changes, so assigning the
                // same body again does not add a second subscription.
                if (_physicsBody != value)
                {
                    _physicsBody = value;

                    if (value != null && _collisionHandler != null)
                    {
                        value.OnCollision += _collisionHandler;
                    }
                }
            }
        }

        public bool IgnoreCollisionsWithPlayer
        {
            get
            {
                return _ignore_collisions_with_player;
            }
            set {
                _ignore_collisions_with_player = value;
            }
        }

        public bool SimulationEnabled
        {
            // All three of world, shape and body must be set and the body enabled; any missing one
            // reports false.
            get { return PhysicsWorld != null && PhysicsShape != null && PhysicsBody != null && PhysicsBody.Enabled; }
        }

        public float Friction
        {
            get
            {
                // While a body is attached the body's value wins over the cached field, so a value
                // set directly on the body is what this returns.
                if (PhysicsBody != null)
                {
                    return PhysicsBody.Friction;
                }

                return _friction;
            }
            set
            {
                if (PhysicsBody != null)
                {
                    PhysicsBody.Friction = value;
                }

                _friction = value;
            }
        }

        public object UserData
        {
            get
            {
                if (PhysicsBody != null)
                {
                    return PhysicsBody.UserData;
                }

                return _userData;
            }
            set
            {
                if (PhysicsBody != null)
                {
                    PhysicsBody.UserData = value;
                }

                _userData = value;
            }
        }

        public BodyType BodyType
        {
            get
            {
                // Unlike Friction, this returns the cached field even when a body exists, so a
                // type changed directly on the body is not reflected here.
                return _bodyType;
            }
            set
            {
                if (PhysicsBody != null)
                {
                    PhysicsBody.BodyType = value;
                }

                _bodyType = value;
            }
        }

        public bool IsSensor
        {
            get
            {
                // Like BodyType, reads only the cached field, never the body.
                return _isSensor;
            }
            set
            {
                if (PhysicsBody != null)
                {
                    PhysicsBody.IsSensor = value;
                }

                _isSensor = value;
            }
        }

        public float Rotation
        {
            get
            {
                if(PhysicsBody != null)
                {
                    return PhysicsBody.Rotation;
                }

                return _rotation;
            }
            set
            {
                if (PhysicsBody != null)
                {
                    PhysicsBody.Rotation = value;
                }

                _rotation = value;
            }
        }
		
		public delegate Vector2 Vector2Delegate();
		
		private Vector2Delegate _positionDelegate;
		
		/// <summary>
		/// Write-only; assign null to fall back to the body or cached position.
		/// </summary>
		public Vector2Delegate PositionDelegate
		{
			set
			{
				_positionDelegate = value;
			}
		}
		
        private Vector2 _position;

        public Vector2 Position
        {
			get
			{
				// A delegate overrides both the body and the cache: the setter below still writes
				// them, but the getter ignores them while a delegate is set.
				if( _positionDelegate != null )
					return _positionDelegate.Invoke();
				else
				{
					if (PhysicsBody != null)
					{
						return PhysicsBody.Position;
					}

					return _position;
				}
			}
            set
            {
                if (PhysicsBody != null)
                {
                    PhysicsBody.Position = value;
                }

                _position = value;
            }
        }

        private Entity _parentEntity;

        public Entity ParentEntity
        {
            get
            {
                return _parentEntity;
            }
            set
            {
                _parentEntity = value;
            }
        }

        /// <summary>
        /// Cat1 has no branch of its own in SetFilter, so it gets the default mask.
        /// </summary>
        private Category collision_group = Category.Cat1;


        public PhysicsComponent()
        {
        }

        public Category CollisionGroup {
            get {
                return collision_group;
            }
            set {
                // SetFilter does nothing without a body, so a group set before PhysicsBody is
                // assigned only takes effect when SetFilter is called again after the body exists.
                if( collision_group != value ) {
                    collision_group = value;
                    SetFilter();
                }
            }
        }

        /// <summary>
        /// Sets the body's category and picks a mask from it; Box2D-style filtering lets two bodies
        /// collide only if each one's mask contains the other's category. For example Cat3 (mask
        /// Cat2) against Cat4 (mask Cat2|Cat5) never collide, while Cat4 against Cat5 (mask All
        /// except Cat3) do.
        /// </summary>
        public void SetFilter()
        {
            if( PhysicsBody != null )
            {
                PhysicsBody.CollisionCategories = collision_group;
                Category newMask;

                if( collision_group == Category.Cat2 )
                {

                    newMask = Category.All;

                }
                else if( collision_group == Category.Cat3 )
                {

                    newMask = Category.Cat2;

                }
                else if( collision_group == Category.Cat4 )
                {

                    newMask = Category.Cat2 | Category.Cat5;

                }
                else if( collision_group == Category.Cat5 )
                {

                    newMask = Category.All & ~Category.Cat3;

                }
                else if( collision_group == Category.Cat6 )
                {

                    newMask = Category.All & ~(Category.Cat3 | Category.Cat4);

                }
                else if( collision_group == Category.Cat7 )
                {

                    // Cat7 leaves itself out of its own mask, so two Cat7 bodies pass through each
                    // other.
                    newMask = Category.All & ~(Category.Cat3 | Category.Cat4 | Category.Cat7);

                }
                else
                {

                    // Any category without a branch, including the default Cat1, collides with
                    // Cat1, Cat2, Cat5 and Cat6.
                    newMask = Category.Cat1 | Category.Cat2 | Category.Cat5 | Category.Cat6;

                }

                PhysicsBody.CollidesWith = newMask;
            }
        }

		/// <summary>
		/// Only the parent is stored; world, shape and body are assigned afterwards through their
		/// properties.
		/// </summary>
		public PhysicsComponent(Entity parentEntity)
        {
            _parentEntity = parentEntity;
        }

        private OnCollisionEventHandler _collisionHandler;

        public OnCollisionEventHandler CollisionHandler
        {
            get
            {
                return _collisionHandler;
            }
            set
            {

                // Without a body the handler is only stored; the PhysicsBody setter subscribes it
                // later. With a body, the old handler is unsubscribed before the new one is added,
                // so at most one stored handler stays attached through this path.
                if (_collisionHandler != value && _physicsBody != null)
                {

                    if (_collisionHandler != null)
                    {
                        _physicsBody.OnCollision -= _collisionHandler;
                    }
                    if (value != null)
                    {
                        _physicsBody.OnCollision += value;
                    }

                }

                _collisionHandler = value;
            }
        }

        /// <summary>
        /// Any non-PhysicsComponent, or null, is unequal; otherwise the comparison is the ==
        /// operator below.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            PhysicsComponent p = obj as PhysicsComponent;
            
            if (p == null)
            {
                return false;
            }

            // Compare the two objects with the equality operator.
            return this == p;
        }

        /// <summary>
        /// Position, Rotation, UserData, CollisionGroup and the body itself are not compared.
        /// Shapes are compared only when both are non-null, so a component with no shape equals one
        /// with a shape if the other fields match.
        /// </summary>
        public static bool operator ==(PhysicsComponent a, PhysicsComponent b)
        {
            // The default object is equals to default or null
            if (object.ReferenceEquals(a,b))
            {
                return true;
            }

            // Also try null checking
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Make sure the shapes are equals
            if (a.PhysicsShape != null && b.PhysicsShape != null && !a.PhysicsShape.CompareTo(b.PhysicsShape))
            {
                return false;
            }

            // Make sure the friction are equals
            if (a.Friction != b.Friction)
            {
                return false;
            }

            // Make sure the body type are equals
            if (a.BodyType != b.BodyType)
            {
                return false;
            }

            // Make sure the are the same kind, sensor or solid
            if (a.IsSensor != b.IsSensor)
            {
                return false;
            }
            return true;
        }

        public static bool operator !=(PhysicsComponent a, PhysicsComponent b)
        {
            return !(a == b);
        }
    }
}
