// Stand-in for Farseer Physics: the engine's global settings (only the diagnostics switch the game sets).
namespace FarseerPhysics
{
    public static class Settings
    {
        public static bool EnableDiagnostics;
    }
}
