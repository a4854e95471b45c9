/*
 * Pairs an entity id with the number of articles that link to it, one row per entity.
 */
using System;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Counts how many articles reference each of a set of linked entities (batch call).
/// </summary>
[Serializable]
public class ArticleLinkCount
{
    public int EntityId { get; set; }
    public int ArticleCount { get; set; }
}
