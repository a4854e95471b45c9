/*
 * Maps each BizTalk profile kind to the sections the generator requires there and the ones it may
 * write, decides which contract applies to an article, and checks the article's section list
 * against that contract. Resolve first walks the article's clone lineage for a recognised seed key
 * and otherwise falls back to Infer, which scores contracts by the section keys they share with
 * the article. Evaluate then turns the chosen contract and the present keys into a checklist, and
 * EnsureSatisfied throws when that checklist reports missing required sections. Section keys are
 * trimmed and compared ignoring case throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary> The sections one generator owns on every profile seeded from it. </summary>
public sealed record GeneratorProfileContract(
    string Generator,
    string ProfileKind,
    string SeedKey,
    IReadOnlyList<string> RequiredKeys,
    IReadOnlyList<string> OptionalKeys)
{
    /// <summary>
    /// Lists the required keys first and then the optional ones, and Infer counts its matches over
    /// this sequence.
    /// </summary>
    public IEnumerable<string> AllKeys => RequiredKeys.Concat(OptionalKeys);
}

/// <summary> The Gallerel-owned generator contracts and the checklist shown in the editor. </summary>
public static class GeneratorProfileContracts
{
    /// <summary>
    /// This key is present in every contract, so Infer ignores it; otherwise a lone generation info
    /// section would give every contract the same score.
    /// </summary>
    private static readonly string[] Shared = ["biztalk-generation-info"];
    /// <summary>
    /// Caps the lineage walk in Resolve at ten articles, counting the starting profile.
    /// </summary>
    private const int MaxLineageHops = 10;

    /// <summary>
    /// Holds four contracts, one per profile kind, and each requires its summary or facts section
    /// plus generation info. Order matters, because Infer keeps the first of several contracts with
    /// the same score.
    /// </summary>
    private static readonly IReadOnlyList<GeneratorProfileContract> Definitions = new List<GeneratorProfileContract>
    {
        new(GeneratedSectionCatalog.BizTalkGenerator, GeneratedSectionCatalog.IntegrationKind, "seed:biztalk-integration",
            ["biztalk-flow-summary", "biztalk-generation-info"],
            [
                "biztalk-flow-diagram",
                "biztalk-flow-sequence",
                "biztalk-flow-receive",
                "biztalk-flow-routing",
                "biztalk-flow-processing",
                "biztalk-flow-send",
                "biztalk-flow-operations",
                "biztalk-flow-neighbours",
                "biztalk-flow-findings"
            ]),
        new(GeneratedSectionCatalog.BizTalkGenerator, GeneratedSectionCatalog.EntryPointKind, "seed:biztalk-entry-point",
            ["biztalk-entry-summary", "biztalk-generation-info"], ["biztalk-entry-routes"]),
        new(GeneratedSectionCatalog.BizTalkGenerator, GeneratedSectionCatalog.ApplicationKind, "seed:biztalk-application-overview",
            ["biztalk-app-summary", "biztalk-generation-info"], ["biztalk-app-dependencies", "biztalk-app-flows", "biztalk-app-findings"]),
        new(GeneratedSectionCatalog.BizTalkGenerator, GeneratedSectionCatalog.BuildingBlockKind, "seed:biztalk-building-block",
            ["biztalk-block-facts", "biztalk-generation-info"], ["biztalk-block-orchestration-design"])
    };

    /// <summary>
    /// Every Gallerel-owned generator contract, in declaration order, which also settles ties in
    /// Infer.
    /// </summary>
    public static IReadOnlyList<GeneratorProfileContract> All => Definitions;
    /// <summary>
    /// Returns null for a blank key; otherwise matches the trimmed key against SeedKey ignoring
    /// case, and the first match wins.
    /// </summary>
    public static GeneratorProfileContract FindBySeedKey(string generationKey) =>
        string.IsNullOrWhiteSpace(generationKey) ? null : Definitions.FirstOrDefault(contract => string.Equals(contract.SeedKey, generationKey.Trim(), StringComparison.OrdinalIgnoreCase));
    /// <summary>
    /// Does the same lookup by ProfileKind, so for example " biztalk integration " finds the
    /// Integration contract.
    /// </summary>
    public static GeneratorProfileContract FindByProfileKind(string profileKind) =>
        string.IsNullOrWhiteSpace(profileKind) ? null : Definitions.FirstOrDefault(contract => string.Equals(contract.ProfileKind, profileKind.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary> Infers from section contract keys when lineage has no seed. </summary>
    public static GeneratorProfileContract Infer(IEnumerable<string> sectionKeys)
    {
        // Drops blank entries, and keys that differ only in case or surrounding spaces collapse
        // into one.
        var keys = new HashSet<string>((sectionKeys ?? Enumerable.Empty<string>()).Where(key => !string.IsNullOrWhiteSpace(key)).Select(key => key.Trim()), StringComparer.OrdinalIgnoreCase);
        // With no keys there is nothing to score, so no contract is inferred.
        if (keys.Count == 0)
            return null;

        // Each contract scores the number of its non-shared keys that are present, and contracts
        // scoring zero are dropped. OrderByDescending is stable, so tied contracts keep their
        // declaration order. For example, keys biztalk-flow-summary and biztalk-entry-routes give
        // Integration a score of 1 and Entry Point a score of 1, and Integration wins because it
        // is declared first.
        return Definitions
            .Select(contract => (contract, Matches: contract.AllKeys.Except(Shared, StringComparer.OrdinalIgnoreCase).Count(keys.Contains)))
            .Where(match => match.Matches > 0)
            .OrderByDescending(match => match.Matches)
            .Select(match => match.contract)
            .FirstOrDefault();
    }

    /// <summary> Resolves the contract from the seed key along the clone lineage first, then by key inference. </summary>
    public static GeneratorProfileContract Resolve(Article profile, Func<int, Article> lookup, IEnumerable<string> sectionKeys, out string source)
    {
        // Stays null when neither the lineage nor inference yields a contract.
        source = null;
        // Records parent ids already followed, so a repeated id shows that the clone chain loops
        // back on itself.
        var visited = new HashSet<int>();
        var current = profile;
        // The walk also ends when lookup returns null.
        for (var hop = 0; current is not null && hop < MaxLineageHops; hop++)
        {
            // The nearest article in the chain that has a recognised seed key decides the
            // contract, so a profile's own key wins over its ancestors' keys.
            var known = FindBySeedKey(current.GenerationKey);
            if (known is not null) { source = "Lineage"; return known; }
            // Ends the walk when there is no parent, the parent was already seen, or no lookup was
            // supplied, and inference then runs.
            if (current.ClonedFromArticleId is not int parentId || !visited.Add(parentId) || lookup is null) break;
            current = lookup(parentId);
        }
        // Inference uses the section keys the caller passed in, not those of any article visited
        // above.
        var inferred = Infer(sectionKeys);
        if (inferred is not null) source = "Inferred";
        return inferred;
    }

    /// <summary> Builds the checklist of required and optional sections from one section list. </summary>
    public static GeneratorContractChecklist Evaluate(GeneratorProfileContract contract, string source, IEnumerable<string> sectionKeys)
    {
        // Throws for a null contract, and Resolve can return null, so check its result first.
        ArgumentNullException.ThrowIfNull(contract);
        var keys = new HashSet<string>((sectionKeys ?? Enumerable.Empty<string>()).Where(key => !string.IsNullOrWhiteSpace(key)).Select(key => key.Trim()), StringComparer.OrdinalIgnoreCase);
        // Copies Source as given, for example "Lineage" or "Inferred" from Resolve.
        var checklist = new GeneratorContractChecklist { Generator = contract.Generator, ProfileKind = contract.ProfileKind, Source = source };
        // Adds the required items before the optional ones, each group in contract order.
        checklist.Items.AddRange(contract.RequiredKeys.Select(key => Item(key, true, keys)));
        checklist.Items.AddRange(contract.OptionalKeys.Select(key => Item(key, false, keys)));
        return checklist;
    }

    /// <summary>
    /// Does nothing for a null checklist, one that is not binding, or one that is already
    /// satisfied; GeneratorContractChecklist decides what counts as binding or satisfied.
    /// </summary>
    public static void EnsureSatisfied(GeneratorContractChecklist checklist)
    {
        if (checklist is null || !checklist.IsBinding || checklist.IsSatisfied) return;
        // The message lists each entry of MissingRequired in single quotes, joined by commas.
        throw new ArgumentException(
            $"This profile is used by the {checklist.Generator} generator as a {checklist.ProfileKind}; keep the required part(s) {string.Join(", ", checklist.MissingRequired.Select(key => "'" + key + "'"))}.");
    }

    /// <summary>
    /// Sets Present by a case-insensitive lookup in the trimmed key set. The title comes from the
    /// section catalog, or is the key itself when the catalog lacks that key.
    /// </summary>
    private static GeneratorContractItem Item(string key, bool required, HashSet<string> present) =>
        new() { Key = key, Title = GeneratedSectionCatalog.Find(key)?.Title ?? key, Required = required, Present = present.Contains(key) };
}
