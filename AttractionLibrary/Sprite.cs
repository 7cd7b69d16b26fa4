using Artemis;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace AttractionLibrary
{
	/// <summary>
	/// A texture region with an origin, a name and a display layer.
	/// </summary>
	public class Sprite
	{
		private DISPLAYLAYER _layer;
		/// <summary>
		/// Gets or sets the layer.
		/// </summary>
		/// <value>The layer.</value>
		public DISPLAYLAYER Layer 
		{
			set
			{
				_layer = value;
			}
			get
			{
				return _layer;
			}
		}
		
		private string _name;
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name 
		{
			set
			{
                // The manager re-keys its table from the old name before _name changes, so this
                // order matters. Setting the same name makes no call.
                if(_spriteManager != null && _name != value) 
				    _spriteManager.changeSpriteName(this, _name, value);
				_name = value;
			}
			get
			{
				return _name;
			}
		}	
		
        private SpriteManager _spriteManager;
        private string _path;

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path
        {
            set
            {
                // With a manager and a non-empty path, the texture reloads and the origin and
                // source rectangle reset to the whole texture. That overwrites values set earlier,
                // so set Path before them. Without a manager only the path is stored.
                if (_spriteManager != null && value.Length > 0)
                {
                    Texture = _spriteManager.Content.Load<Texture2D>(value);
                    Origin = new Vector2(Texture.Width * 0.5f, Texture.Height * 0.5f);
                    _sourceRectangle = new Rectangle(0, 0, Texture.Width, Texture.Height);
                }
                _path = value;
            }
            get
            {
                return _path;
            }
        }

		public Vector2 CenterOffset = Vector2.Zero;
		public Vector2 Origin;
 		public Texture2D Texture;
		
		private Rectangle _sourceRectangle;
		public Rectangle SourceRectangle
		{
			set
			{
				_sourceRectangle = value;
			}
			get
			{
				return _sourceRectangle;
			}
		}
		
		/// <summary>
		/// Sprites built without a manager only store Name and Path. They never touch a manager's
		/// table.
		/// </summary>
		public Sprite(Texture2D texture) : this(null, texture)
		{
		}
		
		public Sprite(Texture2D texture, Vector2 origin) : this(null, texture, origin)
		{
		}
		
		public Sprite(SpriteManager manager, Texture2D texture)
		{
			_spriteManager = manager;
			Texture = texture;
			// A null texture gives a zero origin and an empty source rectangle.
			if (texture != null)
            {
                Origin = new Vector2(texture.Width * 0.5f, texture.Height * 0.5f);
                _sourceRectangle = new Rectangle(0, 0, texture.Width, texture.Height);
            }
            else
            {
                Origin = Vector2.Zero;
                _sourceRectangle = Rectangle.Empty;
            }
		}
		
		public Sprite(SpriteManager manager, Texture2D texture, Vector2 origin)
		{
			_spriteManager = manager;
			Texture = texture;
			Origin = origin;
			// This overload reads texture.Width, so the texture must not be null.
			_sourceRectangle = new Rectangle(0, 0, texture.Width, texture.Height);
		}

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // If parameter cannot be cast to Sprite return false.
            Sprite p = obj as Sprite;
            // The cast to object avoids calling the overloaded == recursively.
            if ((object)p == null)
            {
                return false;
            }

            // Return true if the fields match:
            return this == p;
        }

        public static bool operator !=(Sprite a, Sprite b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Two sprites are equal when origin, texture and source rectangle match. Name, path, layer
        /// and CenterOffset are ignored, so two differently named sprites over the same region
        /// compare equal.
        /// </summary>
        public static bool operator ==(Sprite a, Sprite b)
        {
            // The default object is equals to default or null
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }

            // Also try null checking
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }
            // Make sure the origins are the same.
            if (a.Origin != b.Origin)
            {
                return false;
            }
            // Make sure the texture are the same.
            if (a.Texture != b.Texture)
            {
                return false;
            }
            // Make sure the rectangles are the same.
            if (a._sourceRectangle != b.SourceRectangle)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// The hash uses the same three fields as ==. Changing Origin, Texture or SourceRectangle
        /// changes the hash, so don't change them while the sprite is a key in a hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
            return Origin.GetHashCode() ^ (Texture != null ? Texture.GetHashCode() : 0) ^ _sourceRectangle.GetHashCode();
        }
    }
}
