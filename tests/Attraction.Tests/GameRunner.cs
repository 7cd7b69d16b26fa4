using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Attraction;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Attraction.Tests
{
    /// <summary>
    /// The tests that start the game share one collection: one game at a time.
    /// </summary>
    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection
    {
    }

    /// <summary>
    /// Starts Game1 in the test's output folder and hands constructed input to its menus.
    /// </summary>
    public static class GameRunner
    {
        public static Game1 Start()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Game1 game = new Game1();
            game.RunOneFrame();
            return game;
        }

        /// <summary>Presses and releases keys in the active menu.</summary>
        public static void Press(Game1 game, params Keys[] keys)
        {
            game.PrevKbState = new KeyboardState();
            Update(game, new KeyboardState(keys), 0.01);
            game.PrevKbState = new KeyboardState(keys);
            Update(game, new KeyboardState(), 0.01);
            game.PrevKbState = new KeyboardState();
        }

        /// <summary>Lets the menus run for the given seconds without input.</summary>
        public static void Idle(Game1 game, double seconds)
        {
            for (double t = 0; t < seconds; t += 0.25)
            {
                Update(game, new KeyboardState(), 0.25);
            }
        }

        private static void Update(Game1 game, KeyboardState keyboard, double seconds)
        {
            GameTime time = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
            game.GameMenuSystem.Update(time, new GamePadState(), keyboard, new MouseState());
        }

        /// <summary>Runs whole frames of the game until the condition holds.</summary>
        public static void RunUntil(Game1 game, Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                game.RunOneFrame();
            }
            Assert.True(condition());
        }

        /// <summary>The texts of a menu's items.</summary>
        public static List<string> Items(Menu menu)
        {
            FieldInfo options = typeof(Menu).GetField("_options", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((IEnumerable<MenuItem>)options.GetValue(menu)).Select(item => item.Text).ToList();
        }
    }
}
