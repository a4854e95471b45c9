/*
 * Extends Resource with an action string. It adds a constructor that copies an existing Resource's
 * id, texts, status and expected status codes, deleted flag, audit fields, auto healings, article
 * data, monitor agent, category and application into the new instance. Neither constructor sets
 * Action, so it starts as null.
 */
namespace Gallerel.Libraries.Model.Config.ControlDynamicValues;

/// <summary>
/// Represents a dynamically configurable resource that carries an action to perform, such as creating a new resource.
/// </summary>
/// <remarks>This class extends the standard resource type by adding an action property.</remarks>
public class ControlDynamicValueResource : Resource
{
    /// <summary>
    /// Initializes a new instance of the ControlDynamicValueResource class.
    /// </summary>
    public ControlDynamicValueResource()
    {
    }

    /// <summary>
    /// Initializes a new instance of the ControlDynamicValueResource class by copying the properties of an existing
    /// resource.
    /// </summary>
    /// <param name="resource">The source resource whose property values are used to initialize this instance. Cannot be null.</param>
    public ControlDynamicValueResource(Resource resource)
    {
        // The argument is dereferenced immediately, so passing null throws a
        // NullReferenceException before anything is assigned.
        ResourceId = resource.ResourceId;
        Name = resource.Name;
        ArtifactRenaming = resource.ArtifactRenaming;
        Description = resource.Description;
        ErrorCode = resource.ErrorCode;
        StatusCode = resource.StatusCode;
        LogText = resource.LogText;
        WebSite = resource.WebSite;
        IsDeleted = resource.IsDeleted;
        // The four expected status codes are copied together with the current StatusCode and
        // ErrorCode, so the copy reflects the source's status at the moment of copying.
        ExpectedOkStatusCode = resource.ExpectedOkStatusCode;
        ExpectedWarningStatusCode = resource.ExpectedWarningStatusCode;
        ExpectedErrorStatusCode = resource.ExpectedErrorStatusCode;
        ExpectedUnavailableStatusCode = resource.ExpectedUnavailableStatusCode;
        CreatedBy = resource.CreatedBy;
        Created = resource.Created;
        ChangedBy = resource.ChangedBy;
        Changed = resource.Changed;
        AutoHealings = resource.AutoHealings;
        ArticleCount = resource.ArticleCount;
        Articles = resource.Articles;
        MonitorAgent = resource.MonitorAgent;
        // Category and Application are carried over together with MonitorAgent, so the copy keeps
        // the same parent references as the source. Properties not assigned here keep their
        // defaults.
        Category = resource.Category;
        Application = resource.Application;
    }

    /// <summary>
    /// Gets or sets the action to perform on the resource, such as "CreateResource".
    /// </summary>
    public string Action { get; set; }
}
