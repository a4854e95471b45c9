namespace Gallerel.MonitoringAgent.LogFileEvents.Models
{
    /// <summary>
    /// Holds a culture name as a string, not a CultureInfo object.
    /// </summary>
    public static class StaticCultureInfo
    {
        /// <summary>
        /// Swedish Culture Info
        /// </summary>
        /// <example>2020-07-09 03:53:20,123</example>
        public static readonly string svSE = "sv-SE"; 
    }
}
