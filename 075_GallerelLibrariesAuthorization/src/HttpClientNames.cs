namespace Gallerel.Libraries.Authorization
{

    /// <summary>
    /// Named Http Clients
    /// </summary>
    public static class HttpClientNames
    {
        /// <summary>
        /// WebApiClient | Web API Client for Calling WebApi with API Key
        /// </summary>
        public const string WebApiClient = "WebApiClient";

        /// <summary>
        /// LogApiClient | Log Api Client for Calling Log api
        /// </summary>
        public const string LogApiClient = "LogApiClient";

        /// <summary>
        /// ApiConnectionManagerClient
        /// </summary>
        public const string ApiConnectionManagerClient = "ApiConnectionManagerClient";

        /// <summary>
        /// MonitorAgentProbeClient
        /// </summary>
        public const string MonitorAgentProbeClient = "MonitorAgentProbeClient";

        /// <summary>
        /// ProductKeyValidationClient
        /// </summary>
        public static string ProductKeyValidationClient = "ProductKeyValidationClient";

    }
}
