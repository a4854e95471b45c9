/*
 * Pairs an article id with its usage count, one row per article.
 */
using System;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Usage count per article in a batch call.
/// </summary>
[Serializable]
public class ArticleUsageCount
{
    public int ArticleId { get; set; }
    public int UsageCount { get; set; }
}
