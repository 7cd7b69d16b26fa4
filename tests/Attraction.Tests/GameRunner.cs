using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Artemis;
using Attraction;
using AttractionLibrary;
using AttractionLibrary.Components;
using AttractionLibrary.Editor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
    /// Starts Game1 in the test's output folder, hands constructed input to its menus,
    /// holds keys of the keyboard and buttons of the mouse, and runs its frames.
    /// </summary>
    public static class GameRunner
    {
        /// <summary>Starts the game in the given folder (by default the output folder, which holds Content/).</summary>
        public static Game1 Start(string folder = null)
        {
            // The game looks for Content/ under the working directory, so this must be set before
            // Game1 is constructed.
            Directory.SetCurrentDirectory(folder ?? AppContext.BaseDirectory);
            // A game's globals outlive it: the next game starts from a clean slate.
            Globals.Levels.CURRENT_LEVEL_BG = null;
            Globals.Levels.CURRENT_LEVEL = string.Empty;
            Globals.Player.KILLED = false;
            Globals.Levels.CURRENT_LEVEL_DEATH_COUNT = 0;
            Globals.Controls.IGNORE_INPUT = false;
            // Sound must be restarted before the new game is built, because disposing the previous
            // game shut the sound system down.
            RestartAudio();
            // Static render states of the library stay bound to the device of the game that drew first.
            FieldInfo device = typeof(GraphicsResource).GetField("graphicsDevice", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (Type type in typeof(Globals).Assembly.GetTypes())
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                {
                    if (typeof(GraphicsResource).IsAssignableFrom(field.FieldType) && !type.ContainsGenericParameters)
                    {
                        device.SetValue(field.GetValue(null), null);
                    }
                }
            }
            Game1 game = new Game1();
            // One frame runs right away, so the game the caller receives has already run a frame.
            Frame(game);
            return game;
        }

        /// <summary>A game shuts the sound system down when it is disposed: let the next one start it.</summary>
        public static void RestartAudio()
        {
            FieldInfo state = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            state.SetValue(null, Enum.ToObject(state.FieldType, 0));
        }

        /// <summary>Presses and releases keys in the active menu.</summary>
        public static void Press(Game1 game, params Keys[] keys)
        {
            // A menu sees a key press only when the key is down now and up in PrevKbState. So the
            // first update is a fresh press, the second is the release, and the last line leaves
            // no key held.
            game.PrevKbState = new KeyboardState();
            Update(game, new KeyboardState(keys), 0.01);
            game.PrevKbState = new KeyboardState(keys);
            Update(game, new KeyboardState(), 0.01);
            game.PrevKbState = new KeyboardState();
        }

        /// <summary>Lets the menus run for the given seconds without input.</summary>
        public static void Idle(Game1 game, double seconds)
        {
            // Time advances in steps of 0.25 s, rounded up. One second gives four updates (t = 0,
            // 0.25, 0.5, 0.75), and 0.3 s gives two.
            for (double t = 0; t < seconds; t += 0.25)
            {
                Update(game, new KeyboardState(), 0.25);
            }
        }

        private static void Update(Game1 game, KeyboardState keyboard, double seconds)
        {
            // Only the elapsed time matters to the menus here. The pad and mouse are always at
            // rest.
            GameTime time = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
            game.GameMenuSystem.Update(time, new GamePadState(), keyboard, new MouseState());
        }

        /// <summary>From the title screen through the splash screens to the main menu.</summary>
        public static void GoToMainMenu(Game1 game)
        {
            // Four Enter presses, each followed by one idle second. If the number of screens
            // before the main menu changes, the assertion below fails.
            for (int i = 0; i < 4; i++)
            {
                Press(game, Keys.Enter);
                Idle(game, 1);
            }
            Assert.Same(game.GameMenuSystem._mainMenu, game.GameMenuSystem.ActiveMenu);
        }

        /// <summary>
        /// Runs the graphics work that other threads have queued for this thread. It is looked up
        /// once, through MonoGame's internal Threading class.
        /// </summary>
        private static readonly MethodInfo _runUIThreadWork = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
            .GetMethod("Run", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// One pass of MonoGame's run loop: window and input events, a frame of the game,
        /// and the graphics work that other threads (the level loader) hand to this one.
        /// </summary>
        public static void Frame(Game1 game)
        {
            // Only the SDL platform has SdlRunLoop. Window and input events are pumped first, so
            // the frame sees them, and queued graphics work runs after the frame.
            object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
            platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(platform, null);
            game.RunOneFrame();
            _runUIThreadWork.Invoke(null, null);
        }

        public static void Frames(Game1 game, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame(game);
            }
        }

        /// <summary>Runs frames of the game until the condition holds.</summary>
        public static void RunUntil(Game1 game, Func<bool> condition, int maxFrames = 600)
        {
            // The cap keeps a test from hanging. Once the cap is reached, the final assertion
            // fails the test.
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                Frame(game);
            }
            Assert.True(condition());
        }

        public static bool InLevel()
        {
            return Globals.Menu.GAMESTATE_HANDLE.Value == GAMESTATE.LEVEL;
        }

        /// <summary>Starts a level as the command line does, and waits until it runs.</summary>
        public static void PlayLevel(Game1 game, string level)
        {
            // The game picks the level up from the global on a frame. The wait ends only when the
            // level state is set and no menu is open.
            Globals.Levels.CURRENT_LEVEL = level;
            Frame(game);
            RunUntil(game, () => InLevel() && game.GameMenuSystem.ActiveMenu == null);
        }

        /// <summary>The keyboard's keys held down, as the game reads them, until the next call.</summary>
        public static void Hold(params Keys[] keys)
        {
            // This replaces MonoGame's internal key list, so the keys stay down across frames.
            // Calling Hold() with no keys releases them all.
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new List<Keys>(keys) });
        }

        /// <summary>Presses (down) or releases a mouse button (1 left, 3 right) on the display.</summary>
        public static void MouseButton(Game1 game, int button, bool down)
        {
            // Sends a real pointer event to the X display through xdotool, after moving the
            // pointer to (640, 200). WaitForExit makes sure the event exists before the two frames
            // that read it.
            Process.Start("xdotool", "mousemove 640 200 " + (down ? "mousedown " : "mouseup ") + button).WaitForExit();
            Frames(game, 2);
        }

        public static Entity Player
        {
            get { return Globals.Entities.PLAYER; }
        }

        public static Vector2 PlayerPosition
        {
            get { return Player.GetComponent<PhysicsComponent>().Position; }
        }

        /// <summary>Puts the player at a place of the level, at rest.</summary>
        public static void MovePlayer(float x, float y)
        {
            Player.GetComponent<PlayerInputComponent>().UpdateLocation(new Vector2(x, y));
        }

        public static Entity Tagged(string tag)
        {
            return ComponentSerializer.EntityWorld.TagManager.GetEntity(tag);
        }

        /// <summary>The texts of a menu's items.</summary>
        public static List<string> Items(Menu menu)
        {
            return ItemsOf(menu).Select(item => item.Text).ToList();
        }

        public static List<MenuItem> ItemsOf(Menu menu)
        {
            // Reads the menu's private _options. The result is a copy, so changing it leaves the
            // menu untouched.
            FieldInfo options = typeof(Menu).GetField("_options", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((IEnumerable<MenuItem>)options.GetValue(menu)).ToList();
        }
    }
}
