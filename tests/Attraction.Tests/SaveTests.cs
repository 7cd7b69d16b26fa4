/*
 * Checks that progress and settings are written to an XML save and read back, that trial mode and
 * sign-in control whether saves can be used, which level list is read in trial and in the full
 * game, and when a Buy Now item is offered. Each test instance points the storage device at its
 * own temporary folder through an environment variable. Dispose turns trial mode back on, signs
 * the player out, clears the variable and deletes the folder, so no state carries into the next
 * test. Some tests read the save file's elements directly, and one writes a save by hand in the
 * same layout.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Attraction;
using AttractionLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace Attraction.Tests
{
    /// <summary>
    /// The tests open the trial gate themselves (full game, a signed-in gamer) and keep the
    /// storage device's containers in a folder of their own.
    /// </summary>
    [Collection("Game")]
    public class SaveTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, and the Guid gives each one a
        /// folder that no other test uses.
        /// </summary>
        private readonly string _storage = Path.Combine(Path.GetTempPath(), "attraction-tests-" + Guid.NewGuid());
        /// <summary>
        /// The save lives in the SaveGameStorage container under the storage root, in a file named
        /// savegame.sav.
        /// </summary>
        private string SaveFile { get { return Path.Combine(_storage, "SaveGameStorage", "savegame.sav"); } }

        public SaveTests()
        {
            // This is set in the constructor, before GameRunner.Start, so the storage device the
            // game uses resolves under this test's folder.
            Environment.SetEnvironmentVariable(StorageDevice.RootVariable, _storage);
        }

        public void Dispose()
        {
            // Trial mode on and no gamer signed in is the closed state that tests which don't call
            // OpenGate start from, as the gate test relies on.
            Guide.SetTrialMode(true);
            Gamer.SignOut(PlayerIndex.One);
            Environment.SetEnvironmentVariable(StorageDevice.RootVariable, null);
            // The folder may not exist if nothing was saved; when it does, it is deleted
            // recursively together with its container.
            if (Directory.Exists(_storage)) Directory.Delete(_storage, true);
        }

        private static void OpenGate(bool allowPurchase = false)
        {
            // Saving needs the full game and a signed-in gamer. allowPurchase only matters to the
            // Buy Now test.
            Guide.SetTrialMode(false);
            Gamer.SignIn(PlayerIndex.One, allowPurchase);
        }

        private static StorageDevice Device()
        {
            // Begin and End are paired at once, with no callback or state, to get a device for
            // direct calls to SaveGame, LoadGame and DeleteGame.
            return StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(PlayerIndex.One, null, null));
        }

        [Fact]
        public void LoadingALevelSavesTheProgressAndTheSettings()
        {
            OpenGate();
            using (Game1 game = GameRunner.Start())
            {
                GameRunner.PlayLevel(game, "zone_1_01");
                SaveGame save = Globals.Levels.SAVE_GAME_DATA;
                save.CompletionTimes["zone_1_01"] = 42.5f;
                save.DeathCount = 3;
                save.Gender = 0.25f;
                game.AudioManager.MusicVolume = 0.3f;
                game.AudioManager.SoundVolume = 0.6f;

                // Loading a level a second time saves the changed values. GameSaveRequested being
                // false afterwards shows that the save request was handled.
                GameRunner.PlayLevel(game, "zone_1_01");
                Assert.False(game.GameSaveRequested);

                XElement root = XDocument.Load(SaveFile).Root;
                // CompletionTimes holds one "completed" element per timed level, with the level
                // name as an attribute and the time as text.
                XElement completed = Assert.Single(root.Element("CompletionTimes").Elements("completed"));
                Assert.Equal("zone_1_01", completed.Attribute("level").Value);
                Assert.Equal("42.5", completed.Value);
                Assert.Equal("zone_1_01", root.Element("CurrentLevel").Value);
                Assert.Equal("3", root.Element("DeathCount").Value);
                Assert.Equal("0.3", root.Element("MusicVolume").Value);
                Assert.Equal("0.6", root.Element("SoundVolume").Value);
                // The gender value is stored under the element name TheGenderSlider.
                Assert.Equal("0.25", root.Element("TheGenderSlider").Value);
            }
        }

        [Fact]
        public void TheStartScreenLoadsTheSaveIntoTheGameAndItsMenus()
        {
            OpenGate();
            Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
            // A hand-written save with times for zones 1 and 2, so that zone 2 should unlock.
            new XElement("SaveGame",
                new XElement("CompletionTimes",
                    new XElement("completed", new XAttribute("level", "zone_1_01"), 30),
                    new XElement("completed", new XAttribute("level", "zone_2_01"), 40)),
                new XElement("CurrentLevel", "zone_2_01"),
                new XElement("DeathCount", 7),
                new XElement("MusicVolume", 0.25),
                new XElement("SoundVolume", 0.5),
                new XElement("TheGenderSlider", 0.75)).Save(SaveFile);

            using (Game1 game = GameRunner.Start())
            {
                MenuSystem menus = game.GameMenuSystem;
                GameRunner.Press(game, Keys.Enter);
                // One frame after Enter on the title screen is enough for the save to be loaded
                // into the game.
                GameRunner.Frame(game);

                SaveGame save = Globals.Levels.SAVE_GAME_DATA;
                Assert.Equal(40f, save.CompletionTimes["zone_2_01"]);
                // zone_3_01 is not in the file but still reads as 0, so levels missing from the
                // save get a time of 0.
                Assert.Equal(0f, save.CompletionTimes["zone_3_01"]);
                Assert.Equal("zone_2_01", save.CurrentLevel);
                Assert.Equal(7, save.DeathCount);
                Assert.Equal(0.75f, save.Gender);
                Assert.Equal(0.25f, game.AudioManager.MusicVolume);
                Assert.Equal(0.5f, game.AudioManager.SoundVolume);

                // The main menu now warns before a new game; zone 2 and its first level are open.
                GameRunner.Idle(game, 1);
                // The main menu is set directly instead of waiting through the splash screens.
                menus.ActiveMenu = menus._mainMenu;
                GameRunner.Press(game, Keys.Enter);
                // With a save loaded, New Game asks for confirmation first, shown by the OK item.
                Assert.Contains("OK", GameRunner.Items(menus.ActiveMenu));
                // Enter dismisses the warning; Down and Enter then open Level Select, as the zone
                // items below show.
                GameRunner.Press(game, Keys.Enter);
                GameRunner.Press(game, Keys.Down);
                GameRunner.Press(game, Keys.Enter);
                GameRunner.Idle(game, 1);
                var zones = GameRunner.ItemsOf(menus.ActiveMenu);
                Assert.NotEqual(Color.Gray, zones[3].FontColor);
                Assert.Equal(Color.Gray, zones[4].FontColor);
                // Right and Enter open the second zone, which is unlocked because zone_2_01 has a
                // time of 40.
                GameRunner.Press(game, Keys.Right);
                GameRunner.Press(game, Keys.Enter);
                GameRunner.Idle(game, 1);
                MenuItem level = GameRunner.ItemsOf(menus.ActiveMenu).Single(item => item.Text == "Level 1");
                Assert.NotEqual(Color.Gray, level.FontColor);
            }
        }

        [Fact]
        public void SaveFilesAreReadOnlyWhenPresentAndDeletedOnRequestAndTheGateHoldsThemShut()
        {
            using (Game1 game = GameRunner.Start())
            {
                StorageDevice device = Device();
                Globals.Levels.LEVEL_MANAGER.Value.LevelName = "zone_1_01";

                // SaveGame refuses in each closed case (trial with no gamer, trial with a gamer,
                // full game with no gamer) and writes no file.
                Assert.False(game.SaveGame(device));
                Gamer.SignIn(PlayerIndex.One, false);
                Assert.False(game.SaveGame(device));
                Guide.SetTrialMode(false);
                Gamer.SignOut(PlayerIndex.One);
                Assert.False(game.SaveGame(device));
                Assert.False(File.Exists(SaveFile));

                OpenGate();
                // LoadGame fails both when there is no save file and when the file is empty.
                Assert.False(game.LoadGame(device));
                Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
                File.WriteAllText(SaveFile, "");
                Assert.False(game.LoadGame(device));

                // A fresh save then loads, but turning trial mode back on blocks loading even
                // though the file is there.
                Assert.True(game.SaveGame(device));
                Assert.True(game.LoadGame(device));
                Guide.SetTrialMode(true);
                Assert.False(game.LoadGame(device));
                Guide.SetTrialMode(false);

                // DeleteGame returns true only when there was a file to delete.
                Assert.True(game.DeleteGame(device));
                Assert.False(File.Exists(SaveFile));
                Assert.False(game.DeleteGame(device));
            }
        }

        [Fact]
        public void TheFullGameReadsItsOwnLevelListAndTheTrialTheOther()
        {
            // The content is copied so that fullgame_levels.xml can be replaced without touching
            // the build output.
            string folder = Path.Combine(_storage, "game");
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Content"), "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(folder, Path.GetRelativePath(AppContext.BaseDirectory, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // The list is written in reverse order, so the order that comes back shows which list
            // was read.
            string[] full = { "zone_3_01", "zone_2_01", "zone_1_01" };
            new XElement("levels", full.Select(name => new XElement("level", name))).Save(Path.Combine(folder, "Content", "Levels", "fullgame_levels.xml"));

            using (Game1 game = GameRunner.Start(folder))
            {
                // In trial mode the game reads the other list from the copied content, in the
                // order zone 1, 2, 3.
                Assert.Equal(new[] { "zone_1_01", "zone_2_01", "zone_3_01" }, Globals.Levels.LEVEL_MANAGER.Value.LevelList);
            }
            Guide.SetTrialMode(false);
            using (Game1 game = GameRunner.Start(folder))
            {
                // In the full game, the list written above comes back in its written order.
                Assert.Equal(full, Globals.Levels.LEVEL_MANAGER.Value.LevelList);
            }
        }

        [Fact]
        public void BuyNowIsOfferedOnlyInTheTrialToAGamerWhoMayBuyAndOpensTheMarketplace()
        {
            using (Game1 game = GameRunner.Start())
            {
                MenuSystem menus = game.GameMenuSystem;
                // The main menu is rebuilt in three cases without Buy Now: no gamer, a gamer who
                // may not buy, and a gamer who may buy but in the full game.
                menus.BuildMainMenu("");
                Assert.DoesNotContain("Buy Now", GameRunner.Items(menus._mainMenu));
                Gamer.SignIn(PlayerIndex.One, false);
                menus.BuildMainMenu("");
                Assert.DoesNotContain("Buy Now", GameRunner.Items(menus._mainMenu));
                OpenGate(true);
                menus.BuildMainMenu("");
                Assert.DoesNotContain("Buy Now", GameRunner.Items(menus._mainMenu));

                Guide.SetTrialMode(true);
                menus.BuildMainMenu("");
                // Only trial mode together with a gamer who may buy adds Buy Now, placed just
                // before Exit.
                Assert.Equal(new[] { "New Game", "Level Select", "Options", "Buy Now", "Exit" }, GameRunner.Items(menus._mainMenu));
                // Comparing the marketplace count before and after shows that selecting Buy Now
                // opens the marketplace exactly once.
                int shown = Guide.MarketplaceShownCount;
                menus.ActiveMenu = menus._mainMenu;
                for (int i = 0; i < 3; i++)
                {
                    // Three Down presses reach Buy Now, the fourth item.
                    GameRunner.Press(game, Keys.Down);
                }
                GameRunner.Press(game, Keys.Enter);
                Assert.Equal(shown + 1, Guide.MarketplaceShownCount);
            }
        }
    }
}
