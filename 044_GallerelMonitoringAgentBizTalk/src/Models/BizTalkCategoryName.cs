/*
 * Holds category names as fixed display strings. Single labels name resource kinds, instance
 * states and other sections, and combined labels join an instance state to the resource kind it
 * belongs to. The combined labels are built at compile time from the single ones with a private
 * separator, so each reads as state, separator, kind.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    public static class BizTalkCategoryName
    {
        public const string GALLEREL_AGENT = "Gallerel Agent";

        /// <summary>
        /// SPLIT is private and used only to build the combined labels below, so code that takes a
        /// combined label apart must use the same " - " text itself.
        /// </summary>
        private const string SPLIT = " - ";

        /// <summary>
        /// All values are const, so assemblies that use them compile the text in. Changing any base
        /// label or SPLIT changes every combined label built from it, and other assemblies see the
        /// change only after they are rebuilt.
        /// </summary>
        public const string SENDPORT = "Send Port";
        public const string SENDPORTGROUP = "Send Port Group";
        public const string ORCHESTRATION = "Orchestration";
        public const string RECEIVELOCATION = "Receive Location";
        public const string HOSTINSTANCE = "Host Instance";

        /// <summary>
        /// These seven state labels form the left half of the combined labels, and the receive and
        /// send groups below each pair all seven with their kind.
        /// </summary>
        public const string SUSPENDED_INSTANCES_RESUMABLE = "Suspended instance(s) (resumable)";
        public const string SUSPENDED_INSTANCES_NOT_RESUMABLE = "Suspended instance(s) (not resumable)";
        public const string DEHYDRATED_ORCHESTRATION_INSTANCES = "Dehydrated orchestration instance(s)";
        public const string RETRYING_INSTANCES = "Retrying instance(s)";
        public const string ACTIVE_INSTANCES = "Active instance(s)";
        public const string SCHEDULED_INSTANCES = "Scheduled instance(s)";
        public const string READYTORUN_INSTANCES = "Ready to run instance(s)";

        public const string RECEIVEPORT = "Receive Port";
        public const string HEALTHCHECK = "Health Check";
        public const string TRACKING = "Tracking";
        public const string PIPELINE = "Pipeline";
        public const string APPLICATION = "Application";
        public const string SCHEMA = "Schema";
        public const string GROUP = "Group";

        //Receive role
        public const string RECEIVEPORT_SUSPENDED_INSTANCES_RESUMABLE =
            SUSPENDED_INSTANCES_RESUMABLE + SPLIT + RECEIVEPORT;

        /// <summary>
        /// For example, this value is "Suspended instance(s) (not resumable)" + " - " + "Receive
        /// Port", which gives "Suspended instance(s) (not resumable) - Receive Port".
        /// </summary>
        public const string RECEIVEPORT_SUSPENDED_INSTANCES_NOT_RESUMABLE =
            SUSPENDED_INSTANCES_NOT_RESUMABLE + SPLIT + RECEIVEPORT;

        public const string RECEIVEPORT_ACTIVEINSTANCES = ACTIVE_INSTANCES + SPLIT + RECEIVEPORT;

        public const string RECEIVEPORT_DEHYDRATED_ORCHESTRATION_INSTANCES =
            DEHYDRATED_ORCHESTRATION_INSTANCES + SPLIT + RECEIVEPORT;

        public const string RECEIVEPORT_RETRYING_INSTANCES = RETRYING_INSTANCES + SPLIT + RECEIVEPORT;
        public const string RECEIVEPORT_READYTORUN = READYTORUN_INSTANCES + SPLIT + RECEIVEPORT;
        public const string RECEIVEPORT_SCHEDULEDINSTANCES = SCHEDULED_INSTANCES + SPLIT + RECEIVEPORT;

        //Send Port
        public const string SENDPORT_SUSPENDED_INSTANCES_RESUMABLE =
            SUSPENDED_INSTANCES_RESUMABLE + SPLIT + SENDPORT;

        public const string SENDPORT_SUSPENDED_INSTANCES_NOT_RESUMABLE =
            SUSPENDED_INSTANCES_NOT_RESUMABLE + SPLIT + SENDPORT;

        public const string SENDPORT_ACTIVEINSTANCES = ACTIVE_INSTANCES + SPLIT + SENDPORT;

        public const string SENDPORT_DEHYDRATED_ORCHESTRATION_INSTANCES =
            DEHYDRATED_ORCHESTRATION_INSTANCES + SPLIT + SENDPORT;

        public const string SENDPORT_RETRYING_INSTANCES = RETRYING_INSTANCES + SPLIT + SENDPORT;
        public const string SENDPORT_READYTORUN = READYTORUN_INSTANCES + SPLIT + SENDPORT;
        public const string SENDPORT_SCHEDULEDINSTANCES = SCHEDULED_INSTANCES + SPLIT + SENDPORT;

        //Orchestration
        public const string ORCHESTRATION_SUSPENDED_INSTANCES_RESUMABLE =
            SUSPENDED_INSTANCES_RESUMABLE + SPLIT + ORCHESTRATION;

        /// <summary>
        /// The orchestration group has six combined labels, one fewer than each port group, because
        /// it has no not-resumable suspended label.
        /// </summary>
        public const string ORCHESTRATION_ACTIVE_INSTANCES = ACTIVE_INSTANCES + SPLIT + ORCHESTRATION;

        public const string ORCHESTRATION_DEHYDRATED_INSTANCES =
            DEHYDRATED_ORCHESTRATION_INSTANCES + SPLIT + ORCHESTRATION;

        public const string ORCHESTRATION_RETRYING_INSTANCES = RETRYING_INSTANCES + SPLIT + ORCHESTRATION;
        public const string ORCHESTRATION_READYTORUN_INSTANCES = READYTORUN_INSTANCES + SPLIT + ORCHESTRATION;
        public const string ORCHESTRATION_SCHEDULED_INSTANCES = SCHEDULED_INSTANCES + SPLIT + ORCHESTRATION;
    }
}
