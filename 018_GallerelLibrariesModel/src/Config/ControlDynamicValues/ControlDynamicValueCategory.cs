/*
 * Extends Category with an action string and a resource list. It adds a constructor that copies an
 * existing Category's id, texts, deleted flag, audit fields, articles and monitor agent into the
 * new instance. Neither constructor sets Action or Resources, so both start as null.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.ControlDynamicValues;

/// <summary>
/// Represents a dynamic category used for organizing resources, carrying an action to perform.
/// </summary>
/// <remarks>Use this class to group resources under a category. Categories can act as containers for resources.</remarks>
public class ControlDynamicValueCategory : Category
{
    /// <summary>
    /// Initializes a new instance of the ControlDynamicValueCategory class.
    /// </summary>
    public ControlDynamicValueCategory()
    {
    }

    /// <summary>
    /// Initializes a new instance of the ControlDynamicValueCategory class by copying the properties of the specified
    /// category.
    /// </summary>
    /// <param name="category">The Category instance whose properties are used to initialize this ControlDynamicValueCategory instance. Cannot be
    /// null.</param>
    public ControlDynamicValueCategory(Category category)
    {
        // The argument is dereferenced immediately, so passing null throws a
        // NullReferenceException before anything is assigned.
        CategoryId = category.CategoryId;
        Name = category.Name;
        ArtifactRenaming = category.ArtifactRenaming;
        Description = category.Description;
        WebSite = category.WebSite;
        IsDeleted = category.IsDeleted;
        CreatedBy = category.CreatedBy;
        Created = category.Created;
        ChangedBy = category.ChangedBy;
        Changed = category.Changed;
        // Only the properties assigned in this constructor are taken from the source. Any other
        // inherited property keeps its default value in the new instance.
        Articles = category.Articles;
        MonitorAgent = category.MonitorAgent;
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
