namespace Gallerel.Agent.Azure
{
    /// <summary>
    /// The debug flag.
    /// </summary>
    public static class DebugFlag
    {
        /// <summary>
        /// Gets or sets a value indicating whether debug mode.
        /// </summary>
        public static bool DebugMode { get; set; }
    }
}
