/*
 * Base for monitoring entities, adding a required name of up to 256 characters, a description, a
 * web site and artifact-renaming text to the soft-delete and audit fields. GetItemId maps the
 * runtime type to the matching id property. It compares exact types rather than testing
 * inheritance, so each supported subclass must be listed by name.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config.Interfaces;

[Serializable]
public abstract class MonitorItem : ConfigDeletedItem, IMonitorItem
{
    /// <summary>
    /// Name
    /// </summary>
    [Required]
    [StringLength(256)]
    public virtual string Name { get; set; }

    /// <summary>
    /// Description
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Intern web site.
    /// </summary>
    [Display(Name = "Web Site")]
    [StringLength(1024)]
    public string WebSite { get; set; }

    /// <summary>
    /// How to replace artifacts in Path (element nn).
    /// </summary>
    [Display(Name = "Artifact Renaming")]
    [StringLength(255)]
    public string ArtifactRenaming { get; set; }
    
    public override int? GetItemId()
    {
        var type = GetType();

        // LiveResource and ControlDynamicValueResource share the Resource branch and are cast to
        // Resource, so they must derive from Resource for the cast to succeed.
        if (type == typeof(Resource) ||
            type == typeof(ResourceExcluded) ||
            type == typeof(Gallerel.Libraries.Model.Api.v4.LiveMonitor.LiveResource) ||
            type == typeof(Gallerel.Libraries.Model.Config.ControlDynamicValues.ControlDynamicValueResource))
        {
            var resorce = (Resource)this;
            return resorce.ResourceId;
        }
        if (type == typeof(Category) ||
            type == typeof(Gallerel.Libraries.Model.Config.ControlDynamicValues.ControlDynamicValueCategory))
        {
            var category = (Category)this;
            return category.CategoryId;
        }
        if (type == typeof(Application) ||
            type == typeof(Gallerel.Libraries.Model.Config.ControlDynamicValues.ControlDynamicValueApplication))
        {
            var application = (Application)this;
            return application.ApplicationId;
        }
        if (type == typeof(MonitorAgent))
        {
            var monitorAgent = (MonitorAgent)this;
            return monitorAgent.MonitorAgentId;
        }

        // Any other type lands here, including a class derived from one of the listed types,
        // because each check uses == on the exact runtime type.
        throw new NotImplementedException($"Could not find any implementation for monitor type ({GetType()})!! In public abstract class Gallerel.Libraries.Model.Config.Interfaces.MonitorItem");

    }
}
