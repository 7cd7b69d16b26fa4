/*
 * Contract for driving an animation for a target entity: start, stop and update it by elapsed
 * time, and expose the current animation, progress, repeat flag, tag, index and a content manager.
 */
using System;
using Artemis;
using Microsoft.Xna.Framework.Content;

namespace AttractionLibrary.Animation
	{
	public interface IAnimationPlayer
		{
        IAnimation CurrentAnimation { get; }
		void Update(TimeSpan elapsed, bool isRelative);
		void Update(TimeSpan elapsed);
		void Start();
		void Stop();
        
        Entity Target { get; set; }
		TimeSpan Duration { get; }
		TimeSpan Elapsed { get; }

		bool IsRunning { get; }
		bool Repeat { get; set; }

        string AnimationTag { get; set; }
        string AnimationIndex { get; set; }
        ContentManager ContentManager { get; set; }
		}
	}
