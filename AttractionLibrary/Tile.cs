/*
 * Keeps a tile's sprite and position together with a pixel-space bounding rectangle, which a quad
 * tree reads through IQuadStorable.Rect. The rectangle is rebuilt only when Position or Sprite is
 * assigned a different value, so later changes inside the sprite don't reach it.
 */
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;

namespace AttractionLibrary
	{
    public enum ALIGN { Left, Center, Right, LEFT = Left, CENTER = Center, MIDDLE = Center, RIGHT = Right }

	/// <summary>
	/// A single tile within a tile map.
	/// </summary>
	public class Tile : IQuadStorable
		{
        public Tile()
            {
            }

        private Vector2 _position;
        public Vector2 Position
            {
            get { return _position; }
            set
                {
                if (_position != value)
                    {
                    _position = value;
                    createBoundingBox();
                    }
                }
            }


        private Sprite _sprite;

        public Sprite Sprite
			{
            get
                {
                    return _sprite;
                }
            set
                {
                if (_sprite != value)
                    {
                    _sprite = value;
                    createBoundingBox();
                    }
                }
			}



        private Rectangle _bounds;

        /// <summary>
        /// The position is converted from simulation to display units, and the sprite's source
        /// rectangle is centred on it. For example, a 64x32 source at display point (100, 50) gives
        /// Rect (68, 34, 64, 32). Without a sprite the bounds are Rectangle.Empty.
        /// </summary>
        private void createBoundingBox()
            {
            if (_sprite != null)
                {
                Vector2 pos = ConvertUnits.ToDisplayUnits(_position);
                _bounds = new Rectangle(
                    (int)pos.X - (Sprite.SourceRectangle.Width / 2),
                    (int)pos.Y - (Sprite.SourceRectangle.Height / 2),
                    _sprite.SourceRectangle.Width,
                    _sprite.SourceRectangle.Height);
                }
            else
                {
                _bounds = Rectangle.Empty;
                }
            }

        public Rectangle Rect
            {
            get { return _bounds; }
            }
		}
	}
