using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Artemis;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using AttractionLibrary;
using AttractionLibrary.Systems;
using AttractionLibrary.Level;
using AttractionLibrary.Components;
using System.Xml.Linq;
using System.Threading;

namespace Attraction
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        private SpriteManager _spriteManager;
        /// <summary>
        /// Gets the sprite manager
        /// </summary>
        public SpriteManager SpriteManager { get { return _spriteManager; } }

        /// <summary>
        /// Manages the graphics device
        /// </summary>
        private GraphicsDeviceManager _graphicsManager;

        /// <summary>
        /// Batches sprites for render
        /// </summary>
        public SpriteBatch spriteBatch;

        /// <summary>
        /// Draws lines for debugging purposes
        /// </summary>
        private LineBatch _lineBatch;

        /// <summary>
        /// Manages when controller is selected.
        /// </summary>
        private bool _controllerSelected;

        /// <summary>
        /// Stores the previous game state
        /// </summary>
        private GAMESTATE _prevState;

        /// <summary>
        /// Gets or sets the game storage reference
        /// </summary>
        public StorageDevice device;

        /// <summary>
        /// Gets or sets the audio manager
        /// </summary>
        private AudioManager _audioManager;

        private MenuSystem _menuSystem;

        protected Dictionary<string, string> _playerStrings;

        private float _levelTime;

        public IAsyncResult result;

        public bool GameSaveRequested = false;

        public bool GameLoadRequested = false;

        private SaveGame _saveGameData;

        private bool inGameMusicPlaying = false;

        private bool cameraCentered = false;

        private Texture2D _vignette;

        private ContentManager _contentManager;

        private EntityWorld _entityWorld;

        private Camera2D _camera;

        private GamerServicesComponent GSC;

        private string _levelName;

        #region Update Variables

        private GamePadState _prevGpState;
        private KeyboardState _prevKbState;
        private MouseState _prevMsState;

        private GamePadState gp;
        private KeyboardState ks;
        private MouseState ms;

        #endregion Update Variables


        /// <summary>
        /// Gets the audio manager. Not expected to be modified often, but may be required.
        /// </summary>
        public AudioManager AudioManager
        {
            get { return _audioManager; }
            set { _audioManager = value; }
        }

        /// <summary>
        /// Gets and sets the previous game state. Used when unpausing to properly return to the last game state.
        /// </summary>
        public GAMESTATE PrevGameState
        {
            get { return _prevState; }
            set { _prevState = value; }
        }

        /// <summary>
        /// Gets the instance of the main menu system.
        /// </summary>
        public MenuSystem GameMenuSystem
        {
            get { return _menuSystem; }
        }

        public Dictionary<string, string> PlayerStrings
        {
            get { return _playerStrings; }
            set { _playerStrings = value; }
        }

        public float LevelTime
        {
            get { return _levelTime; }
            set { _levelTime = value; }
        }

        public Game1()
        {
            _graphicsManager = new GraphicsDeviceManager(this);
            
            _graphicsManager.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            _graphicsManager.PreferredBackBufferFormat = SurfaceFormat.Color;

            Content.RootDirectory = "Content";

            #region Audio

            ContentManager cm = new ContentManager(Content.ServiceProvider, "Content\\Audio\\");
            _audioManager = new AudioManager(this, cm);

            Components.Add(_audioManager);

            #endregion

            GSC = new GamerServicesComponent(this);
            Components.Add(GSC);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            #region Global Audio Assignment

            AttractionLibrary.Globals.Misc.AUDIO_MANAGER = _audioManager;

            #endregion Global Audio Assignment

            #region Game State Assignment

            AttractionLibrary.Globals.Menu.PREV_GAMESTATE = AttractionLibrary.Globals.Menu.GAMESTATE_HANDLE;
            AttractionLibrary.Globals.Menu.GAMESTATE_HANDLE = GAMESTATE.MENU;
            _prevState = GAMESTATE.NONE;

            #endregion Game State Assignment

            Microsoft.Xna.Framework.Storage.StorageDevice.DeviceChanged += delegate
            {
                if (this.device != null && !this.device.IsConnected)
                {

                    device = null;
                    Guide.BeginShowMessageBox("No Longer Saving", "The device you were using to save no longer exists so saving automatically has been disabled.", new string[] { "Ok" }, 0, MessageBoxIcon.Warning, result =>
                    {
                        Guide.EndShowMessageBox(result);
                    }, null);

                }
            };

            #region Initial Controller Setup

            GamePadState gp;
            if ((gp = GamePad.GetState(PlayerIndex.Four)).IsConnected)
            {
                AttractionLibrary.Globals.Player.CONTROLLER.Value = PlayerIndex.Four;
            }
            else if ((gp = GamePad.GetState(PlayerIndex.Three)).IsConnected)
            {
                AttractionLibrary.Globals.Player.CONTROLLER.Value = PlayerIndex.Three;
            }
            else if ((gp = GamePad.GetState(PlayerIndex.Two)).IsConnected)
            {
                AttractionLibrary.Globals.Player.CONTROLLER.Value = PlayerIndex.Two;
            }
            else if ((gp = GamePad.GetState(PlayerIndex.One)).IsConnected)
            {
                AttractionLibrary.Globals.Player.CONTROLLER.Value = PlayerIndex.One;
            }
            else
            {
                // No Controller at Present
                AttractionLibrary.Globals.Player.CONTROLLER.Value = PlayerIndex.One;
            }

            #endregion

            _playerStrings = new Dictionary<string, string>();

            #region Audio Settings

            _audioManager.MusicVolume = (float)AttractionLibrary.Globals.Audio.MUSICVOLUME;
            _audioManager.SoundVolume = (float)AttractionLibrary.Globals.Audio.EFFECTSVOLUME;

            #endregion Audio Settings


#if DEBUG
            FarseerPhysics.Settings.EnableDiagnostics = true;
#else
            FarseerPhysics.Settings.EnableDiagnostics = false;
#endif

            _contentManager = Content;
            _lineBatch = new LineBatch(_graphicsManager.GraphicsDevice);

            #region Window Setup

            _graphicsManager.PreferredBackBufferWidth = 1280;
            _graphicsManager.PreferredBackBufferHeight = 720;
            _graphicsManager.PreferMultiSampling = true;
            _graphicsManager.ApplyChanges();

            #endregion

            _entityWorld = new EntityWorld();

            _prevGpState = GamePad.GetState(AttractionLibrary.Globals.Player.CONTROLLER);

            _spriteManager = new SpriteManager(_contentManager);

            _audioManager.LoadAllSongs();
            _audioManager.LoadAllSounds();
            _audioManager.PlaySong("Ambient-Moving-Menu");

            AttractionLibrary.Globals.Levels.LEVEL_MANAGER = new AttractionLibrary.Level.LevelManager(_entityWorld, _contentManager, _spriteManager);

            _saveGameData = new SaveGame();
            AttractionLibrary.Globals.Levels.SAVE_GAME_DATA = _saveGameData;

            foreach (string level in AttractionLibrary.Globals.Levels.LEVEL_MANAGER.Value.LevelList)
            {
                AttractionLibrary.Globals.Levels.SAVE_GAME_DATA.Value.CompletionTimes[level] =
                   0;
            }

            base.Initialize();
        }

        /// <summary>
        /// Load content for the games graphics system.
        /// </summary>
        protected override void LoadContent()
        {


            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            AttractionLibrary.Globals.Menu.FONT_BELLEROSE = Content.Load<SpriteFont>("Fonts\\BelleroseMed");
            AttractionLibrary.Globals.Menu.FONT_VEGUR = Content.Load<SpriteFont>("Fonts\\VegurRegMed");

            _vignette = Content.Load<Texture2D>("Textures\\Doodads\\vignette");

            AttractionLibrary.Globals.Menu.PREV_GAMESTATE = AttractionLibrary.Globals.Menu.GAMESTATE_HANDLE;
            AttractionLibrary.Globals.Menu.GAMESTATE_HANDLE = GAMESTATE.MENU;

            _menuSystem = new MenuSystem(this, _contentManager, spriteBatch);
            AttractionLibrary.Globals.Menu.MENU_SYSTEM = _menuSystem;

            //Always should be first!
            SystemManager sb = _entityWorld.SystemManager;

            #region Tile Render and Camera Setup

            AttractionLibrary.Globals.Misc.TILE_SYSTEM = new TileRenderSystem(spriteBatch, _spriteManager);
            sb.SetSystem(AttractionLibrary.Globals.Misc.TILE_SYSTEM.Value, ExecutionType.DRAW, 1);

            _camera = sb.GetSystem<TileRenderSystem>().Camera;

            #endregion Tile Render and Camera Setup

            sb.SetSystem(new ParticleUpdateSystem(spriteBatch, _contentManager, _camera), ExecutionType.UPDATE, 1);
            sb.SetSystem(new PlayerInputSystem(_spriteManager, _contentManager), ExecutionType.UPDATE, 0);
            sb.SetSystem(new PhysicsSystem(new Vector2(0, AttractionLibrary.Globals.Physics.INITIAL_GRAVITY)), ExecutionType.UPDATE, 0);
            sb.SetSystem(new AnimationSystem(), ExecutionType.UPDATE, 0);
            sb.SetSystem(new LineBatchRenderSystem(_graphicsManager.GraphicsDevice, _camera), ExecutionType.DRAW, 0);

            sb.SetSystem(new MoveLoopSystem(), ExecutionType.UPDATE, 0);
            sb.SetSystem(new TriggerTimerSystem(), ExecutionType.UPDATE, 0);
            sb.SetSystem(new TriggerColliderSystem(), ExecutionType.UPDATE, 0);
            TriggerSystem.SetCamera(sb.GetSystem<TileRenderSystem>().Camera);
            
            // Entity initialization occurs here so that all systems are included in the initialization process.
            _entityWorld.InitializeAll(false);

            _entityWorld.Update(0, ExecutionType.UPDATE);

            //Find player and center camera on player.
            TagManager tagc = _entityWorld.TagManager;
            Entity target = tagc.GetEntity("player");
            if (target != null)
            {
                _camera.TrackingBody = target.GetComponent<PhysicsComponent>().PhysicsBody;
                _camera.Position = target.GetComponent<PhysicsComponent>().Position;
            }

            _camera.RecenterOnOrigin();
            _camera.SetNeutralShot();
            _camera.EnableTracking = true;
        }

        /// <summary>
        /// Gets or sets the name of a level to load.
        /// </summary>
        public string LevelName
        {
            get { return _levelName; }
            set { _levelName = value; }
        }

        /// <summary>
        /// Loads a level with the specified name.
        /// </summary>
        public void LoadLevel(string level, Menu m)
        {
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });

            AttractionLibrary.Globals.Menu.PREV_GAMESTATE = AttractionLibrary.Globals.Menu.GAMESTATE_HANDLE;
            AttractionLibrary.Globals.Menu.GAMESTATE_HANDLE.Value = GAMESTATE.INITIALIZATION;
            //Stops the timer.

            if ((bool)AttractionLibrary.Globals.Levels.START_TIMING)
            {
                //This is determined by the level name not the 'level' so that we keep track of which level we just finished, not the level we are loading.
                int i = AttractionLibrary.Globals.Levels.LEVEL_MANAGER.Value.LevelList.IndexOf(AttractionLibrary.Globals.Levels.LEVEL_MANAGER.Value.LevelName);
                if (i > 0)
                {

                    string oldLevel = AttractionLibrary.Globals.Levels.LEVEL_MANAGER.Value.LevelList[i - 1];

                    if (AttractionLibrary.Globals.Levels.SAVE_GAME_DATA.Value.CompletionTimes[oldLevel] > _levelTime ||
                        AttractionLibrary.Globals.Levels.SAVE_GAME_DATA.Value.CompletionTimes[oldLevel] == 0)
                    {
                        AttractionLibrary.Globals.Levels.SAVE_GAME_DATA.Value.CompletionTimes[oldLevel] = _levelTime;
                    }
                }

                _menuSystem.ResetLevelSelect();
                _menuSystem.ResetZoneSelect();
            }
            _levelTime = 0;
            AttractionLibrary.Globals.Levels.START_TIMING = false;

            Thread load = new Thread(() =>
            {
                AttractionLibrary.Globals.Levels.LEVEL_MANAGER.Value.LoadLevel(level, null);
            })
            {
                IsBackground = true
            };
            load.Start();

            _menuSystem.WaitingMenu = m;
            _menuSystem.NeedsLoad = true;
        }

        public void UnloadLevel()
        {
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });
            AttractionLibrary.Globals.Levels.LEVEL_MANAGER.Value.UnLoadLevel();
        }

        /// <summary>
        /// Unload game content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Gets and sets the previous gamepad state. Important to manage this because often during updates it's important to compare the currently known gamepad state to the stored one.
        /// </summary>
        public GamePadState PrevGpState
        {
            get { return _prevGpState; }
            set { _prevGpState = value; }
        }

        /// <summary>
        /// Gets and sets the keyboard state. Important to manage this because often during updates it's important to compare the currently known keyboard state to the stored one.
        /// </summary>
        public KeyboardState PrevKbState
        {
            get { return _prevKbState; }
            set { _prevKbState = value; }
        }

        /// <summary>
        /// Gets and sets the mouse state. Important to manage this because often during updates it's important to compare the currently known mouse state to the stored one.
        /// </summary>
        public MouseState PrevMsState
        {
            get { return _prevMsState; }
            set { _prevMsState = value; }
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            //Updates game time values.
            base.Update(gameTime);

            #region Controller

            //Controller selection.
            if (!_controllerSelected)
            {
                for (PlayerIndex c = PlayerIndex.One; c <= PlayerIndex.Four; c++)
                {
                    gp = GamePad.GetState(c);
                    if (gp.IsConnected)
                    {
                        if (gp.IsButtonDown(Buttons.A) || gp.IsButtonDown(Buttons.B) ||
                            gp.IsButtonDown(Buttons.X) || gp.IsButtonDown(Buttons.Y) ||
                            gp.IsButtonDown(Buttons.DPadUp) || gp.IsButtonDown(Buttons.DPadDown) ||
                            gp.IsButtonDown(Buttons.DPadLeft) || gp.IsButtonDown(Buttons.DPadRight) ||
                            gp.IsButtonDown(Buttons.Start) || gp.IsButtonDown(Buttons.Back) ||
                            gp.IsButtonDown(Buttons.BigButton))
                        {
                            _controllerSelected = true;
                            _menuSystem.BuildMainMenu("Continue Game");
                            AttractionLibrary.Globals.Player.CONTROLLER = c;
                            break;
                        }
                    }
                }
            }
            else
            {
                gp = GamePad.GetState(AttractionLibrary.Globals.Player.CONTROLLER.Value);

            }
            if (!gp.IsConnected)
            {
                _controllerSelected = false;
            }

            #endregion Controller

            if (AttractionLibrary.Globals.Menu.GAMESTATE_HANDLE.Value == GAMESTATE.MENU && _menuSystem.ActiveMenu == _menuSystem._mainMenu)
            {
                #region Guide

                if (Guide.IsVisible)
                {
                    _menuSystem.BuildMainMenu("");
                }

                #endregion

                if (!_audioManager.PlaylistPlaying)
                {

                    _audioManager.PlaylistPlaying = true;
                    inGameMusicPlaying = false;
                    _audioManager.CurrentSongIdx = 0;
                    _audioManager.playlist = _audioManager.main_menu_playlist;
                }
            }

            if (AttractionLibrary.Globals.Menu.GAMESTATE_HANDLE.Value == GAMESTATE.LEVEL && 
                AttractionLibrary.Globals.Menu.PREV_GAMESTATE.Value == GAMESTATE.INITIALIZATION && !inGameMusicPlaying)
            {
                _audioManager.PlaySong(_audioManager.playlist[0]);
                _audioManager.PlaylistPlaying = true;
                inGameMusicPlaying = true;
            }

            #region Loading

            if (AttractionLibrary.Globals.Menu.GAMESTATE_HANDLE.Value == GAMESTATE.INITIALIZATION)
            {
                _menuSystem.ShowLoading();
            }
            else if (_menuSystem.NeedsLoad)
            {
                _menuSystem.NeedsLoad = false;
                _menuSystem.ActiveMenu = _menuSystem.WaitingMenu;
                _menuSystem.WaitingMenu = null;
            }

            #endregion Loading

                _entityWorld.GroupManager.GetEntities("ground");

                #region Load Level

                if (!string.IsNullOrEmpty(AttractionLibrary.Globals.Levels.CURRENT_LEVEL))
                {
                    if (!Guide.IsVisible && !GameSaveRequested)
                    {
                        GameSaveRequested = true;
                        if (device == null)
                        {
                            result = StorageDevice.BeginShowSelector(AttractionLibrary.Globals.Player.CONTROLLER, null, null);
                        }
                    }

                    LoadLevel(AttractionLibrary.Globals.Levels.CURRENT_LEVEL, null);
                    AttractionLibrary.Globals.Levels.CURRENT_LEVEL = string.Empty;
                }

                #endregion Load Level

                #region Handle Input

                ks = Keyboard.GetState();
                ms = Mouse.GetState();

                gp = GamePad.GetState(AttractionLibrary.Globals.Player.CONTROLLER);
                if (!gp.IsConnected && AttractionLibrary.Globals.Player.INPUT_DEVICE == INPUTDEVICE.GAMEPAD)
                {
                    _menuSystem.Pause();
                }

                _menuSystem.Update(gameTime, gp, ks, ms);

                #endregion Handle Input

                #region Run Entity World + other systems

                if (AttractionLibrary.Globals.Menu.GAMESTATE_HANDLE.Value == GAMESTATE.LEVEL)
                {
                    if ((bool)AttractionLibrary.Globals.Levels.START_TIMING)
                        _levelTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                    if (AttractionLibrary.Globals.Menu.GAMESTATE_HANDLE.Value != GAMESTATE.INITIALIZATION)
                    {
                        //Update the world.
                        _entityWorld.Update(gameTime.ElapsedGameTime.Milliseconds, ExecutionType.UPDATE);

                        _entityWorld.Delta = gameTime.ElapsedGameTime.Milliseconds;
                        _entityWorld.DeltaSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
                }
                
                #endregion Run Entity World + other systems

            #region Acquire Save Device and Camera Catchup

            if (result != null)
            {
                if ((result.IsCompleted || this.device != null) && (GameSaveRequested || GameLoadRequested))
                {
                    if (this.device == null)
                    {
                        this.device = StorageDevice.EndShowSelector(result);
                    }
                    if (this.device != null)
                    {
                        if ((this.device).IsConnected)
                        {
                            // Write to the storage device.
                            if (GameSaveRequested)
                            {
                                SaveGame(this.device);
                            }
                            else if (GameLoadRequested)
                            {
                                LoadGame(this.device);
                            }
                        }
                    }

                    GameSaveRequested = GameLoadRequested = false;
                }
            }
            else if (AttractionLibrary.Globals.Menu.GAMESTATE_HANDLE.Value == GAMESTATE.LEVEL && AttractionLibrary.Globals.Menu.PREV_GAMESTATE.Value == GAMESTATE.INITIALIZATION && !cameraCentered)
            {
                Camera2D camera = _entityWorld.SystemManager.GetSystem<TileRenderSystem>().Camera;
                Entity player = _entityWorld.TagManager.GetEntity("player");
                camera.TrackingBody = player.GetComponent<PhysicsComponent>().PhysicsBody;
                camera.MoveToTarget();
                cameraCentered = true;
            }

            #endregion Acquire Save Device and Camera Catchup

            _prevGpState = gp;
            _prevKbState = ks;
            _prevMsState = ms;
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            this.GraphicsDevice.Clear(Color.Black);

            try
            {
                if (AttractionLibrary.Globals.Menu.GAMESTATE_HANDLE.Value == GAMESTATE.LEVEL || AttractionLibrary.Globals.Menu.GAMESTATE_HANDLE.Value == GAMESTATE.PAUSE)
                {
                    _entityWorld.Update(_entityWorld.Delta, ExecutionType.DRAW);
                }

                if (AttractionLibrary.Globals.Menu.GAMESTATE_HANDLE.Value == GAMESTATE.PAUSE && _menuSystem.ActiveMenu == null)
                {
                    _menuSystem.Pause();
                }

                #region SpriteBatch Rendering

                spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
                _menuSystem.Draw(spriteBatch);
                spriteBatch.Draw(_vignette, Vector2.Zero, Color.White);
                spriteBatch.End();

                #endregion SpriteBatch Rendering

                base.Draw(gameTime);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                this.GraphicsDevice.Clear(Color.Black);
                spriteBatch = new SpriteBatch(this.GraphicsDevice);
                spriteBatch.Begin();
                spriteBatch.DrawString(AttractionLibrary.Globals.Menu.FONT_VEGUR, ex.ToString(), new Vector2(GraphicsDevice.DisplayMode.Width * 0.5f, GraphicsDevice.DisplayMode.Height * 0.5f), Color.White);
                spriteBatch.End();

                GamePadState gp;
                do
                {
                    gp = GamePad.GetState(AttractionLibrary.Globals.Player.CONTROLLER);

                } while (gp.Buttons.Back != ButtonState.Pressed);


                this.Exit();

            }
        }

        public bool SaveGame(StorageDevice device)
        {
            SaveGame data = AttractionLibrary.Globals.Levels.SAVE_GAME_DATA.Value;
            if (Guide.IsTrialMode)
                return false;

            if (!AttractionLibrary.Globals.Player.CONTROLLER.Value.CanSaveGame())
            {
                if (device != null)
                {
                    if (!device.IsConnected)
                    {
                        device = null;
                        Guide.BeginShowMessageBox("No Longer Saving", "The device you were using to save no longer exists so saving automatically has been disabled.", new string[] { "Ok" }, 0, MessageBoxIcon.Warning, result =>
                        {
                            Guide.EndShowMessageBox(result);
                        }, null);
                    }
                }
                return false;
            }

            // Open a storage container.
            IAsyncResult result =
                device.BeginOpenContainer("SaveGameStorage", null, null);

            // Wait for the WaitHandle to become signaled.
            result.AsyncWaitHandle.WaitOne();

            StorageContainer container = device.EndOpenContainer(result);

            try
            {
                // Close the wait handle.
                result.AsyncWaitHandle.Close();

                string filename = "savegame.sav";

                if (container.FileExists(filename))
                {
                    container.DeleteFile(filename);
                }

                // Create the file.
                using (Stream stream = container.CreateFile(filename))
                {
                    data.CurrentLevel = AttractionLibrary.Globals.Levels.LEVEL_MANAGER.Value.LevelName;

                    XDocument doc = new XDocument();
                    XElement root = new XElement("SaveGame");

                    XElement completionTimes = new XElement("CompletionTimes");
                    foreach (KeyValuePair<string, float> pair in data.CompletionTimes)
                    {
                        if (pair.Value > 0)
                        {
                            completionTimes.Add(new XElement("completed",
                                new XAttribute("level", pair.Key), pair.Value));
                        }
                    }
                    root.Add(completionTimes);

                    root.Add(new XElement("CurrentLevel", data.CurrentLevel));
                    root.Add(new XElement("DeathCount", data.DeathCount));
                    root.Add(new XElement("MusicVolume", AudioManager.MusicVolume.ToString(CultureInfo.InvariantCulture)));
                    root.Add(new XElement("SoundVolume", AudioManager.SoundVolume.ToString(CultureInfo.InvariantCulture)));
                    root.Add(new XElement("TheGenderSlider", data.Gender.ToString(CultureInfo.InvariantCulture)));

                    doc.Add(root);
                    doc.Save(stream);

                    stream.Close();
                }
            }
            finally
            {
                // Dispose the container, to commit changes.
                container.Dispose();
            }

            _menuSystem.ResetLevelSelect();
            _menuSystem.ResetZoneSelect();

            return true;
        }

        public bool LoadGame(StorageDevice device)
        {
            if (Guide.IsTrialMode)
                return false;

            if (!AttractionLibrary.Globals.Player.CONTROLLER.Value.CanSaveGame())
            {
                return false;
            }

            IAsyncResult result =
                device.BeginOpenContainer("SaveGameStorage", null, null);

            // Wait for the WaitHandle to become signaled.
            result.AsyncWaitHandle.WaitOne();

            StorageContainer container = device.EndOpenContainer(result);

            // Close the wait handle.
            result.AsyncWaitHandle.Close();

            string filename = "savegame.sav";

            if (!container.FileExists(filename))
            {
                container.Dispose();
                return false;
            }

            Stream stream = container.OpenFile(filename, FileMode.Open);

            if (stream.Length == 0)
            {
                stream.Close();
                container.Dispose();
                return false;
            }

            XDocument doc = XDocument.Load(stream);

            SaveGame data = AttractionLibrary.Globals.Levels.SAVE_GAME_DATA.Value;

            XElement root;

            root = doc.Root.Element("CompletionTimes");
            if (root != null)
            {
                foreach (XElement completion in root.Elements("completed"))
                {
                    data.CompletionTimes[completion.Attribute("level").Value] = float.Parse(completion.Value, CultureInfo.InvariantCulture);
                }
            }

            root = doc.Root.Element("CurrentLevel");
            if (root != null)
            {
                data.CurrentLevel = root.Value;
            }

            root = doc.Root.Element("DeathCount");
            if (root != null)
            {
                data.DeathCount = int.Parse(root.Value);
            }

            root = doc.Root.Element("MusicVolume");
            if (root != null)
            {
                AudioManager.MusicVolume = float.Parse(root.Value, CultureInfo.InvariantCulture);
            }
            root = doc.Root.Element("SoundVolume");
            if (root != null)
            {
                AudioManager.SoundVolume = float.Parse(root.Value, CultureInfo.InvariantCulture);
            }

            root = doc.Root.Element("TheGenderSlider");
            if (root != null)
            {
                data.Gender = float.Parse(root.Value, CultureInfo.InvariantCulture);
            }

            //Save Game exists, continue game should be an option.
            _menuSystem.BuildMainMenu("Continue Game");
            _menuSystem.ResetZoneSelect();
            _menuSystem.ResetLevelSelect();

            stream.Close();
            container.Dispose();
            return true;
        }

        public bool DeleteGame(StorageDevice device)
        {
            SaveGame data = AttractionLibrary.Globals.Levels.SAVE_GAME_DATA.Value;
            if (!AttractionLibrary.Globals.Player.CONTROLLER.Value.CanSaveGame())
            {
                return false;
            }

            IAsyncResult result =
                device.BeginOpenContainer("SaveGameStorage", null, null);

            // Wait for the WaitHandle to become signaled.
            result.AsyncWaitHandle.WaitOne();

            using (StorageContainer container = device.EndOpenContainer(result))
            {
                // Close the wait handle.
                result.AsyncWaitHandle.Close();

                string filename = "savegame.sav";

                if (container.FileExists(filename))
                {
                    container.DeleteFile(filename);
                    return true;
                }
            }

            return false;
        }
    }
}
