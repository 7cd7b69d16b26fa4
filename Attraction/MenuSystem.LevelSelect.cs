/*
 * Rebuilds the level-select menus from the global level list and the saved completion times, one
 * menu per entry of _zones, replacing whatever menu each zone slot held. Levels are walked in list
 * order across all zones, so a level's lock depends on the level just before it in the whole list,
 * even when that level belongs to the previous zone. Each level button captures its own level name
 * for loading and its own status text, which its highlight action sends to the shared info label.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AttractionLibrary;

namespace Attraction
{
    public partial class MenuSystem
    {
        /// <summary>
        /// Level names are matched against these prefixes; the index of each prefix also selects
        /// the slot of _levelSelectMenus that receives its menu.
        /// </summary>
        static readonly string[] _zones = { "zone_1", "zone_2", "zone_3" };

        /// <summary>
        /// Builds the level menu of each zone: a button per level of the zone, locked until
        /// the level before it is completed, showing the level's best time when highlighted.
        /// </summary>
        public void ResetLevelSelect()
        {
            List<string> levels = Globals.Levels.LEVEL_MANAGER.Value.LevelList;
            // Every level in the list needs an entry here, since both the current and the previous
            // level are looked up by key; a missing one throws KeyNotFoundException. A time above
            // zero counts as completed.
            Dictionary<string, float> times = Globals.Levels.SAVE_GAME_DATA.Value.CompletionTimes;

            for (int zone = 0; zone < _zones.Length; zone++)
            {
                Menu menu = new Menu(_game, MENU_TRANSITION.FADE, _contentManager.Load<Texture2D>("Textures\\GUI\\levelselect_trilo_bg"), new Rectangle(85, 55, 1110, 610), Globals.Menu.BACKGROUNDCOLOR, 1f, 0.7f);
                menu.PlaySwoosh = true;

                menu += new SimpleButton(false, "LEVEL SELECT", _game, null, Globals.Menu.HIGHLIGHTTEXTCOLOR, Globals.Menu.HIGHLIGHTTEXTCOLOR, new Vector2(_spriteBatch.GraphicsDevice.Viewport.Width / 2, 95), false) { Font = Globals.Menu.FONT_BELLEROSE };
                SimpleButton info = new SimpleButton(false, "", _game, null, Globals.Menu.TEXTCOLOR, Globals.Menu.TEXTCOLOR, new Vector2(menu.MenuRect.X + menu.MenuRect.Width - 400, menu.MenuRect.Y + menu.MenuRect.Height - 65), false) { Font = Globals.Menu.FONT_VEGUR };
                menu += info;

                bool first = true;
                string previous = null;
                int number = 0;
                foreach (string level in levels)
                {
                    // This is computed before the zone filter, so previous follows the whole list.
                    // With levels zone_1_a, zone_1_b and zone_2_a and times 12.5, 0 and 0:
                    // zone_1_a is unlocked (it has no previous) and shows its best time. zone_1_b
                    // is unlocked and not completed. zone_2_a, Level 1 of the second menu, is
                    // locked because zone_1_b has no time.
                    bool unlocked = previous == null || times[previous] > 0;
                    previous = level;
                    if (!level.StartsWith(_zones[zone]))
                        continue;

                    string name = level;
                    string text = times[level] > 0 ? "Best time " + FormatTime(times[level]) : (unlocked ? "Not completed" : "Locked");
                    number++;
                    // Locked levels get no action and a gray colour. name and text are
                    // per-iteration locals, so each lambda keeps its own level.
                    menu += new SimpleButton(first, "Level " + number, _game, ALIGN.CENTER, unlocked ? () => { MenuDelegates.LoadLevel(_game, name); } : (System.Action)null,
                        unlocked ? Globals.Menu.TEXTCOLOR.Value : Color.Gray, Globals.Menu.HIGHLIGHTTEXTCOLOR)
                    {
                        HighlightAction = () => { MenuDelegates.DisplayLevelInfo(_game, info, Globals.Menu.TEXTCOLOR, text); }
                    };
                    first = false;
                }

                // first is still true here only when the zone matched no level.
                menu += new SimpleButton(first, "Zone Select", _game, () =>
                {
                    MenuDelegates.LoadMenu(_game, _zoneSelectMenu);
                }, Globals.Menu.TEXTCOLOR, Globals.Menu.HIGHLIGHTTEXTCOLOR, new Vector2(menu.MenuRect.X + 185, menu.MenuRect.Y + menu.MenuRect.Height - 65), true) { Font = Globals.Menu.FONT_VEGUR };

                menu.Initialize(_contentManager);
                // Assumes _levelSelectMenus has a slot for each zone. Clearing the slot first
                // makes repeated calls replace the menu rather than stack new ones.
                _levelSelectMenus[zone].Clear();
                _levelSelectMenus[zone].Add(menu);
            }
        }
    }
}
