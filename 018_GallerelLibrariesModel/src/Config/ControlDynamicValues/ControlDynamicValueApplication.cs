/*
 * Extends Application with an action string and a resource list. It adds a constructor that copies
 * an existing Application's id, texts, deleted flag, audit fields, articles and monitor agent into
 * the new instance. Neither constructor sets Action or Resources, so both start as null.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.ControlDynamicValues;

/// <summary>
/// Represents a dynamic application configuration that can contain resources and carries an action to perform.
/// </summary>
/// <remarks>Applications can serve as containers for resources. This class provides properties for managing both the application itself and its relationship to resources.</remarks>
public class ControlDynamicValueApplication : Application
{
    /// <summary>
    /// Initializes a new instance of the ControlDynamicValueApplication class.
    /// </summary>
    public ControlDynamicValueApplication()
    {
    }

    /// <summary>
    /// Initializes a new instance of the ControlDynamicValueApplication class by copying the properties of the specified application.
    /// </summary>
    /// <param name="application">The application instance whose properties will be used to initialize this instance. Cannot be null.</param>
    public ControlDynamicValueApplication(Application application)
    {
        // The argument is dereferenced immediately, so passing null throws a
        // NullReferenceException before anything is assigned.
        ApplicationId = application.ApplicationId;
        Name = application.Name;
        ArtifactRenaming = application.ArtifactRenaming;
        Description = application.Description;
        WebSite = application.WebSite;
        IsDeleted = application.IsDeleted;
        CreatedBy = application.CreatedBy;
        Created = application.Created;
        ChangedBy = application.ChangedBy;
        Changed = application.Changed;
        // Only the properties assigned in this constructor are taken from the source. Any other
        // inherited property keeps its default value in the new instance.
        Articles = application.Articles;
        MonitorAgent = application.MonitorAgent;
    }

    /// <summary>
    /// Gets or sets the action to perform on the resource, such as "CreateResource".
    /// </summary>
    public string Action { get; set; }

    /// <summary>
    /// Gets or sets the list of resources associated with the current item.
    /// </summary>
    public List<Resource> Resources { get; set; }
}
