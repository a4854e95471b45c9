/*
 * Extends Application with an Action string and a list of Resource objects. The second constructor
 * builds one from an existing Application by copying its id, descriptive, soft-delete, audit,
 * Articles and MonitorAgent properties.
 */
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config.ControlDynamicValues;

public class ControlDynamicValueApplication : Application
{
    public ControlDynamicValueApplication()
    {
    }

    /// <summary>
    /// MonitorItem.GetItemId returns ApplicationId for this exact type too, so copying
    /// ApplicationId gives the new object the same item id as its source.
    /// </summary>
    public ControlDynamicValueApplication(Application application)
    {
        this.ApplicationId = application.ApplicationId;
        this.Name = application.Name;
        this.ArtifactRenaming = application.ArtifactRenaming;
        this.Description = application.Description;
        this.WebSite = application.WebSite;
        this.IsDeleted = application.IsDeleted;
        this.CreatedBy = application.CreatedBy;
        this.Created = application.Created;
        this.ChangedBy = application.ChangedBy;
        this.Changed = application.Changed;
        this.Articles = application.Articles;
        this.MonitorAgent = application.MonitorAgent;
    }

    /// <summary>
    /// Neither constructor sets Action or Resources, so both stay null until assigned.
    /// </summary>
    public string Action { get; set; }

    public List<Resource> Resources { get; set; }
}
