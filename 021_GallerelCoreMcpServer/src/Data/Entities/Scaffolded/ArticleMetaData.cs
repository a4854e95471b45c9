using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Key and value an article carries as its own metadata.
/// </summary>
public class ArticleMetaData
{
    public int ArticleMetaDataId { get; set; }

    public int ArticleId { get; set; }

    public string ArticleMetaDataKey { get; set; } = null!;

    public string ArticleMetaDataValue { get; set; } = null!;

    public virtual Article Article { get; set; } = null!;
}
