/*
 * Declares KeyHandler with an empty nested KeyFilter class; neither has members.
 */
using Microsoft.Xna.Framework.Input;

namespace Attraction
{
    class KeyHandler
    {
        public class KeyFilter
        {
        }
    }

}
