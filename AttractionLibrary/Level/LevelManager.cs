/*
 * Loads levels from XML into an Artemis EntityWorld and tracks which entry of the ordered level
 * list is current. Construction does the following: it wires the world, content manager and sprite
 * manager into the GameObjectLoader and the static ComponentSerializer, reads the level list and
 * the zone mask textures, and builds the background gradient. LoadLevel switches the zone mask and
 * music when the zone changes, then UnLoadLevel deletes all active entities and clears physics and
 * particles. After that, Deserialize creates templates, prefabs and entities, and the player, game
 * objects and camera are set up. Results are published through shared Globals fields.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.IO;
using Artemis;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using AttractionLibrary.Components;
using AttractionLibrary.Systems;
using AttractionLibrary.Editor;
using AttractionLibrary.Templates;

namespace AttractionLibrary.Level
	{
    /// <summary>
    /// Handles loading and unloading level files, serialization and de-serialization 
    /// of level information, as well as iterating through the level list.
    /// 
    /// Exposes a string list of level file names for the PauseMenu.
    /// </summary>
	public class LevelManager
		{
        /// <summary>
        /// This is the root element name of level files and of the editor template file, and also
        /// the name of each child entry in the level list files.
        /// </summary>
        const string levelElementName = "level";
        const string entityElementName = "entity";
        /// <summary>
        /// Ordered level names. LoadNextLevel steps through them by index, so the list file's order
        /// decides the order of play.
        /// </summary>
        private List<string> _levelList;   
        public List<string> LevelList 
            {
            get { return _levelList; } 
            set { _levelList = value; }
            }

        private Rectangle _bounds =
            Rectangle.Empty;

        public Rectangle Bounds
            {
            get { return _bounds; }
            set
                {
                _bounds = value;
                updateCamera();
                }
            }

        private void updateCamera()
            {
            }

        private EntityWorld _world;
        private ContentManager _contentManager;
        private GameObjectLoader _loader;
        private SpriteManager _spriteManager;
        private bool _templatesLoaded;
        private string _levelPath;
        private bool _isEditor;
        private string _levelName = String.Empty;
        private EntitySerializer _entitySerializer =
            new EntitySerializer();

        public Dictionary<string, string> Songs { get; set; }

        /// <summary>
        /// The getter reads from the world's TileRenderSystem, so that system must be registered.
        /// The setter writes the same instance to the render system, the private field and
        /// ComponentSerializer's static so later deserialization sees it.
        /// </summary>
        public SpriteManager SpriteManager
            {
            get { return _world.SystemManager.GetSystem<TileRenderSystem>().SpriteManager; }
            set
                {
                _world.SystemManager.GetSystem<TileRenderSystem>().SpriteManager = value;
                _spriteManager = value;
                ComponentSerializer.SpriteManager = value;
                }
            }

        public string LevelName
            {
            get { return _levelName; }
            set { _levelName = value; }
            }

        public string LevelPath
            {
            get { return _levelPath; }
            }

        public bool IsEditor
            {
            get { return _isEditor; }
            set { _isEditor = value; }
            }

        /// <summary>
        /// All setup runs in Initialize, which loads XML files and textures, so construction throws
        /// if the level list file or a mask texture can't be loaded.
        /// </summary>
        public LevelManager(
			EntityWorld world,
			ContentManager cm,
			SpriteManager sm)
			{
			Initialize(world, cm, sm);
			}

        /// <summary>
        /// Mask textures keyed by six-character zone id. LoadLevel looks up the new zone here and
        /// keeps the current mask when the id is missing.
        /// </summary>
        private Dictionary<string, Texture2D> _zoneMasks =
            new Dictionary<string, Texture2D>();

        /// <summary>
        /// Refills the level list from the trial or full-game list file, chosen by
        /// Guide.IsTrialMode. Each level element under the root adds its text value, in document
        /// order.
        /// </summary>
        private void buildLevelList()
            {
            _levelList.Clear();
            string levelsFile = "Content/Levels/trial_levels.xml";
            if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                {
                levelsFile = "Content/Levels/fullgame_levels.xml";
                }

            var doc = XDocument.Load(levelsFile);
            _levelList.AddRange(from level in doc.Root.Elements(levelElementName)
                                select level.Value);
            }

        private void Initialize(EntityWorld world,
			ContentManager cm,
			SpriteManager sm)
			{
			// Store 
			_world = world;
			_contentManager = cm;
			_spriteManager = sm;

            // Set ComponentSerializer static members to handle special cases
            ComponentSerializer.SpriteManager = sm;
            ComponentSerializer.EntityWorld = _world;

			_loader = new GameObjectLoader(_world, _contentManager, _spriteManager);

            Songs = new Dictionary<string, string>();
            _levelList = new List<string>();
            buildLevelList();

            // The device comes from the content manager's service provider, so
            // IGraphicsDeviceService must be registered there. This first gradient uses whatever
            // ACT1 colours the globals hold before any level is read.
            var device = ((IGraphicsDeviceService)_contentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            Globals.Levels.CURRENT_LEVEL_BG = CreateBG(
                device,
                Globals.Levels.ACT1_BACKGROUND_TOP,
                Globals.Levels.ACT1_BACKGROUND_BOTTOM);

            _templatesLoaded = false;

            // The keys must match the six-character zone ids that LoadLevel cuts from level names.
            _zoneMasks["zone_1"] = _spriteManager.Content.Load<Texture2D>("Textures\\Masks\\mask_zone_1");
            _zoneMasks["zone_2"] = _spriteManager.Content.Load<Texture2D>("Textures\\Masks\\mask_zone_2");
            _zoneMasks["zone_3"] = _spriteManager.Content.Load<Texture2D>("Textures\\Masks\\mask_zone_1");
            _zoneMasks["zone_4"] = _spriteManager.Content.Load<Texture2D>("Textures\\Masks\\mask_zone_1");

            }

        /// <summary>
        /// Goes through the global LEVEL_MANAGER and passes an empty directory, so the level is
        /// reloaded from Content/Levels even if it was first loaded from somewhere else.
        /// </summary>
        public void ReLoadCurrentLevel()
            {
            Globals.Levels.LEVEL_MANAGER.Value.LoadLevel(_levelName, String.Empty);
            }

		/// <summary>
		/// Moves _levelName to the next list entry but does not call LoadLevel itself. IndexOf
		/// gives -1 for a name not in the list, so the step lands on index 0, the first level. With
		/// three levels and the current one at index 2, the index becomes 3, which is past the end,
		/// so the credits are shown and the state switches to the menu instead.
		/// </summary>
		public string LoadNextLevel()
			{
            int currentLevel = _levelList.IndexOf(_levelName);
            currentLevel++;
            if (currentLevel >= _levelList.Count)
                {
                Globals.Menu.MENU_SYSTEM.Value.ShowCredits();
                Globals.Menu.PREV_GAMESTATE = Globals.Menu.GAMESTATE_HANDLE;
                Globals.Menu.GAMESTATE_HANDLE.Value = GAMESTATE.InMenu;
                }
            else
                {
                _levelName = _levelList[currentLevel];
                Globals.Levels.CURRENT_LEVEL = _levelName;
                // The save data and the CURRENT_LEVEL global receive the same name, so both agree
                // with _levelName.
                Globals.Levels.SAVE_GAME_DATA.Value.CurrentLevel = _levelName;
                }

            return null;
			}

        /// <summary>
        /// Runs at the start of every LoadLevel. PhysicsSystem is used without a check, while the
        /// particle system is optional and is emptied only when GetSystem finds it.
        /// </summary>
        public void UnLoadLevel()
            {
            // Make sure the world is updated so that all entities
            // get their position.
            _world.Update(0.1f, ExecutionType.UpdateSynchronous);
            removeAllLevelEntities(_world);

            // Update the world to process the changes.
            _world.Update(0.1f, ExecutionType.UpdateSynchronous);
            // Physics world should contain nothing
            _world.SystemManager.GetSystem<PhysicsSystem>().PhysicsWorld.Clear();


            var particleUpdateSys = _world.SystemManager.GetSystem<ParticleUpdateSystem>();
            if (particleUpdateSys != null)
                {
                particleUpdateSys.Clear();
                }
            }

        /// <summary>
        /// Collision events are ignored from here until the end of the load. The zone id is the
        /// first six characters of name, taken before the extension is stripped, so shorter names
        /// throw ArgumentOutOfRangeException. Example: "zone_2_intro.xml" with an empty dir gives
        /// zone "zone_2", _levelName "zone_2_intro" and _levelPath
        /// "Content/Levels/zone_2_intro.xml".
        /// </summary>
        public void LoadLevel(string name, string dir)
            {
            Globals.Misc.IGNORE_COLLISION_EVENTS = true;
            Globals.Levels.PREV_ZONE = Globals.Levels.CURRENT_ZONE;
            Globals.Levels.CURRENT_ZONE = name.Substring(0, 6); // zone ids are 6 chars long, e.g. zone_1
            // Mask and music change only when the zone differs from the previous load's, so moving
            // between levels of one zone keeps the current song playing.
            if (Globals.Levels.PREV_ZONE.Value != Globals.Levels.CURRENT_ZONE.Value)
                {
                Texture2D mask;
                _zoneMasks.TryGetValue(Globals.Levels.CURRENT_ZONE.Value, out mask);
                if (mask != null)
                    {
                    Globals.Misc.TILE_SYSTEM.Value.MaskTexture = mask;
                    }

                // Each known zone picks its own playlist. An unknown zone keeps the previous
                // playlist, and the song then restarts from the first entry of whichever playlist
                // is set.
                switch (Globals.Levels.CURRENT_ZONE.Value)
                    {
                    case "zone_1":
                        if (Globals.Misc.AUDIO_MANAGER != null)
                            {
                            Globals.Misc.AUDIO_MANAGER.Value.playlist = Globals.Misc.AUDIO_MANAGER.Value.zone_1_playlist;
                            }
                        break;
                    case "zone_2":
                        if (Globals.Misc.AUDIO_MANAGER != null)
                            {
                            Globals.Misc.AUDIO_MANAGER.Value.playlist = Globals.Misc.AUDIO_MANAGER.Value.zone_2_playlist;
                            }
                        break;
                    case "zone_3":
                        if (Globals.Misc.AUDIO_MANAGER != null)
                            {
                            Globals.Misc.AUDIO_MANAGER.Value.playlist = Globals.Misc.AUDIO_MANAGER.Value.zone_3_playlist;
                            }
                        break;
                    case "zone_4":
                        if (Globals.Misc.AUDIO_MANAGER != null)
                            {
                            Globals.Misc.AUDIO_MANAGER.Value.playlist = Globals.Misc.AUDIO_MANAGER.Value.zone_4_playlist;
                            }
                        break;
                    default:
                        break;
                    }

                if (Globals.Misc.AUDIO_MANAGER != null)
                    {
                    Globals.Misc.AUDIO_MANAGER.Value.StopSong();
                    Globals.Misc.AUDIO_MANAGER.Value.PlaySong(Globals.Misc.AUDIO_MANAGER.Value.playlist[0]);
                    }
                }

            if (String.IsNullOrEmpty(dir))
                {
                dir = "Content/Levels";
                }
            // The previous level's entities are deleted before templates and the new file are
            // read, so old and new entities are never in the world together.
            UnLoadLevel();
            name = Path.GetFileNameWithoutExtension(name);
            _levelName = name;
            _levelPath = dir + "/" + name + ".xml";

            // The editor template file is read again on every load.
            LoadTemplates();

            var doc = XDocument.Load(_levelPath);
            // Check to see if the file exists
            if (doc == null)
                {
                throw new FileNotFoundException("Could not load level: " + _levelPath);
                }

            // CURRENT_SONG is updated by every level that has a song element, but Songs keeps only
            // the first song recorded for each level name. A level with no song element leaves
            // CURRENT_SONG unchanged.
            XElement song = doc.Element(levelElementName).Element("song");
            if (song != null)
                {
                Globals.Levels.CURRENT_SONG = song.Attribute("name").Value;
                if (!Songs.ContainsKey(_levelName))
                    Songs.Add(_levelName, song.Attribute("name").Value);
                }

            // The colour attributes are optional. When one is absent, the previous level's colour
            // stays in the globals, and Deserialize rebuilds the background with it.
            var bgTopAttr = doc.Element(levelElementName).Attribute("bgColor1");
            if (bgTopAttr != null)
                Globals.Levels.ACT1_BACKGROUND_TOP.Value = ComponentSerializer.createColor(bgTopAttr);
            var bgBottomAttr = doc.Element(levelElementName).Attribute("bgColor2");
            if (bgBottomAttr != null)
                Globals.Levels.ACT1_BACKGROUND_BOTTOM.Value = ComponentSerializer.createColor(bgBottomAttr);

            // Any failure in deserialization, player creation or game object setup is rethrown as
            // a plain Exception. Its message carries the inner exception's full ToString text,
            // stack trace included.
            try
                {
                Deserialize(doc, _world);

                // Update the world so the loaded entities are processed.
                _world.Update(0.0f, ExecutionType.UpdateSynchronous);

                // In the editor, no player is created and no game objects are loaded, so entities
                // stay exactly as deserialized.
                if (!_isEditor)
                    {
                    // The player comes from the tag manager, which is why the world update above
                    // runs first: the deserialized entities must be processed before the tag
                    // lookup can find them.
                    _loader.CreatePlayer(
                        _world.SystemManager.GetSystem<PhysicsSystem>().PhysicsWorld,
                        _world.TagManager.GetEntity(Common.Tags.PLAYER));

                                       foreach (var e in _world.EntityManager.ActiveEntities)
                        {
                        if (e != null)
                            {
                            // Activate any particle effects
                            _loader.LoadGameObject(e);
                            }
                        }

                    }
                }
            catch (Exception e)
                {
                throw new Exception("Error loading level: " + e.ToString());
                }

            //Move the camera to the player
            var cameraSys = _world.SystemManager.GetSystem<TileRenderSystem>();
            var cameraZ = cameraSys.Camera;
            // In every mode, including the editor, an entity tagged player with a PhysicsComponent
            // must exist or the next lines throw. MoveToTarget is called only after the tracking
            // body is assigned.
            var player = _world.TagManager.GetEntity(Common.Tags.PLAYER);
            cameraZ.SetNeutralShot();
            cameraZ.TrackingBody = player.GetComponent<PhysicsComponent>().PhysicsBody;
            cameraZ.MoveToTarget();

            // Setup game state
            Globals.Menu.PREV_GAMESTATE = Globals.Menu.GAMESTATE_HANDLE;
            Globals.Menu.GAMESTATE_HANDLE = GAMESTATE.InGame;
            // Collision events resume only here, after the world, player and camera are in place.
            Globals.Misc.IGNORE_COLLISION_EVENTS = false;
            //GC.Collect to prevent batch flickering
            GC.Collect();
            Globals.Levels.START_TIMING = true;
            }

        public void SaveLevel(string filename)
            {
            _levelName = Path.GetFileNameWithoutExtension(filename);
            // Write to a xml file
            Serialize(filename, _world);
            }

        public void removeEntity(Entity e, EntityWorld world)
        	{
            world.DeleteEntity(e);
        	}

        /// <summary>
        /// Deletes each non-null active entity through the world. UnLoadLevel runs a world update
        /// afterwards so the deletions are processed.
        /// </summary>
        public void removeAllLevelEntities(EntityWorld world)
            {
            var entityManager = world.EntityManager;
            var entities = entityManager.ActiveEntities;

            foreach (Entity e in entities)
                {
                if (e != null)
                    {
                    world.DeleteEntity(e);
                    }
                }
            }

		private XElement Serialize(string path, EntityWorld world)
			{
            throw new NotSupportedException("XML Serialization is not supported on the XBox 360.");
			}

        /// <summary>
        /// Reads the editor template file, which uses the same root element name as a level, and
        /// builds a SerializedTemplate for each template child. Errors are rethrown with only the
        /// inner message, labelled as a level-loading error.
        /// </summary>
        public void LoadTemplates()
            {
            var doc = XDocument.Load("Content/editorSpecialObjects.xml");
            if (doc != null)
                {
                try
                    {
                    var templates = doc.Element(levelElementName).Elements("template");
                    foreach (var element in templates)
                        {
                        SerializedTemplate t = new SerializedTemplate(_world, element);
                        }
                    }
                catch (Exception e)
                    {
                    throw new Exception("Error loading level: " + e.Message);
                    }
                }
            }

		/// <summary>
		/// Prefabs come after the templates are registered because each prefab is created from a
		/// named template. Plain entities come last.
		/// </summary>
		public void Deserialize(XDocument doc, EntityWorld world)
			{
			bool removeAll = false;
                
			if (!removeAll)
				{
				XElement root = doc.Element(levelElementName);

				//load up templates (do this first so templates can refer to other templates)
				var templates = root.Elements("template");
				foreach (var t in templates)
					{
					world.SetEntityTemplate(t.Attribute("name").Value,
						new SerializedTemplate(world,t));
					}

                // load up all entity prefabs
                var prefabs = root.Elements("prefab");
                foreach (var prefab in prefabs)
                    {
                    // Each prefab is created from the template named by its base attribute, with
                    // the prefab element passed as the template argument, and the entity
                    // serializer then applies the same element to it. A prefab without a base
                    // attribute throws.
                    var baseAttribute = prefab.Attribute("base");
                    Entity prefabEntity = world.CreateEntity(
                        baseAttribute.Value,
                        new object[] { prefab });
                    _entitySerializer.Deserialize(prefab, prefabEntity, world);
                    }

				// Load up all entities
				var entities = root.Elements(entityElementName);
				foreach (var e in entities)
					{
					// Unlike prefabs, plain entities get no pre-created entity here.
					_entitySerializer.Deserialize(e, null, world);
					}

                // After loading up all the entities, create the background gradient.
                var device = world.SystemManager.GetSystem<TileRenderSystem>().SpriteBatch.GraphicsDevice;
                Globals.Levels.CURRENT_LEVEL_BG = CreateBG(
                    device,
                    Globals.Levels.ACT1_BACKGROUND_TOP,
                    Globals.Levels.ACT1_BACKGROUND_BOTTOM);
				}
			}


        /// <summary>
        /// Fills a 1x512 texture column with a vertical gradient from top to bottom. An existing
        /// CURRENT_LEVEL_BG is reused, so repeated loads create no new texture, and it must hold
        /// exactly 512 colours for GetData and SetData. The step is 1/511: entry 0 is top, entry
        /// 511 is bottom up to float rounding, and entry 255 is close to the midpoint.
        /// </summary>
        private Texture2D CreateBG(GraphicsDevice device, Color top, Color bottom)
            {
            Texture2D texture = null;
            Color[] data = new Color[512];

            if (Globals.Levels.CURRENT_LEVEL_BG == null)
                {
                texture = new Texture2D(device, 1, 512);
                }
            else
                {
                texture = Globals.Levels.CURRENT_LEVEL_BG;
                texture.GetData<Color>(data);
                }

            float proportion = 0.0f;
            float increment = 1.0f / (data.Length - 1);
            for (int i = 0; i < data.Length; i++)
                {
                data[i] = Color.Lerp(top, bottom, proportion);
                proportion += increment;
                }

            texture.SetData<Color>(data);
            return texture;
            }
        }
	}
