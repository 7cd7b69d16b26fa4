/*
 * Menu entry that pairs a label with a horizontal slider holding a value from 0 to 1, moved in
 * steps of 0.1 by SlideLeft and SlideRight. The constructor loads the slider textures and sizes
 * Area, and Draw renders the label, track and handle; SaveDataAction runs the callback given at
 * construction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework.Input;
using AttractionLibrary;

namespace Attraction
{
    class Slider : MenuItem
    {
        Game1 _game;

        private float _sliderVal = 0.5f;
        public float SliderVal { get { return _sliderVal; } set { _sliderVal = value; } }

        /// <summary>
        /// Callback run by SaveDataAction; when it is null, SaveDataAction does nothing.
        /// </summary>
        public Action _action;

        private Texture2D _slider, _sliderBar;

        public Slider(bool selected, string text, Game1 g, Action d)
            : base(text)
        {
            _game = g;
            // Goes through the Selected setter, so RunHighlightAction is called before the flag is
            // stored.
            Selected = selected;
            _action = d;
            initialize();
        }

        private void initialize()
        {
            // Falls back to the shared menu font when none was set, since Area below is measured
            // with it.
            if (_font == null)
                _font = Globals.Menu.FONT_VEGUR;

            _slider = _game.Content.Load<Texture2D>(@"Textures\GUI\slider");
            _sliderBar = _game.Content.Load<Texture2D>(@"Textures\GUI\sliderBar");

            // Width covers the label, a 10-pixel gap and the track texture; height is the label's
            // text height.
            Area = new Vector2(_font.MeasureString(_text).X + 10 + _slider.Width, _font.MeasureString(_text).Y);
        }

        public void SlideRight()
        {
            // Clamps at 1: from 0.95 the step gives 1.05, which Math.Min cuts to 1.
            if(_sliderVal < 1)
                _sliderVal = Math.Min(_sliderVal + 0.1f, 1);
        }

        public void SlideLeft()
        {
            if (_sliderVal > 0)
                _sliderVal = Math.Max(_sliderVal - 0.1f, 0);
        }

        public void SaveDataAction()
        {
            if (_action != null)
                _action();
        }

        public override void Draw(SpriteBatch sb, Vector2 pos, float alpha)
        {
            if (Selected)
            {
                float magnetScale = 0.75f;

                Sprite magnet = _game.SpriteManager.Sprites["magnet_interactive_static_attract"];
                Vector2 magnetPos = new Vector2(pos.X - Area.X / 2 - magnet.SourceRectangle.Width*magnetScale - 15 - _font.MeasureString(_text).X / 2 + 50, pos.Y - Area.Y / 2);
                sb.Draw(magnet.Texture, magnetPos, magnet.SourceRectangle, Color.White*alpha, 0, Vector2.Zero, magnetScale, SpriteEffects.None, 1);
            }

            sb.DrawString(_font, _text, new Vector2(pos.X - _font.MeasureString(_text).X / 2 + 50, pos.Y), GetFontColor()*alpha, 0, new Vector2(Area.X / 2, Area.Y / 2), 1f, SpriteEffects.None, 1f);
            sb.Draw(_slider, new Vector2(pos.X+100, pos.Y - _slider.Height/2), Color.White);

            // (_slider.Width-20)/10 is integer division, so a 220-pixel track gives 20 pixels per
            // tenth, and a value of 0.5 puts the handle 100 pixels plus its own width right of the
            // track start.
            sb.Draw(_sliderBar, new Vector2(pos.X+100+(_slider.Width-20)/10*(10*_sliderVal)+ _sliderBar.Width, pos.Y-(_sliderBar.Height)/2), Color.White);
        }
    }
}
