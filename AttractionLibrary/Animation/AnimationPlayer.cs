/*
 * Base player that advances a clock for one selected animation and leaves drawing to subclasses
 * through the updateAnimation hook. Setting AnimationTag hands the tag to the subclass via setTag.
 * Setting AnimationIndex then picks an entry from _animations, rewinds the clock to zero and
 * leaves playback stopped. Start must follow to begin playback from the animation's Start_Time.
 * Update moves the clock forward or sets it outright, loops it between the repeat bounds or stops
 * at Duration, then calls updateAnimation.
 */
using System;
using System.Collections.Generic;
using Artemis;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace AttractionLibrary.Animation
{
    public abstract class AnimationPlayer<T> : IAnimationPlayer where T : IAnimation
    {
        protected abstract void updateAnimation();
        protected abstract void setTag(string tag);

        private bool _isRunning = true;
        private Entity _target;
        private TimeSpan _elapsed;
        private string _animationTag;
        private string _animationIndex;

        protected ContentManager _contentManager;
        private T _currentAnimation;
        protected Dictionary<string, T> _animations = new Dictionary<string, T>();

        IAnimation IAnimationPlayer.CurrentAnimation
        {
            get
            {
                return _currentAnimation;
            }
        }

        public T CurrentAnimation
        {
            get
            {
                return _currentAnimation;
            }
        }


        /// <summary>
        /// With isRelative the time is added to the clock; otherwise it replaces it. Example of
        /// looping: Begin_Repeat 1s, End_Repeat 3s, clock 2.9s plus 0.2s gives 3.1s, which snaps to
        /// 1s and drops the 0.1s overshoot.
        /// </summary>
        public virtual void Update(TimeSpan elapsed, bool isRelative)
        {
            if (IsRunning)
            {
                if (isRelative)
                {
                    _elapsed = _elapsed + elapsed;
                }
                else
                {
                    _elapsed = elapsed;
                }
                if (Repeat)
                {
                    if (_elapsed >= _currentAnimation.End_Repeat)
                    {
                        _elapsed = _currentAnimation.Begin_Repeat;
                    }
                }
                else
                {
                    // Without repeat, reaching Duration clears the running flag, but
                    // updateAnimation still runs for this last frame.
                    if (_elapsed >= Duration)
                    {
                        _isRunning = false;
                    }
                }
                updateAnimation();
            }
        }     
        /// <summary>
        /// Treats the time as a delta added to the clock.
        /// </summary>
        public void Update(TimeSpan elapsed)
        {
            Update(elapsed, true);
        }

        /// <summary>
        /// Needs an animation already chosen through AnimationIndex, since it reads that
        /// animation's Start_Time.
        /// </summary>
        public virtual void Start()
        {
            _elapsed = _currentAnimation.Start_Time;
            _isRunning = true;
        }

        public virtual void Stop()
        {
            _isRunning = false;
        }

        public Entity Target
        {
            get { return _target; }
            set { _target = value; }
        }

        public TimeSpan Duration
        {
            get
            {
                if (_currentAnimation != null)
                {
                    return _currentAnimation.Duration;
                }
                else
                {
                    return TimeSpan.Zero;
                }
            }
        }

        public bool IsRunning
        {
            get
            {
                // Stays false while no animation is selected, even though the flag starts out
                // true.
                return _isRunning && _currentAnimation != null;
            }
        }

        public bool Repeat
        {
            get
            {
                if (_currentAnimation == null)
                {
                    return false;
                }
                else
                {
                    return _currentAnimation.Repeat;
                }
            }
            // Writes the flag onto the animation object itself, and does nothing when no animation
            // is selected.
            set
            {
                if (_currentAnimation != null)
                {
                    _currentAnimation.Repeat = value;
                }
            }
        }

        public string AnimationTag
        {
            get 
            { 
                return _animationTag; 
            }
            set 
            { 
                // The field is stored before the hook runs, so setTag sees the new AnimationTag.
                _animationTag = value;
                setTag(value);
            }
        }

        public string AnimationIndex
        {
            get
            {
                return _animationIndex;
            }
            set
            {
                // Ignored when no tag is set or the index is empty. An index missing from
                // _animations makes the dictionary throw KeyNotFoundException.
                if (!string.IsNullOrEmpty(_animationTag) && !string.IsNullOrEmpty(value))
                {
                    _currentAnimation = _animations[value];
                    _animationIndex = value;
                    _elapsed = TimeSpan.Zero;
                    _isRunning = false;
                    updateAnimation();
                }
            }
        }

        public TimeSpan Elapsed
        {
            get
            {
                return _elapsed;
            }
        }

        public ContentManager ContentManager
        {
            get
            {
                return _contentManager;
            }
            set
            {
                _contentManager = value;
            }
        }
        /// <summary>
        /// Being static in a generic class, there is one cache for each closed type T, shared by
        /// every player of that type.
        /// </summary>
        protected static Dictionary<string, T> _animationCache = new Dictionary<string, T>();
    }
}
