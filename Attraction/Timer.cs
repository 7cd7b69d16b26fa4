/*
 * Menu item that counts down a number of seconds during Update and then fires its action. Once the
 * count reaches zero it is not reset, so Action runs on every later Update; a Timer of 2 calls its
 * action on each frame after about two seconds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using AttractionLibrary;

namespace Attraction
{
    class Timer : MenuItem
    {
        private Game1 _game;
        private Menu _targetMenu;
        private System.Action _action;
        private float _timer;


        public Timer(float time, System.Action d)
        {
            _timer = time;
            _action = d;
        }

        public override bool Action(GamePadState gp, KeyboardState kb, MouseState ms)
        {
            bool pressed = false;

            if (_action != null)
            {
                _action();
                pressed = true;
            }
            if (_targetMenu != null)
            {
                _game.GameMenuSystem.ActiveMenu = _targetMenu;
            }
            // Always reports true, whether or not an action is set.
            pressed = true;

            return pressed;
        }

        public override void Update(GameTime t, GamePadState gp, KeyboardState kb, MouseState ms)
        {
            if (_timer > 0)
            {
                _timer -= (float)t.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                this.Action(gp, kb, ms);
            }
        }

    }

}
