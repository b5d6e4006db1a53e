// Stand-in for Farseer Physics (not served by any registry here): global switches the game sets.
namespace FarseerPhysics
{
    public static class Settings
    {
        public static bool ContinuousPhysics = true;
        public static bool EnableDiagnostics = true;
    }
}
