/*
 * Builds a case-insensitive map from application name to system ID for each environment, using
 * generated documents. Live documents that have a definition and a parsable key are split into
 * application overviews and integration documents, and block entries are skipped. Overviews are
 * applied before integrations, each kind newest article first, and the first value written for a
 * name is kept.
 */
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Maps BizTalk application names (as they appear in generation definitions) to system IDs,
/// built from the generated BizTalk documents in the article repository.
///
/// The map is per environment. For an (environment, application) pair the FIRST entry in
/// descending article ID order wins.
/// </summary>
public static class BizTalkApplicationSystemMap
{
    public static Dictionary<string, Dictionary<string, int>> ByEnvironment(IEnumerable<Article> documents)
    {
        ArgumentNullException.ThrowIfNull(documents);

        var result = new Dictionary<string, Dictionary<string, int>>(StringComparer.Ordinal);
        var applicationOverviews = new List<(string Environment, Article Doc)>();
        var integrationDocuments = new List<(string Environment, Article Doc)>();

        // Null and deleted articles, and those with a blank definition, are dropped before the key
        // is parsed.
        foreach (var doc in documents.Where(d => d is { IsDeleted: false } && !string.IsNullOrWhiteSpace(d.GenerationDefinition)))
        {
            if (!BizTalkGenerationKeys.TryParse(doc.GenerationKey, out var parts))
                continue;

            // Blocks are skipped; only whole documents are mapped.
            if (parts.BlockKind != null)
                continue;

            if (parts.DocumentKind == "BizTalk Application Overview")
                applicationOverviews.Add((parts.EnvironmentKey, doc));
            else if (parts.DocumentKind == "BizTalk Integration")
                integrationDocuments.Add((parts.EnvironmentKey, doc));
        }

        // Because overviews are applied before integrations, an overview's system ID always wins
        // over an integration's for the same pair. Within each kind, the highest article ID wins.
        foreach (var entry in applicationOverviews.OrderByDescending(static entry => entry.Doc.ArticleId))
        {
            var environment = entry.Environment;
            var def = BizTalkApplicationGenerationDefinition.Parse(entry.Doc.GenerationDefinition);
            AddPairIfValid(environment, def?.ApplicationName, def?.SystemId, ref result);
        }

        foreach (var entry in integrationDocuments.OrderByDescending(static entry => entry.Doc.ArticleId))
        {
            var environment = entry.Environment;
            var def = BizTalkIntegrationGenerationDefinition.Parse(entry.Doc.GenerationDefinition);
            // One integration definition can contribute several application and system pairs.
            foreach (var system in def?.Systems ?? [])
                AddPairIfValid(environment, system.ApplicationName, system.SystemId, ref result);
        }

        return result;
    }

    /// <summary>
    /// Environment keys match case-sensitively, while application names match ignoring case. An
    /// unknown environment yields a new empty map, and the whole map is rebuilt on every call.
    /// </summary>
    public static Dictionary<string, int> Of(IEnumerable<Article> documents, string environmentKey) =>
        ByEnvironment(documents).GetValueOrDefault(environmentKey) ?? new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    private static void AddPairIfValid(
        string environment,
        string? applicationName,
        int? systemId,
        ref Dictionary<string, Dictionary<string, int>> result)
    {
        // Pairs with a blank name or with a missing, zero or negative system ID are ignored.
        if (string.IsNullOrWhiteSpace(applicationName) || systemId is null or <= 0)
            return;

        if (!result.TryGetValue(environment, out var appToSystem))
        {
            appToSystem = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            result[environment] = appToSystem;
        }

        // Names are trimmed first, so " Orders" and "orders" collide, and TryAdd keeps the earlier
        // value.
        appToSystem.TryAdd(applicationName.Trim(), systemId.Value);
    }
}
