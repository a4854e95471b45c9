using System;
#if NET481
using System.Web.UI.WebControls;
#endif

using Gallerel.Libraries.Model.Config;

using static Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes;

namespace Gallerel.Libraries.Model.Config.Interfaces
{
    /// <summary>
    /// Represents a base configuration item for monitoring, extending the deletable configuration item with monitor-specific properties.
    /// </summary>
    /// <remarks>Use MonitorItem as the base class for configuration objects that require monitoring capabilities, such as alerting, health checks, or status tracking. This includes a custom artifact name property and support for fetching the identifier of the item.</remarks>
    [Serializable]
    public abstract class MonitorItem : ConfigDeletedItem, IMonitorItem
    {
        /// <summary>
        /// Gets or sets the name of the item.
        /// </summary>
        /// <remarks>This property is required. The maximum allowed length is 256 characters.</remarks>
        [global::System.ComponentModel.DataAnnotations.Required]
        [global::System.ComponentModel.DataAnnotations.StringLength(256)]
        public virtual string Name { get; set; }
        
        /// <summary>
        /// Gets or sets a description that provides additional details about the item.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the URL of the web site associated with this entity.
        /// </summary>
        [global::System.ComponentModel.DataAnnotations.Display(Name = "Web Site")]
        [global::System.ComponentModel.DataAnnotations.StringLength(1024)]
        public string WebSite { get; set; }

        /// <summary>
        /// Gets or sets the custom artifact name used for organization and display of monitor items. Based on rename pattern from Application to Artifact.
        /// </summary>
        [global::System.ComponentModel.DataAnnotations.Display(Name = "Artifact Renaming")]
        [global::System.ComponentModel.DataAnnotations.StringLength(255)]
        public string ArtifactRenaming { get; set; }

        /// <summary>
        /// Retrieves the unique identifier for the current configuration item based on its concrete type.
        /// </summary>
        /// <remarks>This method determines the correct identifier property according to the actual type of the configuration item, enabling consistent identification across all monitor-related types.</remarks>
        /// <returns>The unique identifier of the configuration item, or null if the identifier is not set.</returns>
        /// <exception cref="NotImplementedException">Thrown if the configuration item type is not recognized by the implementation.</exception>
        public override int? GetItemId()
        {
            if (this is Resource resource)
                return resource.ResourceId;

            if (this is Category category)
                return category.CategoryId;

            if (this is Application application)
                return application.ApplicationId;

            if (this is MonitorAgent monitorAgent)
                return monitorAgent.MonitorAgentId;

            throw new NotImplementedException($"Could not find any implementation for monitor type ({GetType()})!! In public abstract class Gallerel.Libraries.Model.Config.Interfaces.MonitorItem");
        }
    }
}
