/*
 * Works out display names for import entities that share a name with another entity of the same
 * kind in a different top-level boundary. It appends that boundary's name in parentheses so the
 * names become distinct. Each container or actor becomes a candidate and is grouped by kind and
 * trimmed name. Each candidate's boundary chain is walked up to its root to get a context label.
 * The result maps alias to qualified name and contains only entities that needed renaming.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Resolves qualified entity names during import and write flows so repository writes
/// do not fail when a canonical name already exists in a different business context.
/// </summary>
public static class C4ImportRepositoryNamingHelper
{
    /// <summary>
    /// Builds a dictionary keyed by entity alias that maps each entity whose name collides
    /// with another entity of the same kind in a different top-level boundary to a
    /// qualified name of the form "Name (Context)".
    /// </summary>
    public static IReadOnlyDictionary<string, string> BuildBoundaryQualifiedNames(C4ImportModel parsedDiagram)
    {
        ArgumentNullException.ThrowIfNull(parsedDiagram);

        // Build a lookup of boundary alias → boundary (first occurrence wins).
        var boundariesByAlias = parsedDiagram.Boundaries
            .Where(b => !string.IsNullOrWhiteSpace(b.Alias))
            .GroupBy(b => b.Alias, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        // Containers whose element kind counts as component level form their own kind, so a
        // component and a container with the same name never collide.
        var candidates = new List<NamingCandidate>();
        candidates.AddRange(parsedDiagram.Containers.Select(container => new NamingCandidate(
            container.Alias,
            container.Name,
            container.BoundaryAlias,
            C4DiagramHelper.IsComponentLevel(container.C4ElementKind)
                ? C4ImportEntityKind.Component
                : C4ImportEntityKind.Container)));
        candidates.AddRange(parsedDiagram.Actors.Select(actor => new NamingCandidate(
            actor.Alias,
            actor.Name,
            actor.BoundaryAlias,
            C4ImportEntityKind.Actor)));

        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // The grouping key uses the default string comparison, so names differing only in case,
        // such as "Api" and "api", end up in separate groups.
        var groups = candidates
            .Where(c => !string.IsNullOrWhiteSpace(c.Alias) && !string.IsNullOrWhiteSpace(c.Name))
            .GroupBy(c => (c.EntityKind, Normalize(c.Name)));

        foreach (var group in groups)
        {
            if (group.Count() < 2)
                continue;

            var withContext = group
                .Select(candidate => new
                {
                    Candidate = candidate,
                    Context = ResolveContextLabel(candidate.BoundaryAlias, candidate.Alias, boundariesByAlias)
                })
                .ToList();

            // Groups whose members all resolve to the same context, compared case-insensitively,
            // are left unqualified. When any two contexts differ, every member of the group is
            // renamed, including members that share a context with each other.
            if (withContext.Select(x => x.Context).Distinct(StringComparer.OrdinalIgnoreCase).Count() < 2)
                continue;

            foreach (var item in withContext)
            {
                // For example, two "API" containers under top-level boundaries named Sales and
                // Billing become "API (Sales)" and "API (Billing)". A repeated alias overwrites
                // the earlier entry.
                result[item.Candidate.Alias] = item.Candidate.Name.Trim() + " (" + item.Context + ")";
            }
        }

        return result;
    }

    private sealed record NamingCandidate(
        string Alias,
        string Name,
        string? BoundaryAlias,
        C4ImportEntityKind EntityKind);

    /// <summary>
    /// A label is chosen in this order: the top-level boundary's trimmed name, then its alias, then
    /// the entity's own alias when it has no resolvable boundary.
    /// </summary>
    private static string ResolveContextLabel(
        string? boundaryAlias,
        string alias,
        IReadOnlyDictionary<string, C4ImportBoundary> boundariesByAlias)
    {
        var topLevelBoundary = ResolveTopLevelBoundary(boundaryAlias, boundariesByAlias);
        if (topLevelBoundary is not null)
        {
            if (!string.IsNullOrWhiteSpace(topLevelBoundary.Name))
                return topLevelBoundary.Name.Trim();

            if (!string.IsNullOrWhiteSpace(topLevelBoundary.Alias))
                return topLevelBoundary.Alias.Trim();
        }

        return alias.Trim();
    }

    private static C4ImportBoundary? ResolveTopLevelBoundary(
        string? boundaryAlias,
        IReadOnlyDictionary<string, C4ImportBoundary> boundariesByAlias)
    {
        if (string.IsNullOrWhiteSpace(boundaryAlias))
        {
            return null;
        }

        if (!boundariesByAlias.TryGetValue(boundaryAlias, out var boundary))
        {
            return null;
        }

        // The seen set stops the walk if parent links form a cycle. The walk also stops at the
        // first parent alias that is not in the lookup, returning the last boundary reached.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { boundary.Alias };
        while (!string.IsNullOrWhiteSpace(boundary.ParentAlias)
            && boundariesByAlias.TryGetValue(boundary.ParentAlias!, out var parent)
            && seen.Add(parent.Alias))
        {
            boundary = parent;
        }

        return boundary;
    }

    private static string Normalize(string value)
    {
        return value.Trim();
    }
}
