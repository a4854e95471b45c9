/*
 * Links an article to an entity given by a byte type code and an int id, with LinkOrigin as
 * another byte code. It has a navigation only to Article, not to the linked entity.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class RepositoryEntitiesInArticle
{
    public int RepositoryEntityInArticleId { get; set; }

    public int ArticleId { get; set; }

    public byte EntityType { get; set; }

    public int EntityId { get; set; }

    public byte LinkOrigin { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public byte[]? Timestamp { get; set; }

    public virtual Article Article { get; set; } = null!;
}
