namespace Gallerel.LogAgent.PickupService
{
    /// <summary>
    /// Process-wide debug switch, set from the settings file's Debug when the settings are loaded. It starts off.
    /// </summary>
    public static class DebugFlag
    {
        public static bool DebugMode { get; set; } = false;
    }
}
