/*
 * Text entry menu item that shows TypedText in a bordered black box. This class never appends to
 * the text itself; Reset clears it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using AttractionLibrary;
using Microsoft.Xna.Framework.Audio;

namespace Attraction
{
    class TextBox : MenuItem
    {
        private Game1 _game;
        private string _typedText;
        public string TypedText { get { return _typedText; } set { _typedText = value; } }
        private Texture2D _backTexture;

        public TextBox(Game1 g, bool canBeSelected)
            : base("")
        {
            _game = g;
            CanBeSelected = canBeSelected;
        }

        public TextBox(Game1 g, bool canBeSelected, Vector2 pos)
            : base("", pos)
        {
            _game = g;
            CanBeSelected = canBeSelected;
        }

        public override void Initialize(SpriteFont font)
        {
            _font = font;
            // Area fits MAXNAMELENGTH copies of 'W', a wide glyph, so a full-length name fits the
            // box.
            Area = font.MeasureString((new string('W', (int)Globals.Menu.MAXNAMELENGTH)));
            _typedText = "";
            // A 1x1 white texture is stretched and tinted to draw both the border and the fill.
            _backTexture = new Texture2D(_game.GraphicsDevice, 1, 1);
            Color[] data = new Color[] { Color.White };
            _backTexture.SetData(data);
        }

        public override void SaveData()
        {
        }

        public override void Draw(SpriteBatch sb, Vector2 pos, float alpha)
        {
            // The outer rectangle is Area grown by 3 pixels per side in the menu text color;
            // shrinking it by 3 back to Area and filling it black leaves a 3-pixel border.
            Rectangle back = new Rectangle((int)(pos.X - Area.X * 0.5f - 3), (int)(pos.Y - Area.Y * 0.5f - 3), (int)(Area.X) + 6, (int)(Area.Y) + 6);
            sb.Draw(_backTexture, back, null, Globals.Menu.TEXTCOLOR.Value * alpha, 0, Vector2.Zero, SpriteEffects.None, 1.0f);
            back.Inflate(-3, -3);
            sb.Draw(_backTexture, back, null, Color.Black * alpha, 0, Vector2.Zero, SpriteEffects.None, 1.0f);
            sb.DrawString(_font, _typedText, pos, GetFontColor() * alpha, 0, new Vector2(Area.X / 2, Area.Y / 2), 1f, SpriteEffects.None, 1.0f);
        }

        public override void Reset()
        {
            _typedText = "";
        }

    }
}
