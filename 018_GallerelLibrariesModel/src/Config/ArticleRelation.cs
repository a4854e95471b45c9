/*
 * Describes one link between articles: its kind and direction, and the id, title, slug, document
 * type and deleted flag of an article.
 */
using System;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Relation between articles.
/// </summary>
[Serializable]
public class ArticleRelation
{
    public ArticleRelationKind Kind { get; set; }

    public ArticleRelationDirection Direction { get; set; }

    public int ArticleId { get; set; }

    public string Title { get; set; }

    public string Slug { get; set; }

    public ArticleDocumentType DocumentType { get; set; }

    public bool IsDeleted { get; set; }
}
