using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace AttractionLibrary.SkinnedModel
{
    /// <summary>
    /// A single keyframe in a skeletal animation clip, storing the bone
    /// transform at a particular time.
    /// </summary>
    public class Keyframe
    {
        /// <summary>
        /// Values are fixed after construction; only the content reader writes the private setters.
        /// </summary>
        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }
        /// <summary>
        /// Parameterless constructor for the content reader, which fills the [ContentSerializer]
        /// properties.
        /// </summary>
        Keyframe()
        {
        }
            
        /// <summary>
        /// Gets the index of the target bone that is animated by this keyframe.
        /// </summary>
        [ContentSerializer]
        public int Bone { get; private set; }

        /// <summary>
        /// Gets the time offset from the start of the animation to this keyframe.
        /// </summary>
        [ContentSerializer]
        public TimeSpan Time { get; private set; }

        /// <summary>
        /// Gets the bone transform for this keyframe.
        /// </summary>
        [ContentSerializer]
        public Matrix Transform { get; private set; }
    }
}
