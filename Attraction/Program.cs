/*
 * Entry point: creates the game, runs one frame, takes an optional single argument as the starting
 * level, then runs the game loop and prints any exception it throws to the console.
 */
using System;

namespace Attraction
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (Game1 game = new Game1())
            {
                game.RunOneFrame();

                if (args.Length == 1)
                {
                    AttractionLibrary.Globals.Levels.CURRENT_LEVEL = args[0];
                }

                try
                {
                    game.Run();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        }
    }
    /// <summary>
    /// Axis selector with two values, X and Y.
    /// </summary>
    public enum Direction
    {
        X,
        Y,
    }
}
