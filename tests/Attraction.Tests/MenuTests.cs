/*
 * Drives a running Game1 through its menus with scripted key presses and idle time, then checks
 * which menu is active and what its items read. Each test starts its own game through GameRunner
 * and disposes it at the end. Menus are compared by reference, as with the _mainMenu field, and by
 * item text, read through GameRunner.Items and ItemsOf. The tests also read and change global
 * values reached through Globals.Levels, such as the save data and the level manager, which
 * outlive a single game.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using Attraction;
using AttractionLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Attraction.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, so games started here and in the save
    /// tests cannot change the shared global state at the same time.
    /// </summary>
    [Collection("Game")]
    public class MenuTests
    {
        [Fact]
        public void TitleScreenLeadsThroughTheSplashScreensToTheMainMenu()
        {
            using (Game1 game = GameRunner.Start())
            {
                MenuSystem menus = game.GameMenuSystem;
                // The first active menu is the title screen, recognised by its "Press Enter" item.
                Assert.Contains("Press Enter", GameRunner.Items(menus.ActiveMenu));

                GameRunner.Press(game, Keys.Enter);
                GameRunner.Idle(game, 1);
                Menu logo = menus.ActiveMenu;
                // After one idle second the logo splash is active, and both of its items are empty
                // strings.
                Assert.Equal(new[] { "", "" }, GameRunner.Items(logo));

                // Waiting 4.5 more seconds, with no key pressed, moves on to the next splash
                // screen.
                GameRunner.Idle(game, 4.5);
                Menu tech = menus.ActiveMenu;
                Assert.NotSame(logo, tech);

                GameRunner.Press(game, Keys.Enter);
                GameRunner.Idle(game, 0.5);
                Assert.NotSame(tech, menus.ActiveMenu);

                GameRunner.Press(game, Keys.Enter);
                GameRunner.Idle(game, 0.5);
                // Two Enter presses after the logo splash reach the main menu, checked by
                // reference against _mainMenu.
                Assert.Same(menus._mainMenu, menus.ActiveMenu);
                Assert.Equal(new[] { "New Game", "Level Select", "Options", "Exit" }, GameRunner.Items(menus._mainMenu));

                // Enter held on Options while another key goes down is no new press.
                GameRunner.Press(game, Keys.Down);
                // Two Down presses move the focus from New Game to Options, the third item.
                GameRunner.Press(game, Keys.Down);
                // With PrevKbState set to Enter down, the next Update sees Enter as already held,
                // and Space is the only key newly down.
                game.PrevKbState = new KeyboardState(Keys.Enter);
                // Update is called directly with an empty GameTime. If Enter counted as a new
                // press here, Options would open and the assertion below would fail.
                menus.Update(new GameTime(), new GamePadState(), new KeyboardState(Keys.Enter, Keys.Space), new MouseState());
                GameRunner.Idle(game, 1);
                Assert.Same(menus._mainMenu, menus.ActiveMenu);
            }
        }

        [Fact]
        public void OptionsSlidersSetTheVolumesAndGenderAndOkReturnsToTheMainMenu()
        {
            using (Game1 game = GameRunner.Start())
            {
                GameRunner.GoToMainMenu(game);
                MenuSystem menus = game.GameMenuSystem;
                GameRunner.Press(game, Keys.Down);
                GameRunner.Press(game, Keys.Down);
                // Down, Down, Enter opens Options, the third main menu item; its menu carries an
                // "OPTIONS" item.
                GameRunner.Press(game, Keys.Enter);
                GameRunner.Idle(game, 1);
                Assert.Contains("OPTIONS", GameRunner.Items(menus.ActiveMenu));

                // The music slider has the focus first. One Left step lowers the volume by 0.1,
                // compared to three decimal places to absorb float rounding.
                float music = game.AudioManager.MusicVolume;
                GameRunner.Press(game, Keys.Left);
                Assert.Equal(music - 0.1f, game.AudioManager.MusicVolume, 3);

                float effects = game.AudioManager.SoundVolume;
                // Down moves the focus to the sound effects slider, and one Right step raises that
                // volume by 0.1.
                GameRunner.Press(game, Keys.Down);
                GameRunner.Press(game, Keys.Right);
                Assert.Equal(effects + 0.1f, game.AudioManager.SoundVolume, 3);

                // The third slider changes the gender value held in the save data rather than a
                // volume in the AudioManager.
                float gender = Globals.Levels.SAVE_GAME_DATA.Value.Gender;
                GameRunner.Press(game, Keys.Down);
                GameRunner.Press(game, Keys.Left);
                Assert.Equal(gender - 0.1f, Globals.Levels.SAVE_GAME_DATA.Value.Gender, 3);
                // Stepped to either end, a slider stops at 1 and at 0.
                for (int i = 0; i < 12; i++)
                {
                    // Twelve steps of 0.1 cover more than the whole range from 0 to 1, so each
                    // loop ends at the limit whatever the value was before it.
                    GameRunner.Press(game, Keys.Right);
                }
                Assert.Equal(1f, Globals.Levels.SAVE_GAME_DATA.Value.Gender);
                for (int i = 0; i < 12; i++)
                {
                    GameRunner.Press(game, Keys.Left);
                }
                Assert.Equal(0f, Globals.Levels.SAVE_GAME_DATA.Value.Gender);

                // Drawing the menu's rectangle again makes no new texture.
                FieldInfo resources = typeof(GraphicsDevice).GetField("_resources", BindingFlags.NonPublic | BindingFlags.Instance);
                // The device's private _resources list, read by reflection, counts the graphics
                // resources it holds before and after drawing.
                int count = ((IList)resources.GetValue(game.GraphicsDevice)).Count;
                for (int i = 0; i < 3; i++)
                {
                    game.spriteBatch.Begin();
                    menus.ActiveMenu.Draw(game.spriteBatch);
                    game.spriteBatch.End();
                }
                // At most one new resource is allowed over three draws: a rectangle texture made
                // once and kept passes, while one made on every draw would add three and fail.
                Assert.InRange(((IList)resources.GetValue(game.GraphicsDevice)).Count, 0, count + 1);

                // Down moves past the gender slider to OK, and Enter returns to the main menu.
                GameRunner.Press(game, Keys.Down);
                GameRunner.Press(game, Keys.Enter);
                GameRunner.Idle(game, 1);
                Assert.Same(menus._mainMenu, menus.ActiveMenu);
                // Coming back, the main menu fades in again and is drawn.
                GameRunner.Idle(game, 1.5);
                // After 1.5 more seconds, _menuAlpha has reached exactly 1, so the fade-in has
                // finished.
                Assert.Equal(1f, (float)typeof(Menu).GetField("_menuAlpha", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menus._mainMenu));
            }
        }

        [Fact]
        public void LevelSelectLocksZonesUntilTheirFirstLevelIsDoneAndStartsALevel()
        {
            using (Game1 game = GameRunner.Start())
            {
                GameRunner.GoToMainMenu(game);
                MenuSystem menus = game.GameMenuSystem;
                // Down and Enter open Level Select, the second main menu item.
                GameRunner.Press(game, Keys.Down);
                GameRunner.Press(game, Keys.Enter);
                GameRunner.Idle(game, 1);

                var zones = GameRunner.ItemsOf(menus.ActiveMenu);
                // A heading and a Main Menu item come before the three zones, so zones[2] is the
                // first zone.
                Assert.Equal(new[] { "ZONE SELECT", "Main Menu", "Rhapsody in Blue", "Golden Age", "Lost Generation" }, zones.Select(item => item.Text));
                // A gray font marks a locked zone; before any level is finished, only the first
                // zone is open.
                Assert.NotEqual(Color.Gray, zones[2].FontColor);
                Assert.Equal(Color.Gray, zones[3].FontColor);
                Assert.Equal(Color.Gray, zones[4].FontColor);

                // Finishing zone_2_01 unlocks zone 2: the time is recorded when the next level loads.
                Globals.Levels.LEVEL_MANAGER.Value.LevelName = "zone_3_01";
                // These three values set up a 12-second run of the named level for LoadLevel to
                // record as it switches levels.
                Globals.Levels.START_TIMING = true;
                game.LevelTime = 12f;
                game.LoadLevel("zone_3_01", null);
                // The game is stepped until a level is playing, so the load and its timing have
                // been carried out.
                GameRunner.RunUntil(game, () => GameRunner.InLevel());
                // Quitting straight to the main menu, then Down and Enter, reopens Level Select
                // with its zone items built again.
                MenuDelegates.QuitToMainMenu(game, menus, menus._mainMenu);
                GameRunner.Press(game, Keys.Down);
                GameRunner.Press(game, Keys.Enter);
                GameRunner.Idle(game, 1);
                zones = GameRunner.ItemsOf(menus.ActiveMenu);
                // The second zone is now open, while the third is still locked.
                Assert.NotEqual(Color.Gray, zones[3].FontColor);
                Assert.Equal(Color.Gray, zones[4].FontColor);

                GameRunner.Press(game, Keys.Enter);
                GameRunner.Idle(game, 1);
                // Enter on a zone opens its level list, which includes a "Level 1" item.
                Assert.Contains("Level 1", GameRunner.Items(menus.ActiveMenu));
                GameRunner.Press(game, Keys.Enter);
                // The level counts as started once the game is in a level and no menu is active.
                GameRunner.RunUntil(game, () => GameRunner.InLevel() && menus.ActiveMenu == null);
                Assert.Equal("zone_1_01", Globals.Levels.LEVEL_MANAGER.Value.LevelName);
            }
        }

        [Fact]
        public void ExitOnTheMainMenuClosesTheGame()
        {
            using (Game1 game = GameRunner.Start())
            {
                bool exiting = false;
                // The Exiting event sets the flag that RunUntil waits for; the 5 passed to
                // RunUntil bounds that wait.
                game.Exiting += (sender, args) => exiting = true;
                GameRunner.GoToMainMenu(game);
                for (int i = 0; i < 3; i++)
                {
                    // Three Down presses reach Exit, the fourth item when no Buy Now item is
                    // shown.
                    GameRunner.Press(game, Keys.Down);
                }
                GameRunner.Press(game, Keys.Enter);
                GameRunner.RunUntil(game, () => exiting, 5);
            }
        }
    }
}
