/*
 * Text menu button that fires its action on a fresh press of gamepad A, Enter, or the left mouse
 * button over it, and can pulse in size while selected. Action compares the current input with the
 * previous frame's states kept on Game1, so only the press edge counts. Initialize sizes Area from
 * the text plus Margin, and IsMouseOver and Draw both center on that Area; Draw adds a magnet
 * sprite left of the text when Selected.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using AttractionLibrary;

namespace Attraction
{

    class SimpleButton : MenuItem
    {
        private Game1 _game;
        private Menu _targetMenu;
        private System.Action _highlightAction;
        /// <summary>
        /// Callback run on activation; null is allowed and Action skips it.
        /// </summary>
        public System.Action _action;
        private Vector2 _textOffset = Vector2.Zero;

        public System.Action HighlightAction
        {
            get { return _highlightAction; }
            set { _highlightAction = value; }
        }

        public Vector2 TextOffset
        {
            get { return _textOffset; }
            set { _textOffset = value; }
        }

        private bool _autoTextOffset = false;
        public bool AutoTextOffset { get { return _autoTextOffset; } set { _autoTextOffset = value; } }

        /// <summary>
        /// The constructors differ only in which base constructor sets text, colors or position,
        /// and in whether align and CanBeSelected are set.
        /// </summary>
        public SimpleButton(bool selected, string text, Game1 g, ALIGN align, System.Action d)
            : base(text)
        {
            _game = g;
            _align = align;
            Selected = selected;
            _action = d;
        }

        public SimpleButton(bool selected, string text, Game1 g, System.Action d, Vector2 pos)
            : base(text, pos)
        {
            _game = g;
            Selected = selected;
            _action = d;
        }

        public SimpleButton(bool selected, string text, Game1 g, ALIGN align, System.Action d, Color fontColor, Color highlightColor)
            : base(text, fontColor, highlightColor)
        {
            _game = g;
            _align = align;
            Selected = selected;
            _action = d;
        }

        public SimpleButton(bool selected, string text, Game1 g, ALIGN align, System.Action d, Color fontColor, Color highlightColor, bool canBeSelected)
            : base(text, fontColor, highlightColor)
        {
            _game = g;
            _align = align;
            CanBeSelected = canBeSelected;
            Selected = selected;
            _action = d;
        }

        public SimpleButton(bool selected, string text, Game1 g, System.Action d, Color fontColor, Color highlightColor, Vector2 pos, bool canBeSelected)
            : base(text, fontColor, highlightColor, pos)
        {
            _game = g;
            Selected = selected;
            _action = d;
            CanBeSelected = canBeSelected;
            this.Position = pos;
        }

        /// <summary>
        /// A font set before this call wins over the argument; Area must be set here before
        /// IsMouseOver or Draw use it.
        /// </summary>
        public override void Initialize(SpriteFont font)
        {
            if (_font == null)
            {
                _font = font;
            }
            Area = _font.MeasureString(_text) + Margin;

        }

        /// <summary>
        /// Returns 1 when not selected; while selected, each call advances the pulse one step, so
        /// the pulse speed depends on how often it is called.
        /// </summary>
        public float AnimateSelected()
        {
            if (Selected)
            {
                return EaseButton();
            }
            return 1f;
        }

        private float _start = 1f;
        private int _duration = 20;
        public int Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        private int _time = 0;
        private bool _up = true;
        /// <summary>
        /// Ping-pongs _time between -1 and Duration+1: with Duration 20 it returns 1.0 at 0, 1.05
        /// at 10 and 1.2 at 20, then goes to 21 (about 1.22), flips down, and at -1 flips back up.
        /// </summary>
        private float EaseButton()
        {
            float num = Ease((float)_time, _start, 0.2f, (float)_duration);
            if (_up)
            {
                _time++;
            }
            else
            {
                _time--;
            }

            if (_time > _duration)
            {
                _up = !_up;
            }
            else if (_time < 0)
            {
                _up = !_up;
            }
            return num;
        }

        /// <summary>
        /// Quadratic ease-in: b at t=0, rising to b+c at t=d.
        /// </summary>
        protected float Ease(float t, float b, float c, float d)
        {
            // Quadratic
            t /= d;
            return c * t * t + b;
        }

        public bool IsMouseOver(MouseState ms)
        {
            Point pt = new Point(ms.X, ms.Y);

            // The hit box is Area centered on Position; Position (400,300) with Area (120,40)
            // covers x 340-459 and y 280-319.
            Rectangle checkRegion = new Rectangle((int)Position.X - (int)Area.X / 2, (int)Position.Y - (int)Area.Y / 2, (int)(Area.X), (int)(Area.Y));

            if (checkRegion.Contains(pt))
            {
                return true;
            }
            return false;
        }

        public override void RunHighlightAction()
        {
            if (_highlightAction != null)
            {
                _highlightAction();
            }
        }

        public override bool Action(GamePadState gp, KeyboardState kb, MouseState ms)
        {
            bool pressed = false;
            GamePadButtons buttonPress = gp.Buttons;

            // Each input counts only when it changes from the previous frame, so holding a button
            // fires once; the mouse also has to be inside the hit box.
            if ((buttonPress.A == ButtonState.Pressed && _game.PrevGpState.Buttons.A == ButtonState.Released)
                || (kb.IsKeyDown(Keys.Enter) && _game.PrevKbState.IsKeyUp(Keys.Enter))
               || (ms.LeftButton == ButtonState.Pressed && IsMouseOver(ms) && ms.LeftButton != _game.PrevMsState.LeftButton))
            {
                if (_action != null)
                {
                    _action();
                    pressed = true;
                }
                if (_targetMenu != null)
                {
                    _game.GameMenuSystem.ActiveMenu = _targetMenu;
                }
                // Returns true for any triggering input, even when no action or target menu is
                // set.
                pressed = true;
            }
            return pressed;
        }

        public override void Draw(SpriteBatch sb, Vector2 pos, float alpha)
        {
            if (_autoTextOffset)
            {
                // Overwrites TextOffset on every draw with a third of the text width, shifting the
                // text left because the offset is added to the origin.
                _textOffset = new Vector2(_font.MeasureString(_text).X / 3, 0);
            }

            if (Selected)
            {
                float size = 0.75f;
                Sprite magnet = _game.SpriteManager.Sprites["magnet_interactive_static_attract"];

                // The magnet is drawn at 0.75 scale, with its right edge 15 pixels left of the
                // button's left edge and its top aligned with the button's top.
                Vector2 magnetROPos = new Vector2(pos.X - (this.Area.X / 2) - ((magnet.SourceRectangle.Width) * size) - 15, pos.Y - (this.Area.Y / 2));
                sb.Draw(magnet.Texture, magnetROPos, magnet.SourceRectangle, Color.White * alpha, 0, Vector2.Zero, size, SpriteEffects.None, 1.0f);
            }
            sb.DrawString(_font, _text, pos, this.GetFontColor() * alpha, 0, new Vector2(Area.X / 2 + _textOffset.X, Area.Y / 2 + _textOffset.Y), 1f, SpriteEffects.None, 1.0f);
        }
    }
}
