namespace Gallerel.MonitoringAgent.Mule.Models.Constant
{
    /// <summary>
    /// Name constants used to identify CloudHub items.
    /// </summary>
    public static class CloudHubConstants
    {
        /// <summary>
        /// Constant for CloudHub.
        /// </summary>
        public const string CloudHubName = "Cloud Hub";
    }
}
