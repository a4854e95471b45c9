/*
 * Supplies fixed English descriptions for monitors that count instances per application in each
 * state (suspended resumable or not, dehydrated, active, scheduled, ready-to-run, retrying), plus
 * a few short strings for messages and keys. Each value is a const, so the text is copied into
 * calling assemblies at compile time, and a change takes effect only after they are rebuilt.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.Constants
{
    public static class DescriptionConstants
    {
        public const string SUSPENDED_INSTANCES_RESUMABLE = "Monitor the count of Suspended resumable instances grouped by BizTalk Application name. A large number of suspended instances may bloat your messagebox and decrease performance.";
        public const string SUSPENDED_INSTANCES_NOT_RESUMABLE = "Monitor the count of Suspended not resumable instances grouped by BizTalk Application name. A large number of suspended not resumable instances may bloat your messagebox and decrease performance.";
        public const string DEHYDRATED_ORCHESTRATION_INSTANCES = "Monitor the count of Suspended resumable instances grouped by BizTalk Application name. A large number of suspended instances may bloat your messagebox and decrease performance.";
        public const string ACTIVE_INSTANCES = "Monitor the count of active instances grouped by BizTalk Application name. The service instance is currently in memory." ;
        public const string SCHEDULED_INSTANCES = "Monitor the count of scheduled instances grouped by BizTalk Application name. Scheduled is a ready-to-run sub-state in which a service is ready to process but will commence processing only within a specified window of time (service window). The service window can be specified by the user in the properties dialog box for the port. Outside of that service window, the service is shown as 'scheduled.' Note that when you suspend a scheduled instance and then resume it, the instance goes into a dehydrated state.";
        public const string READYTORUN_INSTANCES = "Monitor the count of ready to run instances grouped by BizTalk Application name. A service instance has received an activation message, but hasn't started yet. When the number of ready-to-run instances continually increases, the resources to process the workload may be insufficient or unavailable.";
        public const string RETRYING_INSTANCES = "Monitor the count of retrying instances grouped by BizTalk Application name. The Send port instance periodically re-tries to send a message, typically because the destination URI is unavailable. Users can set the retry interval and count in the port properties.";
        /// <summary>
        /// A user-facing sentence rather than a monitor description; it points the reader to a
        /// diagnostics file.
        /// </summary>
        public const string CHECK_DIAGNOSTICS_FILE = "Please check the diagnostics file for more information";
        /// <summary>
        /// Unlike the sentences above, this is an identifier, so its exact spelling and casing
        /// matter to any lookup made with it.
        /// </summary>
        public const string UID_SERVICE_INSTANCE_ID = "uidServiceInstanceId";
        /// <summary>
        /// A single lowercase word rather than a description; changing its case changes the result
        /// of any case-sensitive comparison against it.
        /// </summary>
        public const string HEALTHCHECK_EXISTS = "exists";
    }
}
