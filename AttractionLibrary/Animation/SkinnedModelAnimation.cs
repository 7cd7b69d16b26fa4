/*
 * Describes a skinned model animation clip: its duration, bone keyframes and name, marked for
 * content serialization, plus repeat bounds, a start time and a repeat flag that stay settable at
 * run time.
 */
using System;

using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Content;

using AttractionLibrary.SkinnedModel;

namespace AttractionLibrary.Animation
{
    public class SkinnedModelAnimation : IAnimation
    {
        public SkinnedModelAnimation(TimeSpan duration, List<Keyframe> keyframes)
        {

            Duration = duration;
            Keyframes = keyframes;
        }

        /// <summary>
        /// Parameterless constructor used when loading content; it zeroes all four time values.
        /// </summary>
        private SkinnedModelAnimation()
        {
            Begin_Repeat = End_Repeat = Duration = Start_Time = TimeSpan.Zero;
        }

        public TimeSpan Begin_Repeat { get; set; }
        public TimeSpan End_Repeat { get; set; }
        public TimeSpan Start_Time { get; set; }

        [ContentSerializer]
        public TimeSpan Duration { get; private set; }

        [ContentSerializer]
        public List<Keyframe> Keyframes { get; private set; }

        public bool Repeat { get; set; }

        [ContentSerializer]
        public string Name { get; set; }
    }
}
