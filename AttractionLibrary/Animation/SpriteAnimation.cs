using System;
using System.Collections.Generic;

namespace AttractionLibrary.Animation
{
    /// <summary>
    /// A sequence of sprite frames shown one frame interval each.
    /// </summary>
    public class SpriteAnimation : IAnimation
    {
        private List<Sprite> _frames = new List<Sprite>();
        private int _frameIndex;

        public string Name { get; set; }
        public bool Repeat { get; set; }
        public TimeSpan Begin_Repeat { get; set; }
        public TimeSpan End_Repeat { get; set; }
        public TimeSpan Start_Time { get; set; }

        public TimeSpan Duration
        {
            // Each frame lasts one FRAME_INTERVAL, so 4 frames take 4 intervals.
            get { return TimeSpan.FromMilliseconds(_frames.Count * (int)Globals.Misc.FRAME_INTERVAL); }
        }

        public Sprite CurrentFrame
        {
            // This is null while there are no frames.
            get { return _frames.Count > 0 ? _frames[_frameIndex] : null; }
        }

        /// <summary>
        /// Adds a frame at the end; the repeat window grows to the whole animation.
        /// </summary>
        public void AddFrame(Sprite frame)
        {
            _frames.Add(frame);
            End_Repeat = Duration;
        }

        public void SetFrameIndex(int index)
        {
            // The index is clamped, so an index past the end holds the last frame: index 7 with 5
            // frames shows frame 4. With no frames it becomes 0.
            _frameIndex = Math.Max(0, Math.Min(index, _frames.Count - 1));
        }
    }
}
