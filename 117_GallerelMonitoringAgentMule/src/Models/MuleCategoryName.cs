namespace Gallerel.MonitoringAgent.Mule.Models
{
    /// <summary>
    /// Category names sent in the categoryName parameter of the service operations. Note that
    /// EndPoint maps to the lower-case "Endpoint", so comparisons against the literal text must
    /// match that spelling.
    /// </summary>
    public static class MuleCategoryName
    {
        /// <summary>
        /// The Mule Server category name
        /// </summary>
        public const string Server = "Server";

        /// <summary>
        /// The Mule Application category name
        /// </summary>
        public const string Application = "Application";

        /// <summary>
        /// The Mule Connector category name
        /// </summary>
        public const string Connector = "Connector";

        /// <summary>
        /// The Mule EndPoint category name
        /// </summary>
        public const string EndPoint = "Endpoint";

        /// <summary>
        /// The Mule Flow category name
        /// </summary>
        public const string Flow = "Flow";

        /// <summary>
        /// The Mule Application category name
        /// </summary>
        public const string Mule_Application = "Mule Application";

        /// <summary>
        /// The Mule Server category name
        /// </summary>
        public const string Mule_Server = "Mule Server";

        /// <summary>
        /// The Mule Flow category name
        /// </summary>
        public const string Mule_Flow = "Mule Flow";

        /// <summary>
        /// The Mule Cloud Hub category name
        /// </summary>
        public const string Mule_CloudHub = "Mule Cloud Hub";
    }
}
