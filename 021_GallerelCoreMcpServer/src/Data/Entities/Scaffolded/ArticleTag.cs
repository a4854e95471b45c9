/*
 * Holds a tag name with active and deleted flags, audit fields and a byte-array Timestamp. Its
 * ArticleTagsInArticle rows attach it to articles and start as an empty list.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class ArticleTag
{
    public int ArticleTagId { get; set; }

    public string Name { get; set; } = null!;

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public byte[] Timestamp { get; set; } = null!;

    public virtual ICollection<ArticleTagsInArticle> ArticleTagsInArticles { get; set; } = new List<ArticleTagsInArticle>();
}
