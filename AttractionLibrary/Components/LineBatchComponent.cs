using Artemis;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace AttractionLibrary.Components
{
    /// <summary>
    /// A chain of vertices, such as the outline of the ground.
    /// </summary>
    public class LineBatchComponent : Component
    {
        public LineBatchComponent()
        {
        }

        public LineBatchComponent(Entity parentEntity)
        {
        }

        public Vertices Vertices { get; set; }
        /// <summary>
        /// A single color for every segment of the chain.
        /// </summary>
        public Color Color { get; set; }
    }
}
