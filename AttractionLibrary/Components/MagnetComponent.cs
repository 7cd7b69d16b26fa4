using Artemis;

namespace AttractionLibrary.Components
{
    /// <summary>
    /// Makes an entity a magnet that the player can pull toward (attract) or push from (repel).
    /// </summary>
    public class MagnetComponent : Component
    {
        public MagnetComponent()
        {
        }

        public MagnetComponent(Entity parentEntity)
        {
        }

        /// <summary>
        /// Attract and repel strengths are set separately, and both are zero until set.
        /// </summary>
        public float AttractMagnetStrength { get; set; }
        public float RepelMagnetStrength { get; set; }
    }
}
