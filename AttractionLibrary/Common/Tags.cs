/*
 * Constant tag names used with the world's tag manager, the way LevelManager finds the player
 * entity.
 */
namespace AttractionLibrary.Common
  {
  /// <summary>
  /// Entity tag names.
  /// </summary>
  public static class Tags
    {
    public const string TIRE = "tire";
    public const string PLAYER = "player";
    public const string GROUND = "ground";
    public const string MAGNET = "magnet";
    public const string MAGNET_BEAM = "magnetBeam";
    }
  }
