/*
 * Names one document that blocks a hard delete by its id, title and type, together with a
 * free-text reason.
 */
using System;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// One reason a hard-delete was refused: a Document that still depends on the target Article.
/// </summary>
[Serializable]
public class ArticleHardDeleteBlocker
{
    public int ArticleId { get; set; }

    public string Title { get; set; }

    public ArticleDocumentType DocumentType { get; set; }

    public string Reason { get; set; }
}
