/*
 * Filters diagram ids down to those the caller may read. Each distinct id becomes a C4 diagram
 * link probe, and the access service keeps the readable probes. The parent ids of those probes are
 * gathered into a set. Empty or null input returns an empty set without calling the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
namespace Gallerel.WebAPICore.Services;
public static class ArticleLinkReadAccessExtensions
{
    public static async Task<HashSet<int>> ReadableC4DiagramIdsAsync(
        this IArticleLinkReadAccess access,
        IEnumerable<int> diagramIds)
    {
        ArgumentNullException.ThrowIfNull(access);

        var probes = (diagramIds ?? Array.Empty<int>()).Distinct().Select(diagramId => new RepositoryEntityInArticle()
        {
            EntityType = ArticleLinkEntityType.C4Diagram,
            EntityParentId = diagramId
        }).ToList();

        if (probes.Count == 0)
        {
            return [];
        }

        var accepted = new HashSet<int>();
        var readable = await access.KeepReadableAsync(probes);
        foreach (var id in readable.Select(link => link.EntityParentId!.Value))
        {
            accepted.Add(id);
        }

        return accepted;
    }
}
