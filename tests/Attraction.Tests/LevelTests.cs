/*
 * End-to-end tests that start a real Game1 through GameRunner and drive it the way a player would.
 * Each test loads a level by name as the command line does, presses keys in the menu system, holds
 * keyboard keys, presses mouse buttons on the display, and then runs frames until some state is
 * reached. Every test shares the "Game" collection and disposes its game at the end of its using
 * block, so only one game runs at a time and each starts from the globals that GameRunner.Start
 * resets. Assertions read the game's globals, menus, audio manager and physics bodies directly.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Attraction;
using AttractionLibrary;
using AttractionLibrary.Animation;
using AttractionLibrary.Components;
using AttractionLibrary.Editor;
using AttractionLibrary.Systems;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Attraction.Tests
{
    /// <summary>
    /// The collection is defined in GameRunner.cs with parallelization off. That matters because
    /// these tests change state shared by the whole process: the working directory, static globals,
    /// the keyboard keys the game reads and the mouse on the display.
    /// </summary>
    [Collection("Game")]
    public class LevelTests
    {
        [Fact]
        public void CommandLineLevelStartsTheGameInThatLevel()
        {
            // Start makes the output folder the working directory so relative Content/ paths
            // resolve, clears the level globals, and runs one frame before handing the game back.
            using (Game1 game = GameRunner.Start())
            {
                // PlayLevel sets CURRENT_LEVEL, then runs up to 600 frames until the game state is
                // LEVEL and no menu is open; otherwise the test fails there.
                GameRunner.PlayLevel(game, "zone_2_01");
                Assert.Equal("zone_2_01", Globals.Levels.LEVEL_MANAGER.Value.LevelName);
                Assert.NotNull(GameRunner.Player);
                // Assert.Same requires the playing list to be the zone 2 list object itself, not
                // an equal copy.
                Assert.Same(game.AudioManager.zone_2_playlist, game.AudioManager.playlist);
                Assert.True(game.AudioManager.PlaylistPlaying);

                SpriteManager sprites = Globals.Levels.LEVEL_MANAGER.Value.SpriteManager;
                // A name is looked up without its ".png" extension, and the part after the colon
                // stays in the sprite's name, so "potatoHead.png:top" becomes "potatoHead:top".
                Assert.Equal("potatoHead:top", sprites.Load("potatoHead.png:top").Name);
                Assert.Equal("AngleTile", sprites.Load("AngleTile.png").Name);
                // A frame name the AngleTile entry does not resolve comes back as the very sprite
                // stored under "potatoHead".
                Assert.Same(sprites["potatoHead"], sprites.Load("AngleTile:nothing"));
                Assert.Equal("AngleTile", sprites.Load("AngleTile.png").Path);
                Color[] gradient = new Color[512];
                Globals.Levels.CURRENT_LEVEL_BG.Value.GetData(gradient);
                // The level's background texture is read into 512 colours, and its last texel must
                // match ACT1_BACKGROUND_BOTTOM. The 0.01 bound is a distance between RGBA vectors
                // in the 0 to 1 range, so it allows for byte rounding.
                Assert.True(Vector4.Distance(((Color)Globals.Levels.ACT1_BACKGROUND_BOTTOM).ToVector4(), gradient[511].ToVector4()) < 0.01f);

                // A pack's blank line is skipped, and its sprites keep the pack's path.
                File.WriteAllText("Content/Textures/blankLines.txt", "dot = 1 2 3 4\n\n");
                // The finally block deletes the written pack even when an assertion fails, so
                // later tests see the Content folder unchanged.
                try
                {
                    sprites.LoadPack("blankLines");
                    // The pack line "dot = 1 2 3 4" gives the sprite's source rectangle as X 1, Y
                    // 2, width 3 and height 4.
                    Assert.Equal(new Rectangle(1, 2, 3, 4), sprites["dot"].SourceRectangle);
                    Assert.Equal("blankLines", sprites["dot"].Path);
                }
                finally
                {
                    File.Delete("Content/Textures/blankLines.txt");
                }

                // The player's animation component is written into an "entity" element and its
                // child is read back with no content manager, and the copy must again use the
                // skinned-model player. The second half checks that a component read from an empty
                // element writes no startAnimation attribute.
                XElement saved = ComponentSerializer.Serialize(new XElement("entity"), GameRunner.Player.GetComponent<AnimationComponent>());
                AnimationComponent copy = (AnimationComponent)ComponentSerializer.Deserialize(saved.Element("AnimationComponent"), null);
                Assert.IsType<SkinnedModelAnimationPlayer>(copy.AnimationPlayer);
                AnimationComponent unstarted = (AnimationComponent)ComponentSerializer.Deserialize(new XElement("AnimationComponent"), null);
                Assert.Null(ComponentSerializer.Serialize(new XElement("entity"), unstarted).Element("AnimationComponent").Attribute("startAnimation"));
            }
        }

        [Fact]
        public void NewGameShowsTheLoadingScreenThenTheFirstLevel()
        {
            using (Game1 game = GameRunner.Start())
            {
                // GoToMainMenu presses Enter four times, idling a second after each, and asserts
                // that the main menu is then active.
                GameRunner.GoToMainMenu(game);
                // The menu updates sent by Press and Idle go to the menu system alone, so a full
                // game frame runs here before the playlist is checked.
                GameRunner.Frame(game);
                Assert.Same(game.AudioManager.main_menu_playlist, game.AudioManager.playlist);
                Assert.True(game.AudioManager.PlaylistPlaying);

                // Enter on the main menu's selected item must leave a menu holding the single item
                // "Loading..." after one frame.
                GameRunner.Press(game, Keys.Enter);
                GameRunner.Frame(game);
                Assert.Equal(new[] { "Loading..." }, GameRunner.Items(game.GameMenuSystem.ActiveMenu));

                // Frame also runs the graphics work that the level loader's thread hands to
                // MonoGame, so frames keep running until the first level is in place.
                GameRunner.RunUntil(game, () => GameRunner.InLevel() && game.GameMenuSystem.ActiveMenu == null);
                Assert.Equal("zone_1_01", Globals.Levels.LEVEL_MANAGER.Value.LevelName);
            }
        }

        [Fact]
        public void NewGameOverASavedLevelWarnsFirst()
        {
            using (Game1 game = GameRunner.Start())
            {
                MenuSystem menus = game.GameMenuSystem;
                // The save now points at a later level, and rebuilding the main menu with
                // "Continue Game" makes starting a new game overwrite that save.
                Globals.Levels.SAVE_GAME_DATA.Value.CurrentLevel = "zone_2_01";
                menus.BuildMainMenu("Continue Game");
                GameRunner.GoToMainMenu(game);

                GameRunner.Press(game, Keys.Enter);
                // Enter opens a warning whose items after its first are Cancel and OK. Cancel is
                // selected at first, so the next Enter goes back to the main menu.
                Assert.Equal(new[] { "Cancel", "OK" }, GameRunner.Items(menus.ActiveMenu).Skip(1));
                GameRunner.Press(game, Keys.Enter);
                Assert.Same(menus._mainMenu, menus.ActiveMenu);

                GameRunner.Press(game, Keys.Enter);
                GameRunner.Press(game, Keys.Down);
                // Enter reopens the warning, Down moves to OK, and Enter confirms. The save is
                // reset to zone_1_01 at once, before any frame runs, and that level is loaded
                // afterwards.
                GameRunner.Press(game, Keys.Enter);
                Assert.Equal("zone_1_01", Globals.Levels.SAVE_GAME_DATA.Value.CurrentLevel);
                GameRunner.RunUntil(game, () => GameRunner.InLevel() && menus.ActiveMenu == null);
                Assert.Equal("zone_1_01", Globals.Levels.LEVEL_MANAGER.Value.LevelName);
            }
        }

        [Fact]
        public void PlayerRunsSprintsJumpsFromTheGroundAndUsesMagnets()
        {
            using (Game1 game = GameRunner.Start())
            {
                GameRunner.PlayLevel(game, "zone_3_01");
                // Thirty frames pass after the level starts before the position is taken, and
                // start is where the runs below begin again.
                GameRunner.Frames(game, 30);
                Vector2 start = GameRunner.PlayerPosition;
                Body body = GameRunner.Player.GetComponent<PhysicsComponent>().PhysicsBody;

                // Hold replaces the whole set of held keys until it is called again. Ten frames of
                // D alone must give a rightward speed above 3 and a position right of start.
                GameRunner.Hold(Keys.D);
                GameRunner.Frames(game, 10);
                float run = body.LinearVelocity.X;
                Assert.True(run > 3f && GameRunner.PlayerPosition.X > start.X, "ran at " + run);

                GameRunner.MovePlayer(start.X, start.Y);
                // MovePlayer puts the player back at start and at rest. With LeftShift held as
                // well, the speed must be over 1.2 times the plain run: a run of 4 needs a sprint
                // above 4.8.
                GameRunner.Hold(Keys.D, Keys.LeftShift);
                GameRunner.Frames(game, 10);
                Assert.True(body.LinearVelocity.X > run * 1.2f, "sprinted at " + body.LinearVelocity.X);

                // Starting at x 20 leaves room to run left, where the velocity must be below -3.
                GameRunner.MovePlayer(20f, start.Y);
                GameRunner.Hold(Keys.A);
                GameRunner.Frames(game, 10);
                Assert.True(body.LinearVelocity.X < -3f && GameRunner.PlayerPosition.X < 20f);

                // Hold with no keys releases them all, and after 30 frames the camera must be
                // centred within one unit of the player.
                GameRunner.Hold();
                GameRunner.Frames(game, 30);
                Camera2D camera = Globals.Camera.CAMERA;
                Assert.True(Vector2.Distance(camera.Position, GameRunner.PlayerPosition) < 1f);

                float ground = GameRunner.PlayerPosition.Y;
                GameRunner.Hold(Keys.Space);
                GameRunner.Frames(game, 1);
                GameRunner.Hold();
                // Space is held for one frame and then released, and up to 30 frames may pass
                // until the player is over a unit above the ground. Up is smaller Y, and rising
                // holds the vertical speed at that moment.
                GameRunner.RunUntil(game, () => GameRunner.PlayerPosition.Y < ground - 1f, 30);
                float rising = body.LinearVelocity.Y;
                GameRunner.Hold(Keys.Space);
                GameRunner.Frames(game, 1);
                GameRunner.Hold();
                // A second Space while airborne must add no upward speed, so the vertical velocity
                // only keeps growing toward falling.
                Assert.True(body.LinearVelocity.Y > rising, "no jump in the air");

                // The dual magnet hangs at (12, 5): pull toward it and push from it, in the air beside it.
                foreach (int button in new[] { 1, 3 })
                {
                    // The player is placed 2.5 units left of the magnet. The left button (1) must
                    // pull them over 0.3 units right, and the right button (3) must push them over
                    // 0.3 units left.
                    GameRunner.MovePlayer(9.5f, 5f);
                    GameRunner.MouseButton(game, button, true);
                    try
                    {
                        // MouseButton already ran two frames after pressing, so the move is
                        // measured after five frames with the button held.
                        GameRunner.Frames(game, 3);
                        float moved = GameRunner.PlayerPosition.X - 9.5f;
                        Assert.True(button == 1 ? moved > 0.3f : moved < -0.3f, "button " + button + " moved " + moved);
                    }
                    finally
                    {
                        // The button is released even when the assertion fails, so it is not left
                        // held on the display for later tests.
                        GameRunner.MouseButton(game, button, false);
                    }
                }

                TileRenderSystem tiles = Globals.Misc.TILE_SYSTEM;
                tiles.CameraZoomOut();
                // Zooming out halves the camera zoom from 1 to 0.5, and zooming in restores it.
                Assert.Equal(0.5f, camera.Zoom);
                tiles.CameraZoomIn();
                Assert.Equal(1f, camera.Zoom);
            }
        }

        [Fact]
        public void LevelTriggersShowPopupsMoveTheSpawnSetTheCameraAndKill()
        {
            using (Game1 game = GameRunner.Start())
            {
                MenuSystem menus = game.GameMenuSystem;
                GameRunner.PlayLevel(game, "zone_1_01");
                // Platform_1's position is kept now so the end of the test can show that it moved
                // more than a unit to the right meanwhile.
                Vector2 platform = GameRunner.Tagged("platform_1").GetComponent<PhysicsComponent>().Position;

                GameRunner.MovePlayer(6f, 9f);
                // Moving to (6, 9) enters a popup trigger, and the popup opens as a menu within 60
                // frames. Enter closes it at once.
                GameRunner.RunUntil(game, () => menus.ActiveMenu != null, 60);
                Assert.StartsWith("Hold the left mouse button", GameRunner.Items(menus.ActiveMenu)[0]);
                GameRunner.Press(game, Keys.Enter);
                Assert.Null(menus.ActiveMenu);

                GameRunner.MovePlayer(14f, 9f);
                // The spawn trigger at x 14 stores (14, 9.25), not the player's own position, as
                // the spawn point.
                GameRunner.RunUntil(game, () => PlayerInputSystem.SpawnPosition == new Vector2(14f, 9.25f), 60);

                Camera2D camera = Globals.Camera.CAMERA;
                GameRunner.MovePlayer(20f, 9f);
                // The camera trigger at x 20 must first set zoom 0.75 and offset (0, -2), and
                // then, within 240 more frames, go back to zoom 1 and no offset.
                GameRunner.RunUntil(game, () => camera.Zoom == 0.75f && camera.Offset == new Vector2(0, -2), 60);
                GameRunner.RunUntil(game, () => camera.Zoom == 1f && camera.Offset == Vector2.Zero, 240);

                int deaths = Globals.Levels.SAVE_GAME_DATA.Value.DeathCount;
                GameRunner.MovePlayer(28f, 9.2f);
                // The kill trigger at (28, 9.2) adds one death to the save, and a "splosion"
                // entity exists while KILLED is set.
                GameRunner.RunUntil(game, () => Globals.Player.KILLED, 60);
                Assert.Equal(deaths + 1, Globals.Levels.SAVE_GAME_DATA.Value.DeathCount);
                Assert.NotNull(GameRunner.Tagged("splosion"));
                GameRunner.RunUntil(game, () => !Globals.Player.KILLED, 150);
                Assert.Null(GameRunner.Tagged("splosion"));
                // Within 150 frames KILLED clears, the explosion entity is gone, and the player is
                // back within a unit of the spawn point set at x 14.
                Assert.True(Vector2.Distance(new Vector2(14f, 9f), GameRunner.PlayerPosition) < 1f);

                Assert.True(GameRunner.Tagged("platform_1").GetComponent<PhysicsComponent>().Position.X > platform.X + 1f);
            }
        }

        [Fact]
        public void EndTriggerShowsTheRecapThenTheNextLevelAndAfterTheLastTheCredits()
        {
            using (Game1 game = GameRunner.Start())
            {
                MenuSystem menus = game.GameMenuSystem;
                GameRunner.PlayLevel(game, "zone_2_01");
                GameRunner.MovePlayer(22f, 9f);
                GameRunner.RunUntil(game, () => Globals.Menu.GAMESTATE_HANDLE.Value == GAMESTATE.PAUSE, 60);
                // The recap opens with the game state PAUSE, which is a different value from the
                // PAUSED that the in-game menu uses below.
                Assert.Equal(new[] { "Level Complete", "x 0" }, GameRunner.Items(menus.ActiveMenu).Take(2));

                GameRunner.Press(game, Keys.Enter);
                // Enter on the recap loads zone_3_01 and records a completion time for zone_2_01
                // that is above zero.
                GameRunner.RunUntil(game, () => GameRunner.InLevel() && menus.ActiveMenu == null && Globals.Levels.LEVEL_MANAGER.Value.LevelName == "zone_3_01");
                Assert.True(Globals.Levels.SAVE_GAME_DATA.Value.CompletionTimes["zone_2_01"] > 0);

                GameRunner.MovePlayer(22f, 9f);
                GameRunner.RunUntil(game, () => Globals.Menu.GAMESTATE_HANDLE.Value == GAMESTATE.PAUSE, 60);
                GameRunner.Press(game, Keys.Enter);
                // Here zone_3_01's recap, after Enter, leads to a menu whose items after its first
                // are only "Next". Three Enters, with a second of idling after each, then lead to
                // the main menu in the MENU state.
                Assert.Equal(new[] { "Next" }, GameRunner.Items(menus.ActiveMenu).Skip(1));
                for (int i = 0; i < 3; i++)
                {
                    GameRunner.Press(game, Keys.Enter);
                    GameRunner.Idle(game, 1);
                }
                Assert.Same(menus._mainMenu, menus.ActiveMenu);
                Assert.Equal(GAMESTATE.MENU, Globals.Menu.GAMESTATE_HANDLE.Value);
            }
        }

        [Fact]
        public void InGameMenuResumesRetriesOpensOptionsQuitsAndExits()
        {
            using (Game1 game = GameRunner.Start())
            {
                MenuSystem menus = game.GameMenuSystem;
                bool exiting = false;
                // Exiting is raised when the game is told to exit, and the flag lets the last step
                // see this without running the game loop further.
                game.Exiting += (sender, args) => exiting = true;
                GameRunner.PlayLevel(game, "zone_2_01");
                Vector2 start = GameRunner.PlayerPosition;

                GameRunner.Press(game, Keys.Escape);
                // Escape in a level opens the in-game menu with five items and sets PAUSED, and
                // Enter on Resume, selected first, closes it.
                Assert.Equal(new[] { "Resume Play", "Retry Current Level", "Options", "Quit To Main Menu", "Exit Game" }, GameRunner.Items(menus.ActiveMenu));
                Assert.Equal(GAMESTATE.PAUSED, Globals.Menu.GAMESTATE_HANDLE.Value);
                GameRunner.Press(game, Keys.Enter);
                Assert.Null(menus.ActiveMenu);
                Assert.True(GameRunner.InLevel());

                GameRunner.MovePlayer(15f, 9f);
                GameRunner.Press(game, Keys.Escape);
                GameRunner.Press(game, Keys.Down);
                // Retry reloads the level, and the player, moved to (15, 9), must return within a
                // unit of the start place.
                GameRunner.Press(game, Keys.Enter);
                GameRunner.RunUntil(game, () => GameRunner.InLevel() && menus.ActiveMenu == null);
                Assert.True(Vector2.Distance(start, GameRunner.PlayerPosition) < 1f);

                GameRunner.Press(game, Keys.Escape);
                Menu inGame = menus.ActiveMenu;
                GameRunner.Press(game, Keys.Down);
                // The in-game menu keeps its last selection between openings. Retry left it on the
                // second item, so one Down reaches Options.
                GameRunner.Press(game, Keys.Enter);
                GameRunner.Idle(game, 1);
                Assert.Contains("OPTIONS", GameRunner.Items(menus.ActiveMenu));
                for (int i = 0; i < 3; i++)
                {
                    GameRunner.Press(game, Keys.Down);
                }
                // Three Downs and Enter leave the options menu, and the very same in-game menu
                // object must be active again.
                GameRunner.Press(game, Keys.Enter);
                GameRunner.Idle(game, 1);
                Assert.Same(inGame, menus.ActiveMenu);

                GameRunner.Press(game, Keys.Down);
                // One Down from Options reaches Quit To Main Menu, which returns the game state to
                // MENU.
                GameRunner.Press(game, Keys.Enter);
                Assert.Same(menus._mainMenu, menus.ActiveMenu);
                Assert.Equal(GAMESTATE.MENU, Globals.Menu.GAMESTATE_HANDLE.Value);

                GameRunner.PlayLevel(game, "zone_2_01");
                GameRunner.Press(game, Keys.Escape);
                GameRunner.Press(game, Keys.Down);
                GameRunner.Press(game, Keys.Enter);
                // The kept selection is on Quit, so Down reaches Exit Game, and the Exiting event
                // must fire within 5 frames.
                GameRunner.RunUntil(game, () => exiting, 5);
            }
        }
    }
}
