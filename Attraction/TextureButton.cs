/*
 * Button that draws a texture left-aligned in its Area with a caption over it, both optionally
 * pulsing through SimpleButton's AnimateSelected. It redeclares several of SimpleButton's fields
 * and properties, so its Draw, RunHighlightAction and Margin use its own copies while input
 * handling stays in SimpleButton.Action.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using AttractionLibrary;

namespace Attraction
{
    class TextureButton : SimpleButton
    {
        private Game1 _game;
        private Texture2D _texture;

        private System.Action _highlightAction;
        /// <summary>
        /// Hides SimpleButton.HighlightAction; a value set through a SimpleButton-typed reference
        /// goes to the base field, which RunHighlightAction here does not read.
        /// </summary>
        public System.Action HighlightAction
        {
            get { return _highlightAction; }
            set { _highlightAction = value; }
        }

        public System.Action _action;

        private Vector2 _textOffset;
        public Vector2 TextOffset
        {
            get { return _textOffset; }
            set { _textOffset = value; }
        }

        private float _scale = 1f;
        public float Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        private bool _animate = true;
        public bool Animate
        {
            get { return _animate; }
            set { _animate = value; }
        }

        private Vector2 _margin = new Vector2(10, 10);
        /// <summary>
        /// Separate from the inherited Margin; Initialize uses this one, which defaults to 10
        /// pixels per side.
        /// </summary>
        public Vector2 Margin
        {
            get { return _margin; }
            set { _margin = value; }
        }

        private bool _textureEnabled = true;
        public bool TextureEnabled
        {
            get { return _textureEnabled; }
            set { _textureEnabled = value; }
        }

        /// <summary>
        /// Each constructor passes its arguments to the matching SimpleButton constructor and also
        /// stores g, the texture and the action in this class's own fields.
        /// </summary>
        public TextureButton(bool selected, string text, Texture2D texture, Game1 g, ALIGN align, System.Action d)
            : base(selected, text, g, align, d)
        {
            _game = g;
            _texture = texture;
            Selected = selected;
            _action = d;
        }

        public TextureButton(bool selected, string text, Texture2D texture, Game1 g, System.Action d, Vector2 pos)
            : base(selected, text, g, d, pos)
        {
            _game = g;
            _texture = texture;
            Selected = selected;
            _action = d;
        }

        public TextureButton(bool selected, string text, Texture2D texture, Game1 g, ALIGN align, System.Action d, Color fontColor, Color highlightColor)
            : base(selected, text, g, align, d, fontColor, highlightColor)
        {
            _game = g;
            _texture = texture;
            Selected = selected;
            _action = d;
        }

        public TextureButton(bool selected, string text, Texture2D texture, Game1 g, System.Action d, Color fontColor, Color highlightColor, Vector2 pos, bool canBeSelected)
            : base(selected, text, g, d, fontColor, highlightColor, pos, canBeSelected)
        {
            _game = g;
            _texture = texture;
            Selected = selected;
            _action = d;
        }

        public override void Initialize(SpriteFont font)
        {
            _font = font;
            // Area is the scaled texture plus Margin on both sides, so a 64x64 texture at scale 1
            // gives 84x84. Duration 40 makes the pulse take twice as many steps as SimpleButton's
            // default of 20.
            Area = new Vector2(_texture.Width * _scale + Margin.X * 2, _texture.Height * _scale + Margin.Y * 2);

            Duration = 40;
        }

        public override void SaveData()
        {
            _action();
        }

        public override void RunHighlightAction()
        {
            if (_highlightAction != null)
            {
                _highlightAction();
            }
        }

        public override void Draw(SpriteBatch sb, Vector2 pos, float alpha)
        {
            if (_textureEnabled)
            {
                Vector2 drawPos = pos;

                // The texture's left edge sits at the left of Area and it is centered vertically
                // on pos; with Animate on, the pulse scale of about 1 to 1.22 replaces Scale.
                drawPos.X = pos.X - Area.X * 0.5f;
                Vector2 origin = new Vector2(0, _texture.Height * 0.5f);

                sb.Draw(_texture, drawPos, null, Color.White * alpha, 0, origin, (_animate) ? AnimateSelected() : _scale, SpriteEffects.None, 1.0f);
            }

            // The caption is centered on its own measured size, not on Area. With Animate on and
            // the texture drawn, AnimateSelected is called twice per Draw, so a selected button's
            // pulse advances two steps each time.
            sb.DrawString(_font, _text, pos, this.GetFontColor() * alpha, 0, new Vector2(_font.MeasureString(this._text).X / 2 + _textOffset.X, _font.MeasureString(this._text).Y / 2 + _textOffset.Y), (_animate) ? AnimateSelected() : 1f, SpriteEffects.None, 1.0f);
        }
    }
}
