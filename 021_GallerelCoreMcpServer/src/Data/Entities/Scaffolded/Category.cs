/*
 * Describes a category with a name, an optional description and web site, a required Source link,
 * a nullable IsDeleted flag and audit fields. Its collections hold its article, message-view and
 * resource-dynamic-value links and its resources.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class Category
{
    public int CategoryId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string? WebSite { get; set; }

    public int SourceId { get; set; }

    public bool? IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    /// <summary>
    /// All four collections start as empty Lists, so code can add to them on a new instance without
    /// a null check.
    /// </summary>
    public virtual ICollection<CategoriesInArticle> CategoriesInArticles { get; set; } = new List<CategoriesInArticle>();

    public virtual ICollection<CategoriesInMessageView> CategoriesInMessageViews { get; set; } = new List<CategoriesInMessageView>();

    public virtual ICollection<CategoriesInResourceDynamicValue> CategoriesInResourceDynamicValues { get; set; } = new List<CategoriesInResourceDynamicValue>();

    public virtual ICollection<Resource> Resources { get; set; } = new List<Resource>();

    public virtual Source Source { get; set; } = null!;
}
