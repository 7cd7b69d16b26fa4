/*
 * Contract for a named animation with a fixed duration, a start time and an adjustable repeat
 * window.
 */
using System;

namespace AttractionLibrary.Animation
	{
	public interface IAnimation
		{
		TimeSpan Duration { get; }
		bool Repeat { get; set; }
        TimeSpan Begin_Repeat { get; set; }
        TimeSpan End_Repeat { get; set; }
		TimeSpan Start_Time { get; set; }
        string Name { get; set; }
		}
	}
