using System;

namespace AttractionLibrary
  {
  /// <summary>
  /// Named renderering layers. This enum determines the order that the 
  /// layers are drawn.
  /// </summary>
  public enum DISPLAYLAYER
    {
    /// <summary>
    /// Members are drawn in declaration order, so inserting one shifts every later value.
    /// ModelLayer shares Collideable's value, so models draw on that layer.
    /// </summary>
    Background, Parallax1, Parallax2, NearBackground, Collideable, Fill, 
    NearForeground, Parallax3, CameraOverlay,
    ModelLayer = Collideable
    }

  /// <summary>
  /// Game state enumerations
  /// </summary>
  public enum GAMESTATE
    {
    InMenu, Loading, InGame, Paused, Initial,
    /// <summary>
    /// Aliases share values with the first five members, so ALIVE, LEVEL and InGame compare equal
    /// and cannot be separate cases in one switch.
    /// </summary>
    MENU = InMenu, INITIALIZATION = Loading, NONE = Initial,
    LEVEL = InGame, ALIVE = InGame, TITLE_INGAME = InGame, LEVEL_INTRO = InGame,
    PAUSE = Paused, PAUSED = Paused, TITLE_PAUSED = Paused
    }

  public enum INPUTDEVICE
    {
    Gamepad, KeyboardMouse,
    GAMEPAD = Gamepad, KEYBOARD_MOUSE = KeyboardMouse
    }

  /// <summary>
  /// The animation state of a player entity.
  /// </summary>
  public enum ANIMATIONSTATE
    {
    IDLE, STARTJUMP, FLOATING, LANDING, RUN
    }

  public enum FadeCancelOptions
    {
    Source, Target, Current
    }
  /// <summary>
  /// Trigger constants.
  /// </summary>
  public enum TRIGGERSTATE { Disabled, Awaiting, Triggered }
  /// <summary>
  /// Trigger Action constants for the current state of a trigger.
  /// </summary>
  public enum TRIGGERACTION
    {
    DoNothing,
    KillPlayer, TeleportEntity,
    MoveEntity, UpdateSpawnPoint, ClearEntityGraphic,
    SwapEntityGraphic, ActivateTrigger, ActivateTimer,
    RestartTimer, PlaySoundEffect, AwardCollectable,
    ChargeMagnet, DischargeMagnet, PopUpBox, PopUpCredits,
    LoadNextLevel, SetCameraZoom, SetCameraOffset,
    AcceleratePlayer, EraseEntity, ToggleParticleSystem,
    MakeDynamic, SpawnPrefab
    }
  /// <summary>
  /// Particle type constants.
  /// </summary>
  public enum PARTICLETYPE
    {
    /// <summary>
    /// Members are looked up by name from strings such as "sparks" and a particle component's Name,
    /// so renaming one breaks those lookups.
    /// </summary>
    NewSmokeyBeam,
    shortSmokeyBeam,
    longSmokeyBeam,
    checkpointParticlesStart,
    checkpointParticles,
    checkpointParticlesEnds,
    beamMeUp,
    magBeam,
    player_splode,
    playerRepel,
    staticCircleMag, 
	triangleMag, 
	triangleMagAttract, 
	triangleMagRepel,
    circleMagAttract,
    circleMagRepel,
    circleMagDual,
    playerBubble,
    roundMag,
    sparks,
    roundMagAttract,
    roundMagRepel,
    swampWater,
    levelLoad
    }
  /// <summary>
  /// Character input constraints. 
  /// </summary>
  public enum PLAYERINPUTSTATE
    {
    Idle, Running, Sprinting, Jumping, Floating, Landing
    }


  /// <summary>
  /// Player Input Control constants.
  /// </summary>
  public enum CONTROLSCHEME
    {
    JUMP, ATTRACT, REPEL, MOVERIGHT, MOVELEFT, AIMSTICK
    }


  public enum MENU_TRANSITION
    {
    None, Slow, Medium, Fast,
    /// <summary>
    /// ULTRAFAST and CUT_TO continue counting after FAST, so they become 4 and 5 (Fast is 3) and
    /// stay distinct.
    /// </summary>
    NONE = None, FADE = Slow, FAST = Fast, ULTRAFAST, CUT_TO
    }

/// <summary>
/// Directional enum
/// </summary>
  public enum DIRECTION
    {
    X, Y
    }

  /// <summary>
  /// Player death effects
  /// </summary>
  public enum DEATH_EFFECT
    {
    Explode, Dissolve, Drown
    }
  }
