namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings
{
    /// <summary>
    /// Represents a network usage limit, such as on total received and transmitted bytes
    /// </summary>
    public class NetworkUsageLimit : Limit
    {
        /// <summary>
        /// Indicates whether the checks are enabled or not
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// The evaluation type, how should the network usage be evaluated
        /// </summary>
        public FreeEvaluationType EvaluationType { get; set; }

        /// <summary>
        /// The duration in seconds that the check should be performed.
        /// </summary>
        public int Duration { get; set; }
    }
}
