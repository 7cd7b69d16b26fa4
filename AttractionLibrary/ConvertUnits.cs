/*
 * Scales positions and lengths between the physics world and the screen by one fixed ratio,
 * multiplying to get pixels and dividing to get metres. For example, 2.5 metres becomes 160
 * pixels, and 96 pixels becomes 1.5 metres.
 */
using Microsoft.Xna.Framework;

namespace AttractionLibrary
{
    /// <summary>
    /// Converts between display units (pixels) and simulation units (metres):
    /// a 64-pixel tile is one metre.
    /// </summary>
    public static class ConvertUnits
    {
        /// <summary>
        /// Every conversion in both directions uses this one ratio, so they stay inverse to each
        /// other.
        /// </summary>
        private const float _displayUnitsToSimUnitsRatio = 64f;

        public static float ToDisplayUnits(float simUnits)
        {
            return simUnits * _displayUnitsToSimUnitsRatio;
        }

        public static Vector2 ToDisplayUnits(Vector2 simUnits)
        {
            return simUnits * _displayUnitsToSimUnitsRatio;
        }

        public static void ToDisplayUnits(ref Vector2 simUnits, out Vector2 displayUnits)
        {
            displayUnits = simUnits * _displayUnitsToSimUnitsRatio;
        }

        public static Vector3 ToDisplayUnits(Vector3 simUnits)
        {
            return simUnits * _displayUnitsToSimUnitsRatio;
        }

        /// <summary>
        /// The double is narrowed to float before dividing.
        /// </summary>
        public static float ToSimUnits(double displayUnits)
        {
            return (float)displayUnits / _displayUnitsToSimUnitsRatio;
        }

        public static Vector2 ToSimUnits(Vector2 displayUnits)
        {
            return displayUnits / _displayUnitsToSimUnitsRatio;
        }

        public static Vector2 ToSimUnits(float x, float y)
        {
            return new Vector2(x, y) / _displayUnitsToSimUnitsRatio;
        }
    }
}
