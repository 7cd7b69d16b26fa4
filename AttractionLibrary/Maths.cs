using System;

using Microsoft.Xna.Framework;

namespace AttractionLibrary
	{
	/// <summary>
	/// Common maths functions that arent present within XNA.
	/// </summary>
	static class Maths
		{
		/// <summary>
		/// Converts an angle and length into a 2D vector
		/// </summary>
		public static Vector2 AngleToV2(float angle, float length)
			{
			// The angle is in radians, as Math.Cos expects; for example angle 0 and length 2 give
			// (2, 0).
			Vector2 result = Vector2.Zero;
			result.X = (float)Math.Cos(angle) * length;
			result.Y = (float)Math.Sin(angle) * length;
			return result;
			}

		/// <summary>
		/// Converts a 2D vector into an angle.
		/// </summary>
		public static float V2ToAngle(Vector2 direction)
			{
			// Atan2 yields radians in [-π, π], and the vector length is discarded.
			return (float)Math.Atan2(direction.Y, direction.X);
			}

        /// <summary>
        /// The argument order is min, value, max, unlike the value-first order of MathHelper.Clamp.
        /// </summary>
        public static float Clamp(float min, float value, float max)
            {
            if (value < min)
                return min;
            if (value > max)
                return max;

            return value;
            }

        public static int Clamp(int min, int value, int max)
            {
            if (value < min)
                return min;
            if (value > max)
                return max;

            return value;
            }
		}
	}
