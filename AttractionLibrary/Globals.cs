/*
 * Holds the game's settings and shared objects as static Global fields grouped by subject, so any
 * code can read or replace them without passing references around. Value settings get their
 * starting values from field initialisers through the implicit conversion from T. The shared
 * objects, such as the level manager, save data, audio manager, camera and player entity, start
 * null and must be assigned before use. Reading .Value on an unassigned one throws
 * NullReferenceException, while the implicit conversion to T gives null.
 */
using Artemis;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using AttractionLibrary.Level;
using AttractionLibrary.Systems;

namespace AttractionLibrary
{
    /// <summary>
    /// A global setting: its current value and the value it started with.
    /// Converts to and from its value, so callers may assign and read raw values.
    /// </summary>
    public class Global<T>
    {
        public T Value;
        /// <summary>
        /// Keeps the constructed value while Value is changed in place.
        /// </summary>
        public T Default;

        public Global(T value)
        {
            Value = Default = value;
        }

        /// <summary>
        /// A null Global reads as default(T) instead of throwing.
        /// </summary>
        public static implicit operator T(Global<T> global)
        {
            return global == null ? default(T) : global.Value;
        }

        /// <summary>
        /// Assigning a raw value to a Global field goes through here and creates a new Global.
        /// Default then becomes that value too, and references held to the old object do not see
        /// it. Setting .Value instead keeps the object and its Default.
        /// </summary>
        public static implicit operator Global<T>(T value)
        {
            return new Global<T>(value);
        }
    }

    /// <summary>
    /// Settings and shared state of the game. Distances are in simulation units (metres),
    /// times in milliseconds.
    /// </summary>
    public static class Globals
    {
        public static class Menu
        {
            public static Global<GAMESTATE> GAMESTATE_HANDLE = GAMESTATE.Initial;
            public static Global<GAMESTATE> PREV_GAMESTATE = GAMESTATE.Initial;
            public static Global<MenuSystemInterface> MENU_SYSTEM;
            public static Global<SpriteFont> FONT_BELLEROSE;
            public static Global<SpriteFont> FONT_VEGUR;
            public static Global<Color> BACKGROUNDCOLOR = new Color(1, 8, 18);
            public static Global<Color> TEXTCOLOR = new Color(200, 220, 230);
            public static Global<Color> HIGHLIGHTTEXTCOLOR = new Color(38, 169, 223);
            public static Global<float> OPACITY = 0.85f;
            public static Global<int> MAXNAMELENGTH = 12;
        }

        public static class Player
        {
            public static Global<PlayerIndex> CONTROLLER = PlayerIndex.One;
            public static Global<INPUTDEVICE> INPUT_DEVICE = INPUTDEVICE.Gamepad;
            public static Global<Vector2> SPAWN_POSITION = Vector2.Zero;
            public static Global<Body> TIRE_PHYSICS_BODY;
            public static Global<bool> KILLED = false;
            public static Global<bool> IS_IMMORTAL = false;
            public static Global<float> DEAD_TIME = 0f;
            /// <summary>
            /// In milliseconds, like the other times here.
            /// </summary>
            public static Global<float> DEATH_DURATION = 1500f;
            public static Global<DEATH_EFFECT> DEATH_EFFECT = AttractionLibrary.DEATH_EFFECT.Explode;
            public static Global<float> SPEED = 20f;
            public static Global<float> SPRINTSPEED = 30f;
            public static Global<float> INAIRSPEED = 0.15f;
            public static Global<float> INAIRSPRINTSPEED = 0.2f;
            /// <summary>
            /// Negative because the camera maps world Y onto screen Y without flipping, so upward
            /// is negative Y.
            /// </summary>
            public static Global<float> JUMPFORCE = -11f;
            public static Global<float> MAXTORQUE = 1000f;
            public static Global<float> FRICTION = 1f;
            public static Global<float> LINEARDAMPING = 0.5f;
        }

        public static class Levels
        {
            public static Global<LevelManager> LEVEL_MANAGER;
            public static Global<SaveGame> SAVE_GAME_DATA;
            public static Global<string> CURRENT_LEVEL = string.Empty;
            public static Global<string> CURRENT_ZONE = string.Empty;
            public static Global<string> PREV_ZONE = string.Empty;
            public static Global<string> CURRENT_SONG = string.Empty;
            public static Global<int> CURRENT_LEVEL_DEATH_COUNT = 0;
            public static Global<bool> START_TIMING = false;
            public static Global<Texture2D> CURRENT_LEVEL_BG;
            public static Global<Color> ACT1_BACKGROUND_TOP = new Color(10, 30, 60);
            public static Global<Color> ACT1_BACKGROUND_BOTTOM = new Color(60, 120, 160);
        }

        public static class Misc
        {
            public static Global<AudioManager> AUDIO_MANAGER;
            public static Global<TileRenderSystem> TILE_SYSTEM;
            public static Global<bool> IGNORE_COLLISION_EVENTS = false;
            /// <summary>
            /// Milliseconds per sprite frame: a sprite animation of 10 frames lasts 10 × 33 = 330
            /// ms.
            /// </summary>
            public static Global<int> FRAME_INTERVAL = 33;
            public static Global<int> IDLE_DELAY = 5000;
            /// <summary>
            /// In metres: -1.25 converts to -80 pixels.
            /// </summary>
            public static Global<Vector3> MODEL_OFFSET = new Vector3(0f, -1.25f, 0f);
        }

        public static class Physics
        {
            public static Global<float> INITIAL_GRAVITY = 20f;
            public static Global<float> GROUND_FRICTION = 1f;
            /// <summary>
            /// Six metres is 384 pixels at 64 pixels per metre.
            /// </summary>
            public static Global<float> MAXMAGDISTANCE = 6f;
            public static Global<float> MAXBIGMAGDISTANCE = 12f;
            public static Global<float> MINMAGFORCE = 0.05f;
            public static Global<float> MAXMAGFORCE = 0.6f;
            public static Global<float> PERMEABILITY = 4f;
            public static Global<float> FALLOFF = 1f;
            /// <summary>
            /// A quarter turn, 90 degrees, in radians.
            /// </summary>
            public static Global<float> TRIANGLE_MAG_EFFECT_ANGLE = MathHelper.PiOver2;
        }

        public static class Controls
        {
            public static Global<Buttons> JUMPBUTTON = Buttons.A;
            public static Global<Buttons> SPRINTBUTTON = Buttons.X;
            public static Global<Buttons> RETRY = Buttons.Y;
            public static Global<Buttons> ZOOM_OUT = Buttons.LeftShoulder;
            public static Global<Buttons> MOVELEFT = Buttons.LeftThumbstickLeft;
            public static Global<Buttons> MOVERIGHT = Buttons.LeftThumbstickRight;
            public static Global<Buttons> AIMSTICK = Buttons.RightStick;
            public static Global<bool> IGNORE_INPUT = false;
            public static Global<bool> SPRINTING = false;
        }

        public static class Entities
        {
            public static Global<Entity> PLAYER;
            public static Global<Entity> MAGBEAMTARGET;
        }

        public static class Camera
        {
            public static Global<Camera2D> CAMERA;
        }

        public static class Paralax
        {
            /// <summary>
            /// With X and Y at 0.25, this layer scrolls a quarter as far as the camera: a 640-pixel
            /// camera move shifts it by 160 pixels. MIDDLE_GROUND, at 1, is the layer Camera2D uses
            /// for models and for its default screen-to-world conversion.
            /// </summary>
            public static Global<Vector3> BACKGROUND_FAR = new Vector3(0.25f, 0.25f, 1f);
            public static Global<Vector3> BACKGROUND_NEAR = new Vector3(0.5f, 0.5f, 1f);
            public static Global<Vector3> MIDDLE_GROUND = new Vector3(1f, 1f, 1f);
            public static Global<Vector3> FOREGROUND = new Vector3(1.25f, 1.25f, 1f);
        }

        public static class Audio
        {
            public static Global<float> MUSICVOLUME = 0.7f;
            public static Global<float> EFFECTSVOLUME = 0.8f;
        }
    }
}
