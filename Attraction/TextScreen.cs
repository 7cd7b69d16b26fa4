/*
 * Menu entry showing a block of text wrapped to 800 pixels, where any word containing @ is
 * replaced by the string stored under that word in the game's PlayerStrings. The unwrapped text is
 * kept so Reset can wrap again from it, and Initialize must run first because wrapping measures
 * with the font. WrapText also sets Area, which Draw uses to center the block on pos.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using System.Text;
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
    class TextScreen : MenuItem
    {
        Game1 _game;
        /// <summary>
        /// Unwrapped source text; _text holds the wrapped result.
        /// </summary>
        string _originalText;

        public TextScreen(string text, Game1 g, bool canBeSelected)
            : base(text)
        {
            _originalText = text;
            CanBeSelected = canBeSelected;
            _game = g;
        }

        public TextScreen(string text, Game1 g, Vector2 pos, bool canBeSelected)
            : base(text, pos)
        {
            _originalText = text;
            CanBeSelected = canBeSelected;
            _game = g;
        }

        public override void Initialize(SpriteFont font)
        {
            _font = font;
            // Wraps only once the font is set, since WrapText measures with _font.
            Reset();
        }

        public override void Reset()
        {
            _text = WrapText(_originalText);
        }

        private string WrapText(string text)
        {
            // Splits on spaces only, so empty text yields one empty word and a one-line Area.
            string[] words = text.Split(' ');

            StringBuilder temp = new StringBuilder();
            float currentlineLength = 0;
            float targetLineLength = 800;
            float spacingWidth = _font.MeasureString(" ").X;
            int lineNum = 1;

            foreach (string word in words)
            {
                // A word containing a newline restarts the line count and width, though the
                // newline itself stays in the word's text.
                if (word.Contains("\n"))
                {
                    lineNum++;
                    currentlineLength = 0;
                }

                // Measures the replacement string for @ words, so the width check uses what is
                // actually appended.
                Vector2 wordSize = _font.MeasureString(word.Contains("@") ? _game.PlayerStrings[word] : word);

                if (currentlineLength + wordSize.X < targetLineLength)
                {
                    if (word.Contains("@"))
                        temp.Append(word.Replace(word, _game.PlayerStrings[word]) + ' ');
                    else
                        temp.Append(word + ' ');

                    currentlineLength += wordSize.X + spacingWidth;
                }
                else
                {
                    // The word does not fit, so it starts a new line, even when it is the first
                    // word and wider than 800 pixels.
                    if (word.Contains("@"))
                        temp.Append("\n" + word.Replace(word, _game.PlayerStrings[word]) + ' ');
                    else
                        temp.Append("\n" + word + ' ');

                    currentlineLength = wordSize.X + spacingWidth;
                    lineNum++;
                }

                // Height grows with the line count: with a 30-pixel tall W and 3 lines, Area is
                // 800 by 90.
                Area = new Vector2(targetLineLength, _font.MeasureString("W").Y*lineNum);
            }

            return temp.ToString();
        }

        public override void Draw(SpriteBatch sb, Vector2 pos, float alpha)
        {
            // Origin at the Area center makes pos the middle of the text block.
            sb.DrawString(_font, _text, pos, GetFontColor()*alpha, 0, new Vector2(Area.X / 2, Area.Y / 2), 1f, SpriteEffects.None, 1f);
        }
    }
}
