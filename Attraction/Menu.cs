/*
 * Implements a game menu screen that holds a list of MenuItem objects, positions them, and links
 * each selectable item to its nearest neighbour in each direction. Items are added with the +
 * operator, and Initialize must run after that and before Update, because Update reads the
 * neighbour map that Initialize builds. Each frame, Update fades the menu in or out, closes the
 * pause screen on Escape or F10, ticks Timer items and moves the selection from gamepad or
 * keyboard input. Draw renders the background, the coloured rectangle and the items, all scaled by
 * the shared fade alpha. GoToNext starts a fade-out, and Update then hands the game's active menu
 * to the next menu once the alpha reaches zero.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using AttractionLibrary;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Linq;


using System.Threading;
using FarseerPhysics.Dynamics;

using System.Linq;

namespace Attraction
{
    /// <summary>
    /// One screen of the menu system; the game's GameMenuSystem.ActiveMenu points at the instance
    /// that is updated and drawn.
    /// </summary>
    public class Menu
    {
        /// <summary>
        /// Optional full-screen image, drawn at the origin. It stays null when no texture is
        /// supplied.
        /// </summary>
        private Sprite _backgroundTex;
        private Color _backgroundColor;
        /// <summary>
        /// Stored by the constructors and exposed through BackgroundAlpha. Draw fades the
        /// background image by _menuAlpha only.
        /// </summary>
        private float _bgAlpha;
        /// <summary>
        /// Opacity of the coloured rectangle. Draw multiplies it by _menuAlpha.
        /// </summary>
        private float _rectAlpha;

        private SpriteFont _font;
        private Color _fontColor;
        private Color _highlightFontColor;
        /// <summary>
        /// Area the items are laid out in and the coloured rectangle is drawn over. A zero width
        /// and zero height mean "no rectangle", and layout then uses the whole viewport.
        /// </summary>
        private Rectangle _menuRect;
        /// <summary>
        /// 1x1 texture, created on the first Draw and stretched over _menuRect to paint a solid
        /// colour.
        /// </summary>
        private Texture2D _rectTex;
        /// <summary>
        /// Fade style. NONE skips the fade, FAST doubles the fade speed and ULTRAFAST triples it.
        /// </summary>
        private MENU_TRANSITION _trans;

        private Game1 _game;

        private List<MenuItem> _options;
        /// <summary>
        /// Menu that becomes active once the fade-out set up by GoToNext finishes. It may be null,
        /// which leaves no active menu.
        /// </summary>
        private Menu _nextMenu = null;
        /// <summary>
        /// Set by GoToNext and cleared by Reset. While it is true, Update fades out instead of in.
        /// </summary>
        private bool _transitioningOut = false;

        private float _height = 0;
        /// <summary>
        /// Overall fade factor applied to everything Draw renders. Initialize sets it to 0 when a
        /// transition is used, so the menu fades up from invisible.
        /// </summary>
        private float _menuAlpha = 1.0f;

        public bool PlaySwoosh = false;

        public Sprite BackgroundTexture
        {
            get { return _backgroundTex; }
            set { _backgroundTex = value; }
        }

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set { _backgroundColor = value; }
        }

        public float BackgroundAlpha
        {
            get { return _bgAlpha; }
            set { _bgAlpha = value; }
        }

        public float RectangleAlpha
        {
            get { return _rectAlpha; }
            set { _rectAlpha = value; }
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

        public Color HighlightFontColor
        {
            get { return _highlightFontColor; }
            set { _highlightFontColor = value; }
        }

        public Rectangle MenuRect
        {
            get { return _menuRect; }
            set { _menuRect = value; }
        }

        public MENU_TRANSITION Transition
        {
            get { return _trans; }
            set { _trans = value; }
        }

        #region Constructors

        /// <summary>
        /// Builds a menu with no background image and no rectangle. Layout then falls back to the
        /// viewport.
        /// </summary>
        public Menu(Game1 g,
                    MENU_TRANSITION trans)
        {
            _game = g;

            _trans = trans;

            _backgroundTex = null;
            _backgroundColor = Color.Black;
            _bgAlpha = 1.0f;
            _rectAlpha = 1.0f;

            _font = null;
            _fontColor = Color.Yellow;
            _highlightFontColor = Color.Red;

            _options = new List<MenuItem>();
        }

        public Menu(Game1 g,
                    MENU_TRANSITION trans,
                    Texture2D bg)
        {
            _game = g;

            _trans = trans;

            if (bg != null)
            {
                // The texture is wrapped in a Sprite. A null texture leaves _backgroundTex null,
                // and Draw then skips the image.
                _backgroundTex = new Sprite(bg);
            }

            _backgroundColor = Color.Black;
            _bgAlpha = 1.0f;
            _rectAlpha = 1.0f;

            _font = null;
            _fontColor = Color.Yellow;
            _highlightFontColor = Color.Red;

            _options = new List<MenuItem>();
        }

        /// <summary>
        /// Builds a menu with a coloured rectangle and no background image. The single alpha sets
        /// both the rectangle and background opacity.
        /// </summary>
        public Menu(Game1 g,
                    MENU_TRANSITION trans,
                    Rectangle rect,
                    Color bgColor,
                    float alpha)
        {
            _game = g;

            _trans = trans;

            _backgroundColor = bgColor;
            _bgAlpha = alpha;
            _rectAlpha = alpha;

            _font = null;
            _fontColor = Color.Yellow;
            _highlightFontColor = Color.Red;

            _options = new List<MenuItem>();

            _menuRect = rect;
        }

        /// <summary>
        /// Builds a menu with an optional image. If no image is given, the rectangle is sized to
        /// the viewport so the colour fills the screen instead. This reads g.spriteBatch, so the
        /// game's sprite batch must already exist.
        /// </summary>
        public Menu(Game1 g,
                    MENU_TRANSITION trans,
                    Texture2D bg,
                    Color bgColor,
                    float alpha)
        {
            _game = g;

            _trans = trans;

            if (bg != null)
            {
                _backgroundTex = new Sprite(bg);
            }
            else
            {
                _menuRect = new Rectangle(0, 0, g.spriteBatch.GraphicsDevice.Viewport.Width, g.spriteBatch.GraphicsDevice.Viewport.Height);
            }

            _backgroundColor = bgColor;
            _bgAlpha = alpha;
            _rectAlpha = alpha;

            _font = null;
            _fontColor = Color.Yellow;
            _highlightFontColor = Color.Red;

            _options = new List<MenuItem>();
        }

        /// <summary>
        /// Builds a menu with an image, a rectangle and separate background and rectangle alphas.
        /// Unlike the two-alpha-less constructors above, a null image does not resize the rectangle
        /// here.
        /// </summary>
        public Menu(Game1 g,
                    MENU_TRANSITION trans,
                    Texture2D bg,
                    Rectangle rect,
                    Color bgColor,
                    float alphaBG,
                    float alphaRect)
        {
            _game = g;

            _trans = trans;

            if (bg != null)
            {
                _backgroundTex = new Sprite(bg);
            }

            _menuRect = rect;

            _backgroundColor = bgColor;
            _bgAlpha = alphaBG;
            _rectAlpha = alphaRect;

            _font = null;
            _fontColor = Color.Yellow;
            _highlightFontColor = Color.Red;

            _options = new List<MenuItem>();
        }

        /// <summary>
        /// Same as the image/colour constructor, but also takes a font and font colour.
        /// _highlightFontColor is not assigned, so it keeps the default Color value unless
        /// HighlightFontColor is set.
        /// </summary>
        public Menu(Game1 g,
                    MENU_TRANSITION trans,
                    Texture2D bg,
                    Color bgColor,
                    float alpha,
                    SpriteFont font,
                    Color fontColor)
        {
            _game = g;

            _trans = trans;

            if (bg != null)
            {
                _backgroundTex = new Sprite(bg);
            }
            else
            {
                _menuRect = new Rectangle(0, 0, g.spriteBatch.GraphicsDevice.Viewport.Width, g.spriteBatch.GraphicsDevice.Viewport.Height);
            }

            _backgroundColor = bgColor;
            _bgAlpha = alpha;
            _rectAlpha = alpha;

            _font = font;
            _fontColor = fontColor;

            _options = new List<MenuItem>();
        }

        #endregion Constructors

        #region MenuBuilder

        /// <summary>
        /// Removes all items only. The neighbour map and selected item stay as they are until
        /// Initialize rebuilds them.
        /// </summary>
        public void Clear()
        {
            _options.Clear();
        }

        /// <summary>
        /// Neighbours of one item for each direction. A field stays null when no selectable item
        /// lies that way.
        /// </summary>
        public class Direction
        {
            public MenuItem Left;
            public MenuItem Right;

            public MenuItem Up;
            public MenuItem Down;
        }

        /// <summary>
        /// Built by Initialize. Its keys are only the items whose CanBeSelected is true, and Update
        /// looks up the current selection in it.
        /// </summary>
        private Dictionary<MenuItem, Direction> _menuMapping;

        /// <summary>
        /// Item that navigation moves from. Initialize takes it from the items flagged Selected,
        /// and Update keeps exactly one item flagged after each move.
        /// </summary>
        private MenuItem _selectedOption;

        /// <summary>
        /// Appends to m itself and returns that same instance, so "menu += item" grows the menu in
        /// place. Items added after Initialize are not positioned or mapped until Initialize runs
        /// again.
        /// </summary>
        public static Menu operator +(Menu m, MenuItem mi)
        {
            m._options.Add(mi);

            return m;
        }

        #endregion MenuBuilder

        #region Initialization

        /// <summary>
        /// Empty only when both width and height are 0. A rectangle with just one zero side still
        /// counts as present.
        /// </summary>
        private bool MenuRectIsEmpty()
        {
            return _menuRect.Width == 0 && _menuRect.Height == 0;
        }

        /// <summary>
        /// Prepares the menu for use in four steps: the starting alpha, the selected item, the
        /// font, and the layout. Items are initialized with the font before their Area is read,
        /// because the height sums depend on it. Running it again recomputes positions and rebuilds
        /// the neighbour map from the current items.
        /// </summary>
        public void Initialize(ContentManager cm)
        {
            if (_trans != MENU_TRANSITION.NONE)
            {
                _menuAlpha = 0.0f;
            }

            if (_options.Count > 0)
            {
                // If several items are flagged Selected, the last one wins. If none is,
                // _selectedOption keeps its previous value, which is null on a fresh menu, and
                // Update then does no navigation.
                foreach (MenuItem mi in _options)
                {
                    if (mi.Selected)
                    {
                        _selectedOption = mi;
                    }
                }
            }

            // The default font must be set before the items are initialized below, since each item
            // receives _font.
            if (_font == null)
            {
                _font = Globals.Menu.FONT_VEGUR;
            }

            //Find height of all items

            float itemHeight = 0;

            foreach (MenuItem mi in _options)
            {
                mi.Initialize(_font);

                // Area.Y is treated as each item's height. Items excluded here neither count
                // toward the total nor get repositioned.
                if (mi.IncludeInHeight)
                    itemHeight += mi.Area.Y;
            }

            #region Position

            // Items are stacked top to bottom and the whole block is centred vertically. Each y is
            // the centre Y + heightSoFar − itemHeight/2. For example, with rect Y=100, Height=400
            // and three 40-high items (itemHeight 120), the items land at y = 240, 280 and 320.
            float heightSoFar = 0; //Height traversed

            foreach (MenuItem mi in _options)
            {
                if (mi.IncludeInHeight)
                {
                    float x = 1; //x position
                    float y = 1; //y position

                    // Within the rectangle, LEFT and RIGHT keep a 95-pixel margin plus half the
                    // item width from the edge, so Area.X/2 suggests Position is the item's
                    // centre. For example, with rect X=50 and Area.X=200, a LEFT item gets x = 50
                    // + 100 + 95 = 245.
                    if (!MenuRectIsEmpty())
                    {
                        switch (mi.Align)
                        {
                            case ALIGN.LEFT:
                                {
                                    x = _menuRect.X + mi.Area.X / 2f + 95;
                                    // _menuRect.Height / 2 is integer division, so an odd height
                                    // drops half a pixel.
                                    y = _menuRect.Y + _menuRect.Height / 2 + heightSoFar - itemHeight / 2f;
                                } break;

                            case ALIGN.MIDDLE:
                                {
                                    x = _menuRect.Width / 2 + _menuRect.X;
                                    y = _menuRect.Y + _menuRect.Height / 2 + heightSoFar - itemHeight / 2f;
                                } break;

                            case ALIGN.RIGHT:
                                {
                                    x = _menuRect.X + _menuRect.Width - mi.Area.X / 2f - 95;
                                    y = _menuRect.Y + _menuRect.Height / 2 + heightSoFar - itemHeight / 2f;
                                } break;
                        }

                    }
                    else
                    {
                        // Without a rectangle, the same margins and centring are applied to the
                        // viewport, with the origin at 0,0.
                        switch (mi.Align)
                        {
                            case ALIGN.LEFT:
                                {
                                    x = mi.Area.X / 2f + 95;
                                    y = _game.spriteBatch.GraphicsDevice.Viewport.Height / 2 + heightSoFar - itemHeight / 2f;
                                } break;

                            case ALIGN.MIDDLE:
                                {
                                    x = _game.spriteBatch.GraphicsDevice.Viewport.Width / 2;
                                    y = _game.spriteBatch.GraphicsDevice.Viewport.Height / 2 + heightSoFar - itemHeight / 2f;
                                } break;

                            case ALIGN.RIGHT:
                                {
                                    x = _game.spriteBatch.GraphicsDevice.Viewport.Width - mi.Area.X / 2f - 95;
                                    y = _game.spriteBatch.GraphicsDevice.Viewport.Height / 2 + heightSoFar - itemHeight / 2f;
                                } break;
                        }
                    }

                    // Advanced after computing y, so each item's y uses the heights of the items
                    // before it only.
                    heightSoFar += mi.Area.Y;

                    Vector2 pos = new Vector2(x, y);

                    mi.Position = pos;
                }
            }

            #endregion Position


            #region MenuMapping

            // For every selectable item, picks one selectable neighbour per direction using
            // MappingPosition, not the on-screen Position. Comparisons are strict, so an item
            // sharing the same X is never left or right of m, and one sharing the same Y is never
            // above or below it.
            _menuMapping = new Dictionary<MenuItem, Direction>();

            foreach (MenuItem m in _options)
            {
                if (m.CanBeSelected)
                {
                    _menuMapping.Add(m, new Direction());

                    List<MenuItem> left = new List<MenuItem>();
                    List<MenuItem> right = new List<MenuItem>();

                    List<MenuItem> up = new List<MenuItem>();
                    List<MenuItem> down = new List<MenuItem>();

                    MenuItem closestLeft = null;
                    MenuItem closestRight = null;
                    MenuItem closestDown = null;
                    MenuItem closestUp = null;

                    foreach (MenuItem candidate in _options)
                    {
                        if (m != candidate)
                        {
                            if (candidate.CanBeSelected)
                            {
                                if (candidate.MappingPosition.X < m.MappingPosition.X)
                                {
                                    left.Add(candidate);
                                }
                                if (candidate.MappingPosition.X > m.MappingPosition.X)
                                {
                                    right.Add(candidate);
                                }

                                if (candidate.MappingPosition.Y < m.MappingPosition.Y)
                                {
                                    up.Add(candidate);
                                }
                                if (candidate.MappingPosition.Y > m.MappingPosition.Y)
                                {
                                    down.Add(candidate);
                                }
                            }
                        }
                    }

                    // Chooses among the items to the left. First it keeps those with the smallest
                    // vertical offset from m, then takes the horizontally nearest of them; ties
                    // keep the earliest in list order because the comparison is strict. For
                    // example, from (2,1) with left items (0,1), (1,1) and (1,0), the smallest
                    // |dY| is 0, which leaves (0,1) and (1,1), and (1,1) wins.
                    if (left.Count > 0)
                    {
                        float closestLeftY = left.Min(MenuItem => Math.Abs(m.MappingPosition.Y - MenuItem.MappingPosition.Y));

                        List<MenuItem> possibleClosestLeft = new List<MenuItem>();
                      
                        foreach (MenuItem l in left)
                        {
                            if (Math.Abs(m.MappingPosition.Y - l.MappingPosition.Y) <= closestLeftY)
                            {
                                possibleClosestLeft.Add(l);
                            }
                        }

                        closestLeft = possibleClosestLeft.Aggregate(possibleClosestLeft[0],
                        (Best, Candidate) =>
                        Math.Abs(m.MappingPosition.X - Candidate.MappingPosition.X) < Math.Abs(m.MappingPosition.X - Best.MappingPosition.X) ? Candidate : Best);
                    }

                    // Same choice as for left, with the axes swapped. Items above are filtered to
                    // the smallest horizontal offset, then the vertically nearest is taken.
                    if (up.Count > 0)
                    {
                        float closestUpX = up.Min(MenuItem => Math.Abs(m.MappingPosition.X - MenuItem.MappingPosition.X));

                        List<MenuItem> possibleClosestUp = new List<MenuItem>();

                        foreach (MenuItem u in up)
                        {
                            if (Math.Abs(m.MappingPosition.X - u.MappingPosition.X) <= closestUpX)
                            {
                                possibleClosestUp.Add(u);
                            }
                        }

                        closestUp = possibleClosestUp.Aggregate(possibleClosestUp[0],
                        (Best, Candidate) =>
                        Math.Abs(m.MappingPosition.Y - Candidate.MappingPosition.Y) < Math.Abs(m.MappingPosition.Y - Best.MappingPosition.Y) ? Candidate : Best);
                    }

                    // Mirror of the left case, for items with a larger X.
                    if (right.Count > 0)
                    {
                        float closestRightY = right.Min(MenuItem => Math.Abs(m.MappingPosition.Y - MenuItem.MappingPosition.Y));

                        List<MenuItem> possibleClosestRight = new List<MenuItem>();

                        foreach (MenuItem l in right)
                        {
                            if (Math.Abs(m.MappingPosition.Y - l.MappingPosition.Y) <= closestRightY)
                            {
                                possibleClosestRight.Add(l);
                            }
                        }

                        closestRight = possibleClosestRight.Aggregate(possibleClosestRight[0],
                        (Best, Candidate) =>
                        Math.Abs(m.MappingPosition.X - Candidate.MappingPosition.X) < Math.Abs(m.MappingPosition.X - Best.MappingPosition.X) ? Candidate : Best);
                    }

                    // Mirror of the up case, for items with a larger Y.
                    if (down.Count > 0)
                    {
                        float closestDownX = down.Min(MenuItem => Math.Abs(m.MappingPosition.X - MenuItem.MappingPosition.X));

                        List<MenuItem> possibleClosestDown = new List<MenuItem>();

                        foreach (MenuItem u in down)
                        {
                            if (Math.Abs(m.MappingPosition.X - u.MappingPosition.X) <= closestDownX)
                            {
                                possibleClosestDown.Add(u);
                            }
                        }

                        closestDown = possibleClosestDown.Aggregate(possibleClosestDown[0],
                        (Best, Candidate) =>
                        Math.Abs(m.MappingPosition.Y - Candidate.MappingPosition.Y) < Math.Abs(m.MappingPosition.Y - Best.MappingPosition.Y) ? Candidate : Best);
                    }

                    // Directions with no candidate stay null, and Update then leaves the selection
                    // where it is for that input.
                    _menuMapping[m].Down = closestDown;
                    _menuMapping[m].Up = closestUp;
                    _menuMapping[m].Left = closestLeft;
                    _menuMapping[m].Right = closestRight;
                }
            }

            #endregion MenuMapping
        }

        #endregion Initialization

        #region Transition

        /// <summary>
        /// Raises the alpha by elapsed seconds × speed. At speed 1 a full fade takes one second;
        /// FAST (speed 2) takes 0.5 s. The alpha can overshoot past 1 for a frame and is clamped to
        /// 1 on the next call.
        /// </summary>
        private void TransitionIn(float time)
        {
            if (_menuAlpha < 1.0f)
            {
                float speed = 1;

                switch (_trans)
                {
                    case MENU_TRANSITION.FAST: { speed = 2; } break;
                    case MENU_TRANSITION.ULTRAFAST: { speed = 3; } break;
                }

                _menuAlpha += time * speed;
            }
            else
            {
                _menuAlpha = 1.0f;
            }
        }

        /// <summary>
        /// Lowers the alpha the same way. It can dip below 0 for a frame, which Update's "&lt;= 0"
        /// check still treats as finished.
        /// </summary>
        private void TransitionOut(float time)
        {
            if (_menuAlpha > 0.0f)
            {
                float speed = 1;

                switch (_trans)
                {
                    case MENU_TRANSITION.FAST: { speed = 2; } break;
                    case MENU_TRANSITION.ULTRAFAST: { speed = 3; } break;
                }


                _menuAlpha -= time * speed;
            }
            else
            {
                _menuAlpha = 0;
            }
        }

        /// <summary>
        /// Only marks the switch. The active menu changes later, in Update, once the fade-out ends.
        /// Without a transition that happens on the next Update.
        /// </summary>
        public void GoToNext(Menu menu)
        {
            _nextMenu = menu;
            _transitioningOut = true;
        }

        #endregion Transition

        /// <summary>
        /// Resets every item and cancels a pending fade-out. _menuAlpha is left as it is, and for a
        /// transitioning menu the fade-in in Update raises it again.
        /// </summary>
        public void Reset()
        {
            foreach (MenuItem mi in _options)
            {
                mi.Reset();
            }

            _transitioningOut = false;
        }

        /// <summary>
        /// Runs once per frame. The fade runs first; a completed fade-out or the pause-exit keys
        /// hand control elsewhere and return before any navigation. Otherwise Timer items tick and
        /// the selection may move.
        /// </summary>
        public void Update(GameTime t, GamePadState gp, KeyboardState kb, MouseState ms)
        {
            //Transition-In
            if (_trans != MENU_TRANSITION.NONE && (!_transitioningOut))
            {
                // Also runs every frame after the menu is fully visible; TransitionIn then just
                // holds the alpha at 1.
                TransitionIn((float)t.ElapsedGameTime.TotalSeconds);
            }

            //Transition-Out
            if (_transitioningOut)
            {
                if (_trans != MENU_TRANSITION.NONE)
                {
                    TransitionOut((float)t.ElapsedGameTime.TotalSeconds);
                }
                else
                {
                    _menuAlpha = 0;
                }

                // The active menu is swapped to _nextMenu and this update stops, so no input is
                // handled by a menu that is leaving.
                if (_menuAlpha <= 0)
                {
                    _game.GameMenuSystem.ActiveMenu = _nextMenu;
                    return;
                }
            }

            #region Menu Exit

            // If on Pause Screen, the Exit Command is reserved ESC or F10
            if (Globals.Menu.GAMESTATE_HANDLE.Value == GAMESTATE.PAUSED)
            {
                // The state comparison makes this fire only on a frame where the keyboard or
                // gamepad state differs from the previous frame. Holding the key does not
                // retrigger it.
                if (kb.IsKeyDown(Keys.Escape) || kb.IsKeyDown(Keys.F10))
                {
                    if (kb != _game.PrevKbState || gp != _game.PrevGpState)
                    {
                        Globals.Menu.PREV_GAMESTATE = Globals.Menu.GAMESTATE_HANDLE;
                        // Clears the active menu so the game resumes. The previous handle is saved
                        // first.
                        Globals.Menu.GAMESTATE_HANDLE.Value = GAMESTATE.ALIVE;
                        _game.GameMenuSystem.ActiveMenu = null;
                        return;
                    }
                }
            }

            #endregion Menu Exit

            #region Items

            // Timer items update every frame regardless of which item is selected, including
            // during the fade-in.
            foreach (MenuItem mi in _options)
            {
                if (mi is Timer)
                {
                    ((Timer)mi).Update(t, gp, kb, ms);
                }
            }

            #endregion Items

            #region Menu Navigation

            if (_options.Count > 0 && _selectedOption != null)
            {
                // The selected item handles the input first. Navigation only runs when Action
                // returns false, meaning the item did not consume the input.
                if (!_selectedOption.Action(gp, kb, ms))
                {
                    MenuItem prev = _selectedOption;

                    // All flags are cleared, and only the final selection is flagged again below,
                    // so exactly one item ends up Selected.
                    foreach (MenuItem mi in _options)
                    {
                        mi.Selected = false;
                    }

                    // Gamepad input needs a press edge on each button (down now, up last frame).
                    // Down takes priority over Up. The vertical and horizontal checks are
                    // independent, so both can move the selection in one frame.
                    if ((gp.IsButtonDown(Buttons.DPadDown) && !_game.PrevGpState.IsButtonDown(Buttons.DPadDown)) ||
                        (gp.IsButtonDown(Buttons.LeftThumbstickDown) && !_game.PrevGpState.IsButtonDown(Buttons.LeftThumbstickDown)))
                    {
                        // _menuMapping has keys only for selectable items, so the selection is
                        // expected to be one of them.
                        if (_menuMapping[_selectedOption].Down != null)
                        {
                            _selectedOption = _menuMapping[_selectedOption].Down;
                        }
                    }
                    else
                    {
                        if ((gp.IsButtonDown(Buttons.DPadUp) && !_game.PrevGpState.IsButtonDown(Buttons.DPadUp)) ||
                            (gp.IsButtonDown(Buttons.LeftThumbstickUp) && !_game.PrevGpState.IsButtonDown(Buttons.LeftThumbstickUp)))
                        {
                            if (_menuMapping[_selectedOption].Up != null)
                            {
                                _selectedOption = _menuMapping[_selectedOption].Up;
                            }
                        }
                    }

                    if ((gp.IsButtonDown(Buttons.DPadLeft) && !_game.PrevGpState.IsButtonDown(Buttons.DPadLeft)) ||
                        (gp.IsButtonDown(Buttons.LeftThumbstickLeft) && !_game.PrevGpState.IsButtonDown(Buttons.LeftThumbstickLeft)))
                    {
                        // On a Slider, left/right changes its value and saves it instead of moving
                        // the selection.
                        if (_selectedOption is Slider)
                        {
                            ((Slider)_selectedOption).SlideLeft();
                            ((Slider)_selectedOption).SaveDataAction();
                        }
                        else
                        {
                            if (_menuMapping[_selectedOption].Left != null)
                            {
                                _selectedOption = _menuMapping[_selectedOption].Left;
                            }
                        }
                    }
                    else
                    {
                        if ((gp.IsButtonDown(Buttons.DPadRight) && !_game.PrevGpState.IsButtonDown(Buttons.DPadRight)) ||
                            (gp.IsButtonDown(Buttons.LeftThumbstickRight) && !_game.PrevGpState.IsButtonDown(Buttons.LeftThumbstickRight)))
                        {
                            if (_selectedOption is Slider)
                            {
                                ((Slider)_selectedOption).SlideRight();
                                ((Slider)_selectedOption).SaveDataAction();
                            }
                            else
                            {
                                if (_menuMapping[_selectedOption].Right != null)
                                {
                                    _selectedOption = _menuMapping[_selectedOption].Right;
                                }
                            }
                        }
                    }

                    // Keyboard moves are tested after the gamepad ones, so both can apply in the
                    // same frame. Only one arrow key counts, in the order Down, Up, Left, Right.
                    // The edge test compares the whole keyboard state, so any change in keys while
                    // an arrow is held also counts as a press.
                    if (kb.IsKeyDown(Keys.Down) && kb != _game.PrevKbState)
                    {
                        if (_menuMapping[_selectedOption].Down != null)
                        {
                            _selectedOption = _menuMapping[_selectedOption].Down;
                        }
                    }
                    else
                    {
                        if (kb.IsKeyDown(Keys.Up) && kb != _game.PrevKbState)
                        {
                            if (_menuMapping[_selectedOption].Up != null)
                            {
                                _selectedOption = _menuMapping[_selectedOption].Up;
                            }
                        }
                        else
                        {
                            if (kb.IsKeyDown(Keys.Left) && kb != _game.PrevKbState)
                            {
                                if (_selectedOption is Slider)
                                {
                                    ((Slider)_selectedOption).SlideLeft();
                                    ((Slider)_selectedOption).SaveDataAction();
                                }
                                else
                                {
                                    if (_menuMapping[_selectedOption].Left != null)
                                    {
                                        _selectedOption = _menuMapping[_selectedOption].Left;
                                    }
                                }
                            }
                            else
                            {
                                if (kb.IsKeyDown(Keys.Right) && kb != _game.PrevKbState)
                                {
                                    if (_selectedOption is Slider)
                                    {
                                        ((Slider)_selectedOption).SlideRight();
                                        ((Slider)_selectedOption).SaveDataAction();
                                    }
                                    else
                                    {
                                        if (_menuMapping[_selectedOption].Right != null)
                                        {
                                            _selectedOption = _menuMapping[_selectedOption].Right;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    _selectedOption.Selected = true;

                    // The click sound plays only when the selection actually changed, not when a
                    // move had no neighbour or only a Slider moved.
                    if (prev != _selectedOption)
                    {
                        _game.AudioManager.PlaySound("menu_click");
                    }
                }
            }

            #endregion Menu Navigation
        }

        /// <summary>
        /// Draws in back-to-front order: image, rectangle, items. Everything is faded by
        /// _menuAlpha.
        /// </summary>
        public void Draw(SpriteBatch sb)
        {
            if (_backgroundTex != null)
            {
                if (_backgroundTex.Texture != null)
                    sb.Draw(_backgroundTex.Texture, Vector2.Zero, Color.White * _menuAlpha);
            }

            if (!MenuRectIsEmpty())
            {
                // The 1x1 texture is created once. Its colour is rewritten on every Draw, so a
                // changed BackgroundColor shows up on the next frame.
                if (_rectTex == null)
                    _rectTex = new Texture2D(sb.GraphicsDevice, 1, 1);
                _rectTex.SetData(new[] { _backgroundColor });

                // The final opacity is the rectangle alpha times the fade alpha. For example, 0.5
                // × 0.4 = 0.2 during a fade.
                sb.Draw(_rectTex, _menuRect, Color.White * _rectAlpha * _menuAlpha);
            }

            foreach (MenuItem mi in _options)
            {
                // Each item is drawn at the Position set by Initialize and receives the fade alpha
                // to apply itself.
                mi.Draw(sb, mi.Position, _menuAlpha);
            }
        }
    }
}
