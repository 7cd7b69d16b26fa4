/*
 * Static actions that menu items invoke to change menus, start or leave levels, save or load
 * through the storage selector, and set options. They work on the Game1 instance's menu system and
 * on shared global settings. Each navigation step records ActiveMenu into PreviousMenu before
 * moving on, so a later back action can return there. START_TIMING is set to true when a level
 * starts and to false when a menu is shown.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Artemis;
using AttractionLibrary;
using Microsoft.Xna.Framework.Storage;

namespace Attraction
{
    public static class MenuDelegates
    {
        public static void SaveInputChoice(INPUTDEVICE i) { Globals.Player.INPUT_DEVICE = i; }
        /// <summary>
        /// Sets GameLoadRequested even when a storage device is already held; the selector only
        /// opens when game.device is null. The asynchronous result is kept in game.result.
        /// </summary>
        public static void ShowSelector(Game1 game)
        {
            // The GameLoadRequested flag stops a second selector from opening while a request is
            // pending, and a visible Guide also blocks it.
            if (!Guide.IsVisible && !game.GameLoadRequested)
            {
                game.GameLoadRequested = true;
                if (game.device == null)
                {
                    game.result = StorageDevice.BeginShowSelector((PlayerIndex)Globals.Player.CONTROLLER, null, null);
                }
            }
        }
        /// <summary>
        /// Stores the current menu as the previous one before moving on, then loads the named level
        /// and starts the level timer.
        /// </summary>
        public static void LoadLevel(Game1 game, string level, Menu menu = null)
        {
            game.GameMenuSystem.PreviousMenu = game.GameMenuSystem.ActiveMenu;
            game.GameMenuSystem.ActiveMenu.GoToNext(menu);
            game.LoadLevel(level, menu);
            Globals.Levels.START_TIMING = true;
        }
        public static void LoadNextLevel(Game1 game, Menu menu)
        {
            game.GameMenuSystem.PreviousMenu = game.GameMenuSystem.ActiveMenu;
            game.GameMenuSystem.ActiveMenu.GoToNext(menu);
            Globals.Levels.LEVEL_MANAGER.Value.LoadNextLevel();
            Globals.Levels.START_TIMING = true;
        }
        /// <summary>
        /// A null menu plays no sound but is still passed to GoToNext.
        /// </summary>
        public static void LoadMenu(Game1 game, Menu menu)
        {
            if (menu != null)
            {
                if (menu.PlaySwoosh)
                {
                    game.AudioManager.PlaySound("go_to_new_menu");
                }
            }
            game.GameMenuSystem.PreviousMenu = game.GameMenuSystem.ActiveMenu;
            game.GameMenuSystem.ActiveMenu.GoToNext(menu);
            Globals.Levels.START_TIMING = false;
        }
        /// <summary>
        /// Does nothing when there is no previous menu. Once the transition happens, PreviousMenu
        /// is set to whatever ActiveMenu holds after GoToNext returns.
        /// </summary>
        public static void LoadPreviousMenu(Game1 game)
        {
            if (game.GameMenuSystem.PreviousMenu != null)
            {
                if (game.GameMenuSystem.PreviousMenu.PlaySwoosh)
                {
                    game.AudioManager.PlaySound("go_to_new_menu");
                }
                game.GameMenuSystem.ActiveMenu.GoToNext(game.GameMenuSystem.PreviousMenu);
                game.GameMenuSystem.PreviousMenu = game.GameMenuSystem.ActiveMenu;
                Globals.Levels.START_TIMING = false;
            }
        }
        public static void SetIgnoreInput(bool ignore)
        {
            Globals.Controls.IGNORE_INPUT = ignore;
        }
        public static void ResetLevelDeaths()
        {
            Globals.Levels.CURRENT_LEVEL_DEATH_COUNT = 0;
        }
        /// <summary>
        /// Unlike ShowSelector, this opens the selector whether or not a device is already held.
        /// </summary>
        public static void LoadGame(Game1 game)
        {
            if (!Guide.IsVisible && (!game.GameLoadRequested))
            {
                game.GameLoadRequested = true;
                game.result = StorageDevice.BeginShowSelector((PlayerIndex)Globals.Player.CONTROLLER, null, null);
            }
        }
        public static void DisplayLevelInfo(Game1 game, MenuItem m, Color fontColor, string text)
        {
            m.Text = text;
            m.FontColor = fontColor;
        }
        /// <summary>
        /// Clamped to the range 0 to 1, so 1.3 becomes 1 and -0.2 becomes 0.
        /// </summary>
        public static void SaveMusicVolume(Game1 game, float volume)
        {
            game.AudioManager.MusicVolume = MathHelper.Clamp(volume, 0f, 1f);
        }
        public static void SaveFXVolume(Game1 game, float volume)
        {
            game.AudioManager.SoundVolume = MathHelper.Clamp(volume, 0f, 1f);
        }
        /// <summary>
        /// Uses its own GameSaveRequested flag, so a save request is tracked apart from a pending
        /// load request.
        /// </summary>
        public static void SaveGame(Game1 game)
        {
            if (!Guide.IsVisible && !game.GameSaveRequested)
            {
                game.GameSaveRequested = true;
                game.result = StorageDevice.BeginShowSelector((PlayerIndex)Globals.Player.CONTROLLER, null, null);
            }
        }
        /// <summary>
        /// Records the level name in the save data before the level is unloaded, while the level
        /// manager still holds it. The main menu is then rebuilt with a "Continue Game" entry.
        /// </summary>
        public static void QuitToMainMenu(Game1 game, MenuSystem ms, Menu menu)
        {
            Globals.Levels.SAVE_GAME_DATA.Value.CurrentLevel = Globals.Levels.LEVEL_MANAGER.Value.LevelName;
            ms.BuildMainMenu("Continue Game");
            // The old state is kept in PREV_GAMESTATE before it is switched to MENU.
            Globals.Menu.PREV_GAMESTATE = Globals.Menu.GAMESTATE_HANDLE;
            Globals.Menu.GAMESTATE_HANDLE = GAMESTATE.MENU;
            game.GameMenuSystem.PreviousMenu = menu;
            ms.ActiveMenu = ms._mainMenu;
            ms.ActiveMenu.Reset();
            game.UnloadLevel();
            Globals.Levels.START_TIMING = false;
            game.AudioManager.StopSong();
        }
        /// <summary>
        /// Clears the active menu and puts the game into LEVEL_INTRO, the same steps ResumeGame
        /// takes.
        /// </summary>
        public static void BackToGameFromOptions(Game1 game, MenuSystem ms)
        {
            ms.ActiveMenu = null;
            Globals.Menu.PREV_GAMESTATE = Globals.Menu.GAMESTATE_HANDLE;
            Globals.Menu.GAMESTATE_HANDLE = GAMESTATE.LEVEL_INTRO;
        }
        public static void ResumeGame(Game1 game, MenuSystem ms)
        {
            ms.ActiveMenu = null;
            Globals.Menu.PREV_GAMESTATE = Globals.Menu.GAMESTATE_HANDLE;
            Globals.Menu.GAMESTATE_HANDLE = GAMESTATE.LEVEL_INTRO;
        }
        /// <summary>
        /// Calls Game1.Exit and does no saving of its own.
        /// </summary>
        public static void ExitGame(Game1 _game1)
        {
            _game1.Exit();
        }
    }
}
