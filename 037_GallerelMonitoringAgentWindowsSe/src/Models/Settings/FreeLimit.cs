namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings
{
    /// <summary>
    /// Represent a limit that are free, meaning that the check is optional.
    /// </summary>
    public class FreeLimit : Limit
    {
        /// <summary>
        /// The evaluation type, how should the available disk space be evaluated, size or percentage
        /// </summary>
        public FreeEvaluationType EvaluationType { get; set; }

        /// <summary>
        /// The description that will be used if the check fails.
        /// </summary>
        public string Description { get; set; }
    }
}
