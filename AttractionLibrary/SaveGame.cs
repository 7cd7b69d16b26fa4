using System.Collections.Generic;

namespace AttractionLibrary
{
    /// <summary>
    /// The player's progress. A new game has no saved progress: it stands at the first level.
    /// </summary>
    public class SaveGame
    {
        public SaveGame()
        {
            // Levels missing from the dictionary are treated like a time of 0.
            CompletionTimes = new Dictionary<string, float>();
            Gender = 0.5f;
            // With no level manager, CurrentLevel stays null. Otherwise the first level in the
            // list is used.
            if (Globals.Levels.LEVEL_MANAGER != null)
            {
                CurrentLevel = Globals.Levels.LEVEL_MANAGER.Value.LevelList[0];
            }
        }

        /// <summary>
        /// The best time of each level in seconds; 0 while the level is not completed.
        /// </summary>
        public Dictionary<string, float> CompletionTimes { get; private set; }
        public string CurrentLevel { get; set; }
        public int DeathCount { get; set; }
        public float Gender { get; set; }
    }
}
