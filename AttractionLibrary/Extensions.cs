/*
 * Maps a display layer to a parallax vector from Globals.Paralax. Parallax1 and Parallax2 get the
 * far and near background values, the four middle layers share the middle-ground value, and
 * Parallax3 gets the foreground value.
 */
using Microsoft.Xna.Framework;
using Artemis;

namespace AttractionLibrary
{
    public static class Extensions
    {
        public static Vector3 GetParallax(this DISPLAYLAYER layer)
        {
            // Layers not named below fall through and get Vector3.Zero.
            Vector3 paralax = Vector3.Zero;

            switch (layer)
            {
                case DISPLAYLAYER.Parallax1:
                    paralax = (Vector3)Globals.Paralax.BACKGROUND_FAR;
                    break;
                case DISPLAYLAYER.Parallax2:
                    paralax = (Vector3)Globals.Paralax.BACKGROUND_NEAR;
                    break;
                case DISPLAYLAYER.NearBackground:
                case DISPLAYLAYER.Collideable:
                case DISPLAYLAYER.Fill:
                case DISPLAYLAYER.NearForeground:
                    paralax = (Vector3)Globals.Paralax.MIDDLE_GROUND;
                    break;
                case DISPLAYLAYER.Parallax3:
                    paralax = (Vector3)Globals.Paralax.FOREGROUND;
                    break;
            }

            return paralax;
        }
    }
}
