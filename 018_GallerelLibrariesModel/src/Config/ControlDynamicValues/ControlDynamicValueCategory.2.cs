/*
 * Extends Category with an Action string and a list of Resource objects. The second constructor
 * builds one from an existing Category by copying its id, descriptive, soft-delete, audit,
 * Articles and MonitorAgent properties.
 */
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config.ControlDynamicValues;

public class ControlDynamicValueCategory : Category
{
    public ControlDynamicValueCategory()
    {
    }

    /// <summary>
    /// MonitorItem.GetItemId reads CategoryId for this exact type as well, so the copy reports the
    /// same item id as the source.
    /// </summary>
    public ControlDynamicValueCategory(Category category)
    {
        this.CategoryId = category.CategoryId;
        this.Name = category.Name;
        this.ArtifactRenaming = category.ArtifactRenaming;
        this.Description = category.Description;
        this.WebSite = category.WebSite;
        this.IsDeleted = category.IsDeleted;
        this.CreatedBy = category.CreatedBy;
        this.Created = category.Created;
        this.ChangedBy = category.ChangedBy;
        this.Changed = category.Changed;
        this.Articles = category.Articles;
        this.MonitorAgent = category.MonitorAgent;
    }

    public string Action { get; set; }

    public List<Resource> Resources { get; set; }
}
