/*
 * Holds action names, and the descriptions shown for them, as fixed strings.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.Constants
{
    public static class ActionConstants
    {
        public const string START = "Start";
        public const string ENLIST = "Enlist";
        public const string UNENLIST = "Unenlist";

        /// <summary>
        /// Suspend-all appears twice: once as a spaced label and once spelled exactly like the
        /// SuspendAllInstances service operation.
        /// </summary>
        public const string SUSPEND_ALL = "Suspend all";
        public const string SUSPEND_ALL_INSTANCES = "SuspendAllInstances";

        /// <summary>
        /// The spaced label here pairs with EDIT_THRESHOLD_CONFIG_DESCRIPTION below.
        /// </summary>
        public const string EDIT_THRESHOLDS = "Edit thresholds";

        public const string START_RESOURCE_DESCRIPTION = "Start the resource";
        public const string STOP_RESOURCE_DESCRIPTION = "Stop the resource";
        public const string DISPLAY_ADDITIONAL_INFO_DESCRIPTION = "Display additional information about selected resource";
        public const string EDIT_THRESHOLD_CONFIG_DESCRIPTION = "Edit threshold configuration for BizTalk application.";
    }
}
