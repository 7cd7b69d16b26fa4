using Artemis;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AttractionLibrary.Components
{
    /// <summary>
    /// The sprite drawn for an entity, with its tint. When TintColor2 is not transparent,
    /// the tint pulses between TintColor1 and TintColor2.
    /// </summary>
    public class SpriteComponent : Component
    {
        public SpriteComponent()
        {
            // Tile starts false and LerpAmount at 0.
            Enabled = true;
            TintColor = Color.White;
            Scale = 1f;
        }

        public SpriteComponent(Entity parentEntity) : this()
        {
        }

        public Sprite Sprite { get; set; }
        public bool Enabled { get; set; }
        public bool Tile { get; set; }
        public float Scale { get; set; }
        public SpriteEffects Effect { get; set; }
        public Color TintColor { get; set; }
        public Color TintColor1 { get; set; }
        public Color TintColor2 { get; set; }
        public float LerpAmount { get; set; }
        public bool LerpDown { get; set; }

        /// <summary>
        /// The drawn size of the sprite, in display units.
        /// </summary>
        public Vector2 Area
        {
            get
            {
                // For example, a 32x16 source rectangle at Scale 2 gives 64x32. Without a sprite
                // the size is zero.
                if (Sprite == null) return Vector2.Zero;
                return new Vector2(Sprite.SourceRectangle.Width, Sprite.SourceRectangle.Height) * Scale;
            }
        }
    }
}
