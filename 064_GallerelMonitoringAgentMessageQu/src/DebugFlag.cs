namespace Gallerel.MonitoringAgent.MessageQueue
{
    /// <summary>
    /// Handle Debug true/false.
    /// </summary>
    public static class DebugFlag
    {
        /// <summary>
        /// Debug Mode.
        /// </summary>
        public static bool DebugMode { get; set; }
    }
}
