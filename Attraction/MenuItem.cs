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
    public abstract class MenuItem
    {
        protected string _text;
        protected SpriteFont _font;
        protected Color _fontColor, _highlightColor;
        private bool _selected;
        private Vector2 _pos, _mappingPos, _area;
        private Vector2 _margin = new Vector2(10, 10);
        protected float r = 1;
        private bool _includeInHeight = true;
        private bool _canBeSelected = true;
        protected ALIGN _align = ALIGN.CENTER;

        public Vector2 Margin
        {
            get { return _margin; }
            set { _margin = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public SpriteFont Font
        {
            get { return _font; }
            set { _font = value; }
        }

        public Color FontColor
        {
            get { return _fontColor; }
            set { _fontColor = value; }
        }

        /// <summary>
        /// gets or sets whether the current item is selected.
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Runs before _selected is assigned, so an override still sees the previous
                // selection state, and it runs on every assignment, even one that leaves the value
                // unchanged.
                RunHighlightAction();
                
                _selected = value;
            }
        }
        /// <summary>
        /// the current position of the MenuItem. The text will always center itself at this position.
        /// </summary>
        public Vector2 Position
        {
            get { return _pos; }
            set
            {
                _pos = value;

                // MappingPosition is computed only here, from the current Align and Area, so
                // changing either afterwards leaves it unchanged until Position is set again. With
                // X 100 and Area.X 40, LEFT gives 80 and RIGHT gives 120.
                if (_align == ALIGN.LEFT)
                    _mappingPos = new Vector2(_pos.X-_area.X/2, _pos.Y);
                else if (_align == ALIGN.RIGHT)
                    _mappingPos = new Vector2(_pos.X + _area.X / 2, _pos.Y);
                else
                    _mappingPos = _pos;
            }
        }
        /// <summary>
        /// the position for the MenuItem that matches its current Align. If Center-Align, this will be the same as the Position property.
        /// </summary>
        public Vector2 MappingPosition
        {
            get { return _mappingPos; }
        }

        /// <summary>
        /// the computed area of the text in the current font of the MenuItem.
        /// </summary>
        public Vector2 Area
        {
            get { return _area; }
            set { _area = value; }
        }

        /// <summary>
        /// states whether the MenuItem should be included in the menu's height calculation.
        /// </summary>
        public bool IncludeInHeight
        {
            get { return _includeInHeight; }
            set { _includeInHeight = value; }
        }
        /// <summary>
        /// States whether the MenuItem can be selected in the menu or not. Useful for TextScreens etc.
        /// </summary>
        public bool CanBeSelected
        {
            get { return _canBeSelected; }
            set { _canBeSelected = value; }
        }

        public ALIGN Align
        {
            get { return _align; }
            set { _align = value; }
        }

        public MenuItem()
        {
            _text = "";
            _fontColor = Globals.Menu.TEXTCOLOR;
            _highlightColor = Globals.Menu.HIGHLIGHTTEXTCOLOR;
        }
        public MenuItem(string text)
        {
            _text = text;
            _fontColor = Globals.Menu.TEXTCOLOR;
            _highlightColor = Globals.Menu.HIGHLIGHTTEXTCOLOR;
        }
        public MenuItem(string text, Vector2 pos)
        {
            _text = text;
            // Area is still zero and Align is CENTER at this point, so MappingPosition starts
            // equal to pos.
            Position = pos;
            _fontColor = Globals.Menu.TEXTCOLOR;
            _highlightColor = Globals.Menu.HIGHLIGHTTEXTCOLOR;

            // An item given an explicit position is left out of the menu's height calculation by
            // default.
            _includeInHeight = false;
        }
        /// <summary>
        /// These overloads take their colors from the caller instead of the Globals.Menu defaults.
        /// </summary>
        public MenuItem(string text, Color fontColor, Color highlightColor)
        {
            _text = text;
            _fontColor = fontColor;
            _highlightColor = highlightColor;
        }
        public MenuItem(string text, Color fontColor, Color highlightColor, Vector2 pos)
        {
            _text = text;
            _fontColor = fontColor;
            _highlightColor = highlightColor;

            Position = pos;
            _includeInHeight = false;
        }

        public virtual void Initialize(SpriteFont font)
        {
            _font = font;
        }
        
        public virtual void SaveData()
        { }

        public Vector2 GetArea() { return _area; }

        /// <summary>
        /// returns the font color depending on whether the current item is selected or not.
        /// </summary>
        /// <returns>a Color to act as the font color</returns>
        public Color GetFontColor()
        {
            // Returns the highlight color while selected and the normal font color otherwise.
            if (_selected)
                return _highlightColor;
            else
                return _fontColor;
        }

        public virtual void AnimateSelected()
        { }

        public virtual void Reset()
        { }
        
        /// <summary>
        /// updates the Menu's input states based on one or multiple input. 
        /// </summary>
        /// <param name="gp">the Game's GamePadState</param>
        /// <param name="kb">the Game's KeyboardState</param>
        /// <param name="ms">the Game's MouseState</param>
        public virtual bool Action(GamePadState gp, KeyboardState kb, MouseState ms) { return false; }

        public virtual void RunHighlightAction() { }

        public virtual void Update(GameTime t, GamePadState gp, KeyboardState kb, MouseState ms) { }

        public virtual void Draw(SpriteBatch sb, Vector2 pos, float alpha) { }
    }
}
