using System;

using Artemis;
using AttractionLibrary.Animation;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AttractionLibrary.Components
{
    /// <summary>
    /// A component containing animation information for an entity.
    /// </summary>
    public class AnimationComponent : Component
    {
        /// <summary>
        /// Kept apart from the player's ContentManager; no constructor sets it.
        /// </summary>
        private ContentManager _content;
        private IAnimationPlayer _animPlayer;

        /// <summary>
        /// Leaves the player null, so the properties below return null and ignore assignments.
        /// </summary>
        public AnimationComponent() : base() { }
        /// <summary>
        /// Instantiates an animation component.
        /// </summary>
        /// <param name="parentEntity">The entity to which this component is attached.</param>
        public AnimationComponent(Entity parentEntity, ContentManager cm, IAnimationPlayer player) : base()
        {
            _animPlayer = player;
            // The player must not be null here.
            _animPlayer.ContentManager = cm;
            _animPlayer.Target = parentEntity;
            if (parentEntity != null && !String.IsNullOrEmpty(parentEntity.Tag))
                _animPlayer.AnimationTag = parentEntity.Tag;
            // This check runs after the Tag check, so when an entity has both a tag and a group,
            // the group name becomes the animation tag.
            if (parentEntity != null && !String.IsNullOrEmpty(parentEntity.Group))
                _animPlayer.AnimationTag = parentEntity.Group;
        }
        /// <summary>
        /// Defaults to a sprite animation player.
        /// </summary>
        public AnimationComponent(Entity parentEntity, ContentManager cm) : this(parentEntity, cm, new SpriteAnimationPlayer()) { }
        /// <summary>
        /// The animation player that handles this component's animation logic and updates.
        /// </summary>
        public IAnimationPlayer AnimationPlayer { get { return _animPlayer; } }
        /// <summary>
        /// The tag of the animation to play.
        /// </summary>
        public String AnimationTag { get { if (_animPlayer != null) return _animPlayer.AnimationTag; return null; } set { if (_animPlayer != null) _animPlayer.AnimationTag = value; } }
        /// <summary>
        /// The content manager loading this object's assets.
        /// </summary>
        public ContentManager Content { get { return _content; } set { _content = value; } }
        /// <summary>
        /// The currently playing animation.
        /// </summary>
        public IAnimation CurrentAnimation { get { if (_animPlayer != null) return _animPlayer.CurrentAnimation; return null; } }
        /// <summary>
        /// The entity to which this component is attached.
        /// </summary>
        public Entity ParentEntity { get { if (_animPlayer != null) return _animPlayer.Target; return null; } set { if (_animPlayer != null) _animPlayer.Target = value; } }
    }
}
