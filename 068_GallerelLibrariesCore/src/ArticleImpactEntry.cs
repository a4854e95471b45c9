/*
 * One row of article-impact data: the article's id, title, slug and document type, plus Depth,
 * Kind, the Advisory flag and a Path list that starts empty.
 */
using System.Text.Json;

using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public sealed class ArticleImpactEntry
{
    public int ArticleId { get; set; }

    public string Title { get; set; }

    public string Slug { get; set; }

    public ArticleDocumentType DocumentType { get; set; }

    public int Depth { get; set; }

    public ArticleRelationKind Kind { get; set; }

    public bool Advisory { get; set; }

    public List<string> Path { get; set; } = [];
}
