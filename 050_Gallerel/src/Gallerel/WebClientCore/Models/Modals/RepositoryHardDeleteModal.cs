using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals
{
    /// <summary>
    /// HTML modal for hard deleting (permanently) repository items.
    /// </summary>
    public class RepositoryHardDeleteModal : StandardViewModal
    {
        /// <summary>
        /// "Monitor Agent", "User", "Group", "Role", "Agent", .. 
        /// </summary>
        public string EntityName { get; set; } = string.Empty;

        /// <summary>
        /// "Monitor Agents", ..
        /// </summary>
        public string EntityNamePlural { get; set; } = string.Empty;

        /// <summary>
        /// "/api/repository/monitoragents/;id..", "/api/repository/agents/{1}/{2}? = {$rootScope.jobs[$index].Model.Agent}, {$rootScope.jobs[$index].Id}" or equivalent.
        /// </summary>
        public string ApiRoute { get; set; } = string.Empty;
    }
}
