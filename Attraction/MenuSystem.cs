/*
 * Builds and runs the game's menu screens: startup splash chain, main menu, zone select, options,
 * pause, credits, end-of-level recap, level title and pop-up messages. Menus are created with
 * their items, initialized against the content manager, and shown by assigning the single
 * active-menu field. Update and Draw pass input and drawing only to that active menu, and while
 * none is active during play they watch for the pause keys. Button actions are lambdas that read
 * fields when they run, so menus rebuilt later (main, zone select, options) are the ones that
 * later actions open.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using AttractionLibrary;

namespace Attraction
{
    public partial class MenuSystem : MenuSystemInterface
    {
        /// <summary>
        /// One inner list per zone, added in Initialize; the zone-select buttons open element
        /// [zone][0] of these lists.
        /// </summary>
        List<List<Menu>> _levelSelectMenus = new List<List<Menu>>();

        Game1 _game;
        Microsoft.Xna.Framework.Content.ContentManager _contentManager;
        SpriteBatch _spriteBatch;

        /// <summary>
        /// The one menu that receives input and is drawn; null means no menu is shown and gameplay
        /// input passes through.
        /// </summary>
        Menu _activeMenu;
        public Menu ActiveMenu
        {
            get { return _activeMenu; }
            // Going through the setter resets the menu, but the methods below assign the field
            // directly and skip that reset, so Pause calls Reset itself.
            set
            {
                _activeMenu = value;
                if (_activeMenu != null)
                {
                    _activeMenu.Reset();
                }
            }
        }
        
        Menu _waitingMenu;
        public Menu WaitingMenu { get { return _waitingMenu; } set { _waitingMenu = value; } }

        bool _needsLoad;
        public bool NeedsLoad { get { return _needsLoad; } set { _needsLoad = value; } }

        Menu _previousMenu;
        public Menu PreviousMenu { get { return _previousMenu; } set { _previousMenu = value; } }

        Menu _inputDetectMenu;
        Menu _startMenu;
        Menu _logoMenu;
        Menu _techMenu;
        Menu _velverenMenu;
        /// <summary>
        /// Replaced each time BuildMainMenu runs; lambdas that load the main menu read this field
        /// when clicked, so they always reach the latest build.
        /// </summary>
        public Menu _mainMenu;
        Menu _nameSelectMenu;
        Menu _loadingScreen;

        Texture2D _creditsBG1;
        Texture2D _creditsBG2;
        Texture2D _creditsBG3;
        Menu _creditsMsg1;
        Menu _creditsMsg2;
        Menu _creditsMsg3;

        Menu _inGameMenu;

        Menu _triggerMenu;

        Menu _optionsMenu;
        Menu _zoneSelectMenu;
        Menu _recapMenu;
        Menu _levelTitleMenu;

        /// <summary>
        /// Kept across rebuilds of the options menu so the same slider objects, and their save
        /// actions, are reused.
        /// </summary>
        Slider _musicVolSlider;
        Slider _fxVolSlider;

        public MenuSystem(Game1 g, Microsoft.Xna.Framework.Content.ContentManager cm, SpriteBatch sb)
        {
            _game = g;
            _contentManager = cm;
            _spriteBatch = sb;

            Initialize();
        }

        public override void Initialize()
        {
            // A connected gamepad on the player's controller selects gamepad input; otherwise
            // keyboard and mouse, which also picks the start-prompt wording below.
            Globals.Player.INPUT_DEVICE = GamePad.GetState(Globals.Player.CONTROLLER).IsConnected ? INPUTDEVICE.GAMEPAD : INPUTDEVICE.KEYBOARD_MOUSE;

            _levelSelectMenus.Add(new List<Menu>());
            _levelSelectMenus.Add(new List<Menu>());
            _levelSelectMenus.Add(new List<Menu>());

            // The start screen is plain background color at full opacity; it shows only the
            // press-to-start prompt.
            _startMenu = new Menu(_game, MENU_TRANSITION.FADE, null, Globals.Menu.BACKGROUNDCOLOR, 1.0f);
            _logoMenu = new Menu(_game, MENU_TRANSITION.CUT_TO, _contentManager.Load<Texture2D>("Textures\\GUI\\menu_01_logo"));
            _techMenu = new Menu(_game, MENU_TRANSITION.CUT_TO, _contentManager.Load<Texture2D>("Textures\\GUI\\tech"));
            _velverenMenu = new Menu(_game, MENU_TRANSITION.CUT_TO, _contentManager.Load<Texture2D>("Textures\\GUI\\velveren"));
            _nameSelectMenu = new Menu(_game, MENU_TRANSITION.FADE, null, Globals.Menu.BACKGROUNDCOLOR, 1.0f);
            _loadingScreen = new Menu(_game, MENU_TRANSITION.FADE, null, Globals.Menu.BACKGROUNDCOLOR, 1.0f);
            // Called before the main menu and options menu exist; the level and zone buttons only
            // reference them from lambdas, which read the fields later when clicked.
            ResetLevelSelect();
            ResetZoneSelect();

            _creditsBG1 = _contentManager.Load<Texture2D>("Textures\\GUI\\creditsBG1");
            _creditsBG2 = _contentManager.Load<Texture2D>("Textures\\GUI\\creditsBG2");
            _creditsBG3 = _contentManager.Load<Texture2D>("Textures\\GUI\\creditsBG3");
            _creditsMsg1 = new Menu(_game, MENU_TRANSITION.FADE, _creditsBG1, Globals.Menu.BACKGROUNDCOLOR, (float)Globals.Menu.OPACITY, Globals.Menu.FONT_VEGUR, Globals.Menu.TEXTCOLOR);
            _creditsMsg2 = new Menu(_game, MENU_TRANSITION.FADE, _creditsBG2, Globals.Menu.BACKGROUNDCOLOR, (float)Globals.Menu.OPACITY, Globals.Menu.FONT_VEGUR, Globals.Menu.TEXTCOLOR);
            _creditsMsg3 = new Menu(_game, MENU_TRANSITION.FADE, _creditsBG3, Globals.Menu.BACKGROUNDCOLOR, (float)Globals.Menu.OPACITY, Globals.Menu.FONT_VEGUR, Globals.Menu.TEXTCOLOR);

            _inGameMenu = new Menu(_game, MENU_TRANSITION.FADE, null, Globals.Menu.BACKGROUNDCOLOR, (float)Globals.Menu.OPACITY);

            _triggerMenu = null;

            // Set through the field, so no Reset is called here; the start menu is initialized
            // further down before the first Update.
            _activeMenu = _startMenu;

            // Guarded because the menu may be null; nothing in this method assigns it, so the
            // block runs only if it was set beforehand.
            if (_inputDetectMenu != null)
            {
                _inputDetectMenu += new TextScreen("XBox 360 controller detected!\nPlease choose which input you would like to use.", _game, new Vector2(_spriteBatch.GraphicsDevice.Viewport.Width / 2, 150), false);
                _inputDetectMenu += new TextureButton(true, "", _contentManager.Load<Texture2D>("Textures\\GUI\\controller"), _game, () =>
                {
                    MenuDelegates.SaveInputChoice(INPUTDEVICE.GAMEPAD);
                    MenuDelegates.LoadMenu(_game, _startMenu);
                }, new Vector2(350, _spriteBatch.GraphicsDevice.Viewport.Height - 300));
                _inputDetectMenu += new TextureButton(false, "", _contentManager.Load<Texture2D>("Textures\\GUI\\kbMouse"), _game, () =>
                {
                    MenuDelegates.SaveInputChoice(INPUTDEVICE.KEYBOARD_MOUSE);
                    MenuDelegates.LoadMenu(_game, _startMenu);
                }, new Vector2(_spriteBatch.GraphicsDevice.Viewport.Width - 350, _spriteBatch.GraphicsDevice.Viewport.Height - 300));
            }

            // Both branches add the same action and differ only in the prompt text shown for the
            // chosen input device.
            if (Globals.Player.INPUT_DEVICE == INPUTDEVICE.GAMEPAD)
                _startMenu += new SimpleButton(true, "Press 'A'", _game, ALIGN.CENTER, () =>
                {
                    MenuDelegates.LoadMenu(_game, _logoMenu);
                    MenuDelegates.ShowSelector(_game);
                });
            else
                _startMenu += new SimpleButton(true, "Press Enter", _game, ALIGN.CENTER, () =>
                {
                    MenuDelegates.LoadMenu(_game, _logoMenu);
                    MenuDelegates.ShowSelector(_game);
                });

            // Each splash screen advances to the next one either when its Timer of 4 fires or when
            // its full-screen button is pressed, whichever comes first; logo, then the second
            // splash, then the third, then the main menu.
            _logoMenu += new Timer(4, () => { MenuDelegates.LoadMenu(_game, _techMenu); });
            _logoMenu += new SimpleButton(true, "", _game, () =>
            {
                MenuDelegates.LoadMenu(_game, _techMenu);
            }, Vector2.Zero);
            _techMenu += new Timer(4, () => { MenuDelegates.LoadMenu(_game, _velverenMenu); });
            _techMenu += new SimpleButton(true, "", _game, () => 
            { 
                MenuDelegates.LoadMenu(_game, _velverenMenu);
            }, Vector2.Zero);
            // _mainMenu is still null at this point; the lambda reads the field when it runs,
            // after BuildMainMenu has assigned it.
            _velverenMenu += new Timer(4, () => { MenuDelegates.LoadMenu(_game, _mainMenu); });
            _velverenMenu += new SimpleButton(true, "", _game, () =>
            {
                MenuDelegates.LoadMenu(_game, _mainMenu);
            }, Vector2.Zero);
            // The argument text is passed in, but the menu built below depends on save data, not
            // on it.
            BuildMainMenu("New Game");
            _loadingScreen += new SimpleButton(false, "Loading...", _game, ALIGN.CENTER, null);
            ResetZoneSelect();



            // The Next/Done buttons sit at the horizontal center of a 1280-wide screen and 60 px
            // above the bottom of a 720-high one, at (640, 660).
            Vector2 msgMargin = new Vector2(850f, 300f);
            Vector2 nextButtonMargin = new Vector2(1280f / 2f, 720f - 60f);

            _creditsMsg1 += new TextScreen("   Congratulations\n" +
                                            "                    &\n" +
                                            "Thanks for Playing!",
                                            _game, msgMargin, false);
            _creditsMsg1 += new SimpleButton(true, "Next", _game, () => { MenuDelegates.LoadMenu(_game, _creditsMsg2); }, nextButtonMargin);
            _creditsMsg2 += new SimpleButton(true, "Next", _game, () => { MenuDelegates.LoadMenu(_game, _creditsMsg3); }, nextButtonMargin);
            // Done clears IGNORE_INPUT, which the recap screen sets when a level ends, before
            // leaving for the main menu.
            _creditsMsg3 += new SimpleButton(true, "Done", _game, () =>
            {
                Globals.Controls.IGNORE_INPUT = false;                
                MenuDelegates.QuitToMainMenu(_game, this, _mainMenu);
            }, nextButtonMargin);
            

            _inGameMenu += new SimpleButton(true, "Resume Play", _game, ALIGN.CENTER, () => { MenuDelegates.ResumeGame(_game, this); });
            // LevelName is read when the button is pressed, so it retries whatever level is
            // current at that moment, not the one current at startup.
            _inGameMenu += new SimpleButton(false, "Retry Current Level", _game, ALIGN.CENTER, () => { MenuDelegates.LoadLevel(_game, Globals.Levels.LEVEL_MANAGER.Value.LevelName); });
            // The options OK button goes back to the previous menu, so opening options from here
            // returns to the pause menu.
            _inGameMenu += new SimpleButton(false, "Options", _game, ALIGN.CENTER, () => { MenuDelegates.LoadMenu(_game, _optionsMenu); });
            _inGameMenu += new SimpleButton(false, "Quit To Main Menu", _game, ALIGN.CENTER, () => { MenuDelegates.QuitToMainMenu(_game, this, _mainMenu); });
            _inGameMenu += new SimpleButton(false, "Exit Game", _game, ALIGN.CENTER, () => { MenuDelegates.ExitGame(_game); });

            // Must run before the Initialize calls below, since _optionsMenu is assigned there and
            // initialized on the last line.
            buildOptionsMenu();


            if (_inputDetectMenu != null)
            {
                _inputDetectMenu.Initialize(_contentManager);
            }
            
            // Each menu is initialized only after all its items are added, the same order used by
            // every menu built in this file.
            _startMenu.Initialize(_contentManager);
            _logoMenu.Initialize(_contentManager);
            _techMenu.Initialize(_contentManager);
            _velverenMenu.Initialize(_contentManager);
            _nameSelectMenu.Initialize(_contentManager);
            _loadingScreen.Initialize(_contentManager);
            _creditsMsg1.Initialize(_contentManager);
            _creditsMsg2.Initialize(_contentManager);
            _creditsMsg3.Initialize(_contentManager);
            _inGameMenu.Initialize(_contentManager);
            _optionsMenu.Initialize(_contentManager);
        }

        public override void ResetRecapMenu()
        {
            // Position of the finished level counted from 1; a name not in the list gives IndexOf
            // -1, so index becomes 0 and the bar shows empty.
            int index = Globals.Levels.LEVEL_MANAGER.Value.LevelList.IndexOf(Globals.Levels.LEVEL_MANAGER.Value.LevelName) + 1;
            int maxIndex = Globals.Levels.LEVEL_MANAGER.Value.LevelList.Count;

            // Gameplay input stays blocked until the OK button below clears it.
            Globals.Controls.IGNORE_INPUT = true;
            // A 500 by 500 box centered on the viewport, black at 0.75 opacity, drawn over the
            // finished level.
            _recapMenu = new Menu(_game, MENU_TRANSITION.FADE, new Rectangle(_spriteBatch.GraphicsDevice.Viewport.Width / 2 - 250,
                                                                                _spriteBatch.GraphicsDevice.Viewport.Height / 2 - 250,
                                                                                500,
                                                                                500),
                                                                                Color.Black,
                                                                                0.75f);

            // The title, icons and bar are built with CanBeSelected false so only the OK button
            // can be chosen.
            _recapMenu += new SimpleButton(false, "Level Complete", _game, ALIGN.CENTER, null) { CanBeSelected = false, Font = _game.Content.Load<SpriteFont>("Fonts\\VegurRegLarge") };
            _recapMenu += new TextureButton(false, "x " + Globals.Levels.CURRENT_LEVEL_DEATH_COUNT.Value.ToString(), _contentManager.Load<Texture2D>("Textures\\GUI\\death_icon"), _game, ALIGN.LEFT, null) { CanBeSelected = false, TextOffset = new Vector2(-85f, 0.0f), Scale = 0.5f, Animate = false, Area = new Vector2(300f, 300f) };
            // Shows the level time through FormatTime, for example 83.4 becomes "01:23.40".
            _recapMenu += new TextureButton(false, FormatTime(_game.LevelTime), _contentManager.Load<Texture2D>("Textures\\GUI\\time_icon"), _game, ALIGN.LEFT, null) { CanBeSelected = false, TextOffset = new Vector2(-132f, 0.0f), Scale = 0.5f, Animate = false, Area = new Vector2(300f, 300f) };
            // Fraction of the level list reached: finishing the 3rd of 12 levels gives 3 / 12 =
            // 0.25.
            _recapMenu += new ProgressBar(" ", _game) { CanBeSelected = false, Value = (float)index / (float)maxIndex, Margin = new Vector2(10f, 25f), Area = new Vector2(300f, 70f), IncludeInHeight = true, Align = ALIGN.LEFT, ProgressBarTexture = _game.Content.Load<Texture2D>("Textures\\GUI\\progressbar"), ProgressTexture = _game.Content.Load<Texture2D>("Textures\\GUI\\progressbar_fore") };
            // Loads the next level, reopens input, clears the per-level death count and puts the
            // state back to in-game, where Update watches again for the pause keys.
            _recapMenu += new SimpleButton(true, "OK", _game, ALIGN.CENTER, () => 
                { 
                    MenuDelegates.LoadNextLevel(_game, null);
                    MenuDelegates.SetIgnoreInput(false);
                    MenuDelegates.ResetLevelDeaths();
                    Globals.Menu.GAMESTATE_HANDLE.Value = GAMESTATE.TITLE_INGAME;
                });
            
            _recapMenu.Initialize(_contentManager);

            // Set through the field, so Reset is not called; the menu is brand new anyway.
            _activeMenu = _recapMenu;
        }

        public override void ResetLevelTitleMenu()
        {
            // Shows the current level's name over the first credits background with no selectable
            // item, so it stays until other code replaces the active menu.
            _levelTitleMenu = new Menu(_game, MENU_TRANSITION.FADE, _contentManager.Load<Texture2D>("Textures\\GUI\\creditsBG1"));
            _levelTitleMenu += new SimpleButton(false, Globals.Levels.LEVEL_MANAGER.Value.LevelName, _game, ALIGN.CENTER, null) { CanBeSelected = false };

            _levelTitleMenu.Initialize(_contentManager);
            _activeMenu = _levelTitleMenu;
        }

        /// <summary>
        /// Returns "MM:SS.ss" with both parts padded to two digits: 125.5 gives minutes 2 and
        /// seconds 125.5 - 120 = 5.5, so "02:05.50"; 3725 seconds gives "62:05.00" since minutes
        /// have no upper cap.
        /// </summary>
        public string FormatTime(float time)
        {
            int totalSeconds = (int)time;
            int minutes = totalSeconds / 60;
            if (minutes > 0)
                totalSeconds -= minutes * 60;
            // Seconds come from the original float, so the fraction is kept for the two decimal
            // places.
            float seconds = time - minutes * 60;

            string s_minutes = minutes < 10 ? "0" + minutes.ToString() : minutes.ToString();
            string s_seconds = seconds < 10 ? "0" + seconds.ToString("0.00") : seconds.ToString("0.00");

            return s_minutes + ":" + s_seconds;
        }

        /// <summary>
        /// Rebuilds the zone menu from scratch so lock state from the current save data is read
        /// again each time it is called.
        /// </summary>
        public void ResetZoneSelect()
        {
            // The panel rectangle (85, 55, 1110, 610) is also the base for the button positions
            // computed below.
            _zoneSelectMenu = new Menu(_game, MENU_TRANSITION.FADE, _contentManager.Load<Texture2D>("Textures\\GUI\\levelselect_trilo_bg"), new Rectangle(85, 55, 1110, 610), Globals.Menu.BACKGROUNDCOLOR, 1f, 0.7f);
            _zoneSelectMenu.PlaySwoosh = true;

            _zoneSelectMenu += new SimpleButton(false, "ZONE SELECT", _game, null, Globals.Menu.HIGHLIGHTTEXTCOLOR, Globals.Menu.HIGHLIGHTTEXTCOLOR, new Vector2(_spriteBatch.GraphicsDevice.Viewport.Width / 2, 95), false) { Font = Globals.Menu.FONT_BELLEROSE };
            // Placed 185 px right of the panel's left edge and 65 px above its bottom, which with
            // the panel above is (270, 600).
            _zoneSelectMenu += new SimpleButton(false, "Main Menu", _game, () =>
            {
                MenuDelegates.LoadMenu(_game, _mainMenu);
            }, Globals.Menu.TEXTCOLOR, Globals.Menu.HIGHLIGHTTEXTCOLOR, new Vector2(_zoneSelectMenu.MenuRect.X + 185, _zoneSelectMenu.MenuRect.Y + _zoneSelectMenu.MenuRect.Height - 65), true) { Font = Globals.Menu.FONT_VEGUR };

            //calculate text button area
            Texture2D lvl_pnt_1 = _contentManager.Load<Texture2D>("Textures\\GUI\\zonepreview_01");
            Texture2D lvl_pnt_2 = _contentManager.Load<Texture2D>("Textures\\GUI\\zonepreview_02");
            Texture2D lvl_pnt_3 = _contentManager.Load<Texture2D>("Textures\\GUI\\zonepreview_03");
            List<Texture2D> levelPreviewImages = new List<Texture2D>();
            levelPreviewImages.Add(lvl_pnt_1);
            levelPreviewImages.Add(lvl_pnt_2);
            levelPreviewImages.Add(lvl_pnt_3);

            Texture2D lvl_pnt_1_locked = _contentManager.Load<Texture2D>("Textures\\GUI\\zonepreview_01_locked");
            Texture2D lvl_pnt_2_locked = _contentManager.Load<Texture2D>("Textures\\GUI\\zonepreview_02_locked");
            Texture2D lvl_pnt_3_locked = _contentManager.Load<Texture2D>("Textures\\GUI\\zonepreview_03_locked");
            List<Texture2D> lockedLevelPreviewImages = new List<Texture2D>();
            lockedLevelPreviewImages.Add(lvl_pnt_1_locked);
            lockedLevelPreviewImages.Add(lvl_pnt_2_locked);
            lockedLevelPreviewImages.Add(lvl_pnt_3_locked);


            float totalWidth = 0.0f;
            foreach (Texture2D text in levelPreviewImages)
            {
                totalWidth += text.Width;
            }
            // Spare width of the 1025 px row split by the image count; with three 300 px previews,
            // offset = (1025 - 900) / 3 ≈ 41.7.
            float offset = (1025.0f - totalWidth) / levelPreviewImages.Count;

            // Button X is its image center: offset + 85 + width/2, for example 41.7 + 85 + 150 =
            // 276.7 with 300 px images. Y is (610 - 55) / 2 - height/2 + 70.
            _zoneSelectMenu += new TextureButton(true, "Rhapsody in Blue", levelPreviewImages[0], _game, () =>
            {
                MenuDelegates.LoadMenu(_game, _levelSelectMenus[0][0]);
            }, Globals.Menu.TEXTCOLOR, Globals.Menu.HIGHLIGHTTEXTCOLOR, new Vector2(offset + _zoneSelectMenu.MenuRect.X + (levelPreviewImages[0].Width / 2), (_zoneSelectMenu.MenuRect.Height - _zoneSelectMenu.MenuRect.Y) / 2 - levelPreviewImages[0].Height / 2 + 70), true) { TextureEnabled = true, TextOffset = new Vector2(0, -150), Animate = false };
            // A completion time above zero for the zone's first level shows the normal preview and
            // text color; otherwise the locked preview and gray text are used.
            _zoneSelectMenu += new TextureButton(false, "Golden Age", (AttractionLibrary.Globals.Levels.SAVE_GAME_DATA.Value.CompletionTimes["zone_2_01"] > 0) ? levelPreviewImages[1] : lockedLevelPreviewImages[1], _game, () =>
            {
                // X adds two offsets and the first image width: 83.3 + 300 + 85 + 150 = 618.3 with
                // 300 px images.
                MenuDelegates.LoadMenu(_game, _levelSelectMenus[1][0]);
            }, AttractionLibrary.Globals.Levels.SAVE_GAME_DATA.Value.CompletionTimes["zone_2_01"] > 0 ? Globals.Menu.TEXTCOLOR.Value : Color.Gray, Globals.Menu.HIGHLIGHTTEXTCOLOR, new Vector2(offset * 2 + levelPreviewImages[0].Width + _zoneSelectMenu.MenuRect.X + (levelPreviewImages[0].Width / 2), (_zoneSelectMenu.MenuRect.Height - _zoneSelectMenu.MenuRect.Y) / 2 - levelPreviewImages[1].Height / 2 + 70), true) { TextureEnabled = true, TextOffset = new Vector2(0, -150), Animate = false };
            _zoneSelectMenu += new TextureButton(false, "Lost Generation", (AttractionLibrary.Globals.Levels.SAVE_GAME_DATA.Value.CompletionTimes["zone_3_01"] > 0) ? levelPreviewImages[2] : lockedLevelPreviewImages[2], _game, () =>
            {
                // X adds three offsets and two image widths: 125 + 600 + 85 + 150 = 960 with 300
                // px images.
                MenuDelegates.LoadMenu(_game, _levelSelectMenus[2][0]);
            }, AttractionLibrary.Globals.Levels.SAVE_GAME_DATA.Value.CompletionTimes["zone_3_01"] > 0 ? Globals.Menu.TEXTCOLOR.Value : Color.Gray, Globals.Menu.HIGHLIGHTTEXTCOLOR, new Vector2(offset * 3 + levelPreviewImages[1].Width + levelPreviewImages[2].Width + _zoneSelectMenu.MenuRect.X + (levelPreviewImages[0].Width / 2), (_zoneSelectMenu.MenuRect.Height - _zoneSelectMenu.MenuRect.Y) / 2 - levelPreviewImages[2].Height / 2 + 70), true) { TextureEnabled = true, TextOffset = new Vector2(0, -150), Animate = false };

            _zoneSelectMenu.Initialize(_contentManager);
        }

        private void buildOptionsMenu()
        {
            // The panel is inset 50 px on every side of the viewport, so its size follows the
            // current screen.
            _optionsMenu = new Menu(_game, MENU_TRANSITION.FADE, _contentManager.Load<Texture2D>("Textures\\GUI\\levelselect_trilo_bg"), new Rectangle(50, 50, _spriteBatch.GraphicsDevice.Viewport.Width - 100, _spriteBatch.GraphicsDevice.Viewport.Height - 100), Globals.Menu.BACKGROUNDCOLOR, (float)Globals.Menu.OPACITY, (float)Globals.Menu.OPACITY);
            
            _optionsMenu += new SimpleButton(false, "OPTIONS", _game, null, Globals.Menu.TEXTCOLOR, Globals.Menu.TEXTCOLOR, new Vector2(_spriteBatch.GraphicsDevice.Viewport.Width / 2, 100f), false) { Font = Globals.Menu.FONT_BELLEROSE };

            // Created only on the first build; later builds reuse the slider and its save action.
            if (_musicVolSlider == null)
                _musicVolSlider = new Slider(true, "Music Volume", _game, () => { MenuDelegates.SaveMusicVolume(_game, _musicVolSlider.SliderVal); });

            // Refreshed on every build so the slider matches the current audio volume.
            _musicVolSlider.SliderVal = _game.AudioManager.MusicVolume;

            if (_fxVolSlider == null)
                _fxVolSlider = new Slider(false, "Sound Effects Volume", _game, () => { MenuDelegates.SaveFXVolume(_game, _fxVolSlider.SliderVal); });

            _fxVolSlider.SliderVal = _game.AudioManager.SoundVolume;


            // The action is assigned after construction because a C# lambda in the initializer
            // cannot use the local it is initializing.
            Slider gender = new Slider(false, "Gender", _game, null);
            gender._action = () => { AttractionLibrary.Globals.Levels.SAVE_GAME_DATA.Value.Gender = gender.SliderVal; };
            // Each build makes a new gender slider, loaded from the save data; moving it writes
            // the value straight back into the save data.
            gender.SliderVal = AttractionLibrary.Globals.Levels.SAVE_GAME_DATA.Value.Gender;

            _optionsMenu += _musicVolSlider;
            _optionsMenu += _fxVolSlider;
            _optionsMenu += gender;
            // Returns to whichever menu opened options, so the same menu serves both the main menu
            // and the pause menu.
            _optionsMenu += new SimpleButton(false, "OK", _game, () => { MenuDelegates.LoadPreviousMenu(_game); }, new Vector2(_spriteBatch.GraphicsDevice.Viewport.Width / 2, _spriteBatch.GraphicsDevice.Viewport.Height - 100));

            _optionsMenu.Initialize(_contentManager);
        }

        public void BuildMainMenu(string continue_or_new)
        {
            SaveGame save = Globals.Levels.SAVE_GAME_DATA.Value;
            // A save counts as existing when its current level is anything other than the first
            // level in the list.
            bool hasSaveGame = save.CurrentLevel != Globals.Levels.LEVEL_MANAGER.Value.LevelList[0];

            _mainMenu = new Menu(_game, MENU_TRANSITION.CUT_TO, _contentManager.Load<Texture2D>("Textures\\GUI\\menu_main_v3_noBox"), new Rectangle(_spriteBatch.GraphicsDevice.Viewport.Width - 650,
                                                                                200,
                                                                                500,
                                                                                _spriteBatch.GraphicsDevice.Viewport.Height - 300),
                                                                                Color.Black,
                                                                                1.0f,
                                                                                0.25f);

            // With no save the level starts at once; with a save a confirmation pop-up replaces
            // the main menu first.
            _mainMenu += new SimpleButton(true, "New Game", _game, ALIGN.LEFT, () => 
            {
                // If there is game data, ask the player if they want to overwrite it.
                if (hasSaveGame)
                {
                    Rectangle rect = new Rectangle(100, 200, 500, 500);
                    Menu popup = new Menu(_game, MENU_TRANSITION.FADE, rect, Color.Black, 1.0f) { Font = Globals.Menu.FONT_VEGUR.Value, FontColor = Color.White };
                    popup += new TextScreen("WARNING\n" + 
                                                    "This will overwrite the contents of your\n" +
                                                    "existing save game.\n" +
                                                    "Continue?\n", _game, new Vector2(550, 200), false);
                    // Cancel restores the menu stored in _previousMenu, set to the main menu just
                    // before the pop-up is shown.
                    popup += new SimpleButton(true, "Cancel", _game, ALIGN.LEFT, () => { _activeMenu = _previousMenu; });
                    popup += new SimpleButton(false, "OK", _game, ALIGN.LEFT, () =>
                    {
                        // OK rewinds the save to the first level and zeroes the death count and
                        // every level's completion time, which also relocks zones 2 and 3 the next
                        // time zone select is rebuilt.
                        save.CurrentLevel = Globals.Levels.LEVEL_MANAGER.Value.LevelList[0];

                        // clean the stats
                        save.DeathCount = 0;
                        foreach (string level in Globals.Levels.LEVEL_MANAGER.Value.LevelList)
                        {
                            save.CompletionTimes[level] = 0.0f;
                        }

                        // A save is requested only when the system guide is not on screen and no
                        // request is already pending; with no storage device held, the
                        // asynchronous device selector is started and its result is kept in
                        // _game.result.
                        if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
                        {
                            if (!_game.GameSaveRequested)
                            {
                                _game.GameSaveRequested = true;
                                if (_game.device == null)
                                {
                                    _game.result =
                                        StorageDevice.BeginShowSelector(Globals.Player.CONTROLLER,
                                        null, null);
                                }
                            }
                        }

                        // The level loads right away; the storage selector started above, if any,
                        // finishes separately.
                        MenuDelegates.LoadLevel(_game, save.CurrentLevel); 
                    });

                    popup.Initialize(_contentManager);
                    // Stored so Cancel can return to this menu.
                    _previousMenu = _mainMenu;
                    _activeMenu = popup;
                }
                else
                {
                    MenuDelegates.LoadLevel(_game, save.CurrentLevel);
                }
            });            
            _mainMenu += new SimpleButton(false, "Level Select", _game, ALIGN.LEFT, () => { MenuDelegates.LoadMenu(_game, _zoneSelectMenu); }, Globals.Menu.TEXTCOLOR, Globals.Menu.HIGHLIGHTTEXTCOLOR, true);
            _mainMenu += new SimpleButton(false, "Options", _game, ALIGN.LEFT, () => { MenuDelegates.LoadMenu(_game, _optionsMenu); });
            // The purchase button appears only in trial mode and when the player's controller is
            // allowed to buy.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode && Globals.Player.CONTROLLER.Value.CanBuyGame())
            {
                _mainMenu += new SimpleButton(false, "Buy Now", _game, ALIGN.LEFT, () =>
                {
                    Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(Globals.Player.CONTROLLER);
                });
            }
            _mainMenu += new SimpleButton(false, "Exit", _game, ALIGN.LEFT, () => { MenuDelegates.ExitGame(_game); });


            _mainMenu.Initialize(_contentManager);
        }

        /// <summary>
        /// Set through the field, so the loading screen is not reset.
        /// </summary>
        public void ShowLoading()
        {
            _activeMenu = _loadingScreen;
        }

        public void Pause()
        {
            // Reset is called here because the field assignment below skips the property setter
            // that would do it.
            _inGameMenu.Reset();
            _activeMenu = _inGameMenu;
        }

        /// <summary>
        /// Starts the three-page credits chain; the last page returns to the main menu.
        /// </summary>
        public override void ShowCredits()
        {
            _activeMenu = _creditsMsg1;
        }

        public override void MenuNeedsLoad(bool b)
        {
            _needsLoad = b;
        }

        /// <summary>
        /// A null or empty graphic name leaves the pop-up without a texture; otherwise the texture
        /// is loaded by that content name.
        /// </summary>
        public override void ShowPopup(string text, string graphic)
        {           
            Texture2D popupGraphic = null;
            if (!String.IsNullOrEmpty(graphic))
            {
                popupGraphic = _contentManager.Load<Texture2D>(graphic);
            }
            _triggerMenu = new Menu(_game, MENU_TRANSITION.FADE, popupGraphic, Globals.Menu.BACKGROUNDCOLOR, (float)Globals.Menu.OPACITY, Globals.Menu.FONT_VEGUR, Globals.Menu.TEXTCOLOR);

            _triggerMenu += new TextScreen(text, _game, false);
            // OK sets the active menu to null, handing input back to gameplay rather than to an
            // earlier menu.
            _triggerMenu += new SimpleButton(true, "OK", _game, ALIGN.CENTER, () => { _activeMenu = null; });
            _triggerMenu.Initialize(_contentManager);

            // Each call replaces any trigger pop-up already shown.
            _activeMenu = _triggerMenu;
        }

        /// <summary>
        /// An open menu gets all input; only when none is open and the state is in-game are the
        /// pause keys checked.
        /// </summary>
        public override void Update(GameTime t, GamePadState gp, KeyboardState kb, MouseState ms)
        {
            if ( _activeMenu != null)
            {
                _activeMenu.Update(t, gp, kb, ms);
            }
            else if (Globals.Menu.GAMESTATE_HANDLE == GAMESTATE.TITLE_INGAME)
            {
                // Escape, F10 or the gamepad Start button all pause.
                if (kb.IsKeyDown(Keys.Escape) || kb.IsKeyDown(Keys.F10) || gp.Buttons.Start == ButtonState.Pressed)
                {
                    // Acts only when the keyboard or gamepad state differs from the previous
                    // frame's, so a key still held from an earlier frame does not pause again.
                    if (kb != _game.PrevKbState || gp != _game.PrevGpState)
                    {
                        // The in-game state is saved before switching to paused.
                        Globals.Menu.PREV_GAMESTATE = Globals.Menu.GAMESTATE_HANDLE;
                        Globals.Menu.GAMESTATE_HANDLE = GAMESTATE.TITLE_PAUSED;
                        Pause();
                    }
                    
                }
            }
        }

        /// <summary>
        /// Draws nothing when no menu is active.
        /// </summary>
        public override void Draw(SpriteBatch sb)
        {
            if (_activeMenu != null)
            {
                _activeMenu.Draw(sb);                
            }
        }
    }
}
