/*
 * Joins a resource to an article by their ids, recording only creator and creation time.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class ResourcesInArticle
{
    public int ResourceId { get; set; }

    public int ArticleId { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public virtual Article Article { get; set; } = null!;

    public virtual Resource Resource { get; set; } = null!;
}
