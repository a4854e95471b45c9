/*
 * Holds fixed resource names: the agent's own display name, the names of the health checks and the
 * names of the tracking sections.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    public static class BizTalkResourceName
    {
        public const string MONITOR_AGENT = "Monitoring Agent for Microsoft BizTalk Server";

        /// <summary>
        /// The health check names are plain display text with no prefix or separator, unlike the
        /// combined category labels.
        /// </summary>
        public const string HEALTHCHECK_ORPHANED_DTA_SERVICE_INSTANCES = "Orphaned DTA service instances";
        public const string HEALTHCHECK_MESSAGES_WITHOUT_REF_COUNT = "Messages without ref count";
        public const string HEALTHCHECK_MESSAGES_WITH_NEGATIVE_REF_COUNT = "Messages with negative ref count";
        public const string HEALTHCHECK_THROTTLING = "Throttling";
        public const string HEALTHCHECK_SUSPENDED_INSTANCES = "Suspended instances";
        /// <summary>
        /// The text differs from the constant's name, so code matching on the value must look for
        /// "Run-time configuration comparison".
        /// </summary>
        public const string HEALTHCHECK_ASSEMBLIES = "Run-time configuration comparison";
        public const string HEALTHCHECK_BIZTALKCONFIGURATIONOVERVIEW = "BizTalk configuration overview";
        public const string HEALTHCHECK_SPOOLCOUNT = "Spool count";
        public const string HEALTHCHECK_TRACKINGDATACOUNT = "Tracking Data count";
        public const string HEALTHCHECK_TRACKINGFORDEFAULTPIPELINES = "Tracking for default pipelines";
        public const string HEALTHCHECK_SQLAGENTJOBS = "SQL Agent jobs";
        public const string HEALTHCHECK_SSO = "Enterprise SSO";

        /// <summary>
        /// Receive and send ports each have a plain tracking name and a request/response one, while
        /// orchestrations and pipelines have one each.
        /// </summary>
        public const string TRACKING_RECEIVEPORTS = "Receive ports";
        public const string TRACKING_RECEIVEPORTSREQRESP = "Receive ports Request/Response";
        public const string TRACKING_SENDPORTS = "Send Ports";
        public const string TRACKING_SENDPORTSREQRESP = "Send ports Solicit/Response";
        public const string TRACKING_ORCHESTRATIONS = "Orchestrations";
        public const string TRACKING_PIPELINES = "Pipelines";
    }
}
