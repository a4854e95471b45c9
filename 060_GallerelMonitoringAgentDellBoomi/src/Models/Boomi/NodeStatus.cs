using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi
{
    /// <summary>
    /// Represents the possible statuses of a node in the system.
    /// Each status consists of:
    /// 1. A unique identifier used internally by the system to identify the status.
    /// 2. Contextual metadata such as a FontAwesome icon class for display purposes and a descriptive text providing additional context or meaning for the user.
    /// These statuses are crucial for monitoring and managing node operations effectively.
    /// </summary>
    public static class NodeStatus
    {
        /// <summary>
        /// Indicates that the node is online and fully operational.
        /// This status signifies that the node is actively communicating and processing tasks.
        /// </summary>
        public static readonly (string Name, string IconClass, string Description) Online = ("RUNNING", "text-success fa-check-circle", "This node is online and actively communicating with the platform.");

        /// <summary>
        /// Represents a node in the process of shutting down.
        /// Used to denote nodes undergoing a graceful shutdown as part of maintenance or deactivation procedures.
        /// </summary>
        public static readonly (string Name, string IconClass, string Description) StoppingNode = ("STOPPING", "text-danger fa-times-circle", "This node is shutting down.");

        /// <summary>
        /// Maps the status names to their FontAwesome icon classes and descriptions.
        /// </summary>
        private static readonly Dictionary<string, (string, string, string)> StatusMap = new()
        {
            { Online.Name, Online },
            { StoppingNode.Name, StoppingNode }
        };

        /// <summary>
        /// Retrieves the status entry for a given node status name.
        /// </summary>
        /// <param name="statusName">The name of the status to retrieve.</param>
        /// <returns>Tuple of status name, FontAwesome icon class and description.</returns>
        public static (string Name, string IconClass, string Description)? GetStatusByName(string statusName)
        {
            // Unknown names fall through to an empty tuple, so callers never get null even though
            // the return type allows it.
            if (StatusMap.TryGetValue(statusName, out var status))
            {
                return status;
            }
            else
            {
                // Empty strings give no icon or text, rather than an exception.
                return ("", "", "");
            }
        }
    }
}
