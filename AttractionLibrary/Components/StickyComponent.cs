/*
 * Component with no data or behavior of its own, used only as a marker on an entity.
 */
using Artemis;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AttractionLibrary.Components
{
    public class StickyComponent : Component
    {
        public StickyComponent()
            : base()
        { 
        }
    }
}
