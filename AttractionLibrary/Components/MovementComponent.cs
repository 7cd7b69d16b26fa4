/*
 * Moves an entity along a list of waypoints using a speed, a rotation speed, an easing choice and
 * an optional offset added to the target node. Advance makes the current target the new start,
 * steps to the next waypoint and recomputes StepSize. A looping route bounces back and forth
 * through the list, while a non-looping route stops at its end. The equality operators compare the
 * route and the movement settings, which lets an instance be compared with a prefab template's
 * copy.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Artemis;

namespace AttractionLibrary.Components
{
    public class MovementComponent : Component
    {

        public enum EasingMethod
        {
            Linear,
            Cubic,
        }
        private Entity _parentEntity;
        private EasingMethod _easing;

        public EasingMethod Easing
        {
            get { return _easing; }
            set { _easing = value; }
        }

        /// <summary>
        /// Gets or sets the parent entity.
        /// </summary>
        /// <value>The parent entity.</value>
        public Entity ParentEntity
        {
            get { return _parentEntity; }
            set { _parentEntity = value; }
        }

        private float _rotationVelocity;
        /// <summary>
        /// Gets or sets the rotation velocity.
        /// </summary>
        /// <value>The rotation velocity.</value>
        public float RotationVelocity
        {
            get { return _rotationVelocity; }
            set { _rotationVelocity = value; }
        }
        public float EasingTime;
        private bool _isLooping;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is looping.
        /// </summary>
        /// <value><c>true</c> if this instance is looping; otherwise, <c>false</c>.</value>
        public bool IsLooping
        {
            get { return _isLooping; }
            set { _isLooping = value; }
        }
        private bool _isRelative;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is relative.
        /// </summary>
        /// <value><c>true</c> if this instance is relative; otherwise, <c>false</c>.</value>
        public bool IsRelative
        {
            get { return _isRelative; }
            set { _isRelative = value; }
        }
        /// <summary>
        /// The direction of travel through the movement nodes
        /// </summary>
        private short _currentDirection = 1;
        private float _velocity;

        public float Velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        List<Vector2> _nodes = new List<Vector2>(3);
        public List<Vector2> Nodes { get { return _nodes; } }


        /// <summary>
        /// Index into _nodes of the waypoint being moved toward. Advance changes it by
        /// _currentDirection, which is 1, -1, or 0 once a non-looping route has ended.
        /// </summary>
        int _nextIndex = 0;

        public Vector2 NextNode
        {
            get
            {
                if (Offset != null)
                {
                    return _nodes[_nextIndex] + Offset.Value;
                }
                else
                {
                    return _nodes[_nextIndex];
                }
            }
        }


        public Vector2 LastNode { get; set; }

        public Vector2? Offset = null;
        

        /// <summary>
        /// Share of the current segment that Velocity covers, set by Advance. For example, Velocity
        /// 5 on a 20-unit segment gives 0.25.
        /// </summary>
        public float StepSize = float.Epsilon;

        public MovementComponent()
        {
            
        }

        public MovementComponent(Entity parentEntity)
        {
            _parentEntity = parentEntity;
        }

        /// <summary>
        /// Builds a two-node route with LastNode at pos. Right after construction NextNode is still
        /// pos, so the first Advance call is what targets target and sets StepSize. The two
        /// velocity parts become one speed, so 3 and 4 give 5.
        /// </summary>
        public MovementComponent(Entity parentEntity,Vector2 pos, Vector2 target, int xVelocity, int yVelocity, bool isLooping)
        {
            _parentEntity = parentEntity;

            _nodes.Clear();

            _nodes.Add(pos);
            _nodes.Add(target);

            this.LastNode = pos;

            _velocity = (float)System.Math.Sqrt(xVelocity * xVelocity + yVelocity * yVelocity);

            _isLooping = isLooping;
            _rotationVelocity = RotationVelocity;
        }




        /// <summary>
        /// Past either end, a looping route reverses direction, so with three nodes, index 2 moving
        /// forward goes back to 1. A non-looping route sets direction 0, so the index stays put.
        /// </summary>
        public void Advance()
        {
            LastNode = NextNode;
            EasingTime = 0f;
            

            int temp = _nextIndex + _currentDirection;

            if (temp < _nodes.Count && temp >= 0)
            {
                _nextIndex = temp;
            }
            else if(IsLooping)
            {
                _currentDirection = (short)-_currentDirection;

                _nextIndex += _currentDirection;
            }
            else
            {
                _currentDirection = 0;
            }
            
            // A zero-length segment would divide by zero, so StepSize is 0. This also happens on
            // every call after a non-looping route ends, since the index no longer moves.
            if(NextNode == LastNode)
            {
                StepSize = 0f;
                EasingTime = 0f;
            }
            else
            {
                StepSize = Velocity / (NextNode - LastNode).Length();
                EasingTime = 0f;
            }

        }

        /// <summary>
        /// Empties the route and resets index and direction. LastNode, Offset, StepSize and the
        /// movement settings keep their values.
        /// </summary>
        public void Clear()
        {
            _nodes.Clear();
            _nextIndex = 0;
            _currentDirection = 1;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is MovementComponent))
            {
                return false;
            }
            else
            {
                return this == (MovementComponent)obj;
            }
        }

        /// <summary>
        /// Nodes must match in count and order, then easing, rotation velocity, looping, relative
        /// flag and velocity must match. Parent entity, position along the route, offset and easing
        /// progress are ignored.
        /// </summary>
        public static bool operator ==(MovementComponent a, MovementComponent b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            if (a.Nodes.Count != b.Nodes.Count)
            {

                return false;
            }

            for (int i = 0; i < a.Nodes.Count; i++)
            {
                if (a.Nodes[i] != b.Nodes[i])
                {

                    return false;
                }
            }

            return
                a.Easing == b.Easing &&
                a.RotationVelocity == b.RotationVelocity &&
                a.IsLooping == b.IsLooping &&
                a.IsRelative == b.IsRelative &&
                a.Velocity == b.Velocity;
        }

        public static bool operator !=(MovementComponent a, MovementComponent b)
        {
            return !(a == b);
        }


    }
}
