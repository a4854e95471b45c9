/*
 * Links an ArticleTag to an Article by id, with its own IsActive flag that is separate from the
 * tag's IsActive, plus audit fields and a byte-array Timestamp.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class ArticleTagsInArticle
{
    public int ArticleTagId { get; set; }

    public int ArticleId { get; set; }

    public bool IsActive { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public byte[] Timestamp { get; set; } = null!;

    public virtual Article Article { get; set; } = null!;

    public virtual ArticleTag ArticleTag { get; set; } = null!;
}
