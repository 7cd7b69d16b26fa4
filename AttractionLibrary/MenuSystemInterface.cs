/*
 * A contract that a menu system must fulfil: set up, show popups and credits, reset the recap and
 * level title menus, update each frame from gamepad, keyboard and mouse state, and draw into a
 * SpriteBatch supplied by the caller.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AttractionLibrary
{
    public abstract class MenuSystemInterface
    {
        public abstract void Initialize();
        public abstract void ShowPopup(string text, string graphic);
        public abstract void ShowCredits();
        public abstract void ResetRecapMenu();
        public abstract void ResetLevelTitleMenu();
        public abstract void Update(GameTime t, GamePadState gp, KeyboardState kb, MouseState ms);
        public abstract void Draw(SpriteBatch sb);
        public abstract void MenuNeedsLoad(bool b);
    }
}
