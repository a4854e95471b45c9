/*
 * Links a Category to an Article by their int ids and records only who created the link and when.
 * It has no Changed fields or Timestamp.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class CategoriesInArticle
{
    public int ArticleId { get; set; }

    public int CategoryId { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public virtual Article Article { get; set; } = null!;

    public virtual Category Category { get; set; } = null!;
}
