/*
 * Menu item that draws a label, a tinted slider bar and a progress texture cropped to a fraction
 * of its width. The constructor loads both textures before calling initialize, which needs the
 * slider bar's size to set Area. Draw then derives every rectangle from Area and Margin.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AttractionLibrary;

namespace Attraction
{
    class ProgressBar : MenuItem
    {
        /// <summary>
        /// Fraction of the progress texture shown; Draw multiplies it into widths as given, so 0.5
        /// shows the left half.
        /// </summary>
        private float _value = 0.5f;
        public float Value
        {
            get { return _value; }
            set { _value = value; }
        }

        private Texture2D _progressTexture;
        public Texture2D ProgressTexture
        {
            get { return _progressTexture; }
            set { _progressTexture = value; }
        }

        private Texture2D _sliderBar;
        public Texture2D ProgressBarTexture
        {
            get { return _sliderBar; }
            set { _sliderBar = value; }
        }

        public ProgressBar(string text, Game game)
            : base(text)
        {
            Selected = false;
            _progressTexture = game.Content.Load<Texture2D>("Textures\\GUI\\slider");
            _sliderBar = game.Content.Load<Texture2D>("Textures\\GUI\\sliderBar");

            initialize();
        }

        private void initialize()
        {
            if (_font == null)
            {
                _font = Globals.Menu.FONT_VEGUR;
            }

            Area = new Vector2(_sliderBar.Width, _sliderBar.Height) + Margin;
        }

        public override void Draw(SpriteBatch sb, Vector2 pos, float alpha)
        {
            sb.DrawString(_font, _text, new Vector2(pos.X - _font.MeasureString(_text).X / 2 + 50, pos.Y), GetFontColor() * alpha, 0, new Vector2(Area.X / 2, Area.Y / 2), 1f, SpriteEffects.None, 1.0f);

            // Slider bar rectangle centered on pos, inset by Margin on each side.
            Rectangle rect = new Rectangle((int)(pos.X - Area.X * 0.5f + Margin.X), (int)(pos.Y - Area.Y * 0.5f + Margin.Y), (int)(Area.X - Margin.X * 2), (int)(Area.Y - Margin.Y * 2));
            sb.Draw(_sliderBar, rect, new Color(21, 86, 114));


            // The progress texture is centered inside the bar, then destination and source widths
            // are both scaled by _value, so with a 200-pixel texture and 0.5 the left 100 pixels
            // are drawn unstretched.
            Rectangle texRect = _progressTexture.Bounds;
            rect.X += (rect.Width - texRect.Width) / 2;
            rect.Y += (rect.Height - texRect.Height) / 2;
            rect.Width = (int)(texRect.Width * _value);
            rect.Height = texRect.Height;
            texRect.Width = (int)(texRect.Width * _value);

            sb.Draw(_progressTexture, rect, texRect, new Color(38, 169, 223));

        }

    }
}
