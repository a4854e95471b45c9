/*
 * Plans a refresh of generated documentation without touching storage: DecideParts matches
 * produced section bodies to the profile's generated-section parts, and DecideLinks diffs wanted
 * entity links against stored ones. Each part's stored content is the marker line from
 * GeneratedPartMarker followed by the normalised body, and the marker embeds a SHA-256 of that
 * body. Both change detection and drift detection rest on this format. DecideParts compares stored
 * content with freshly composed content to flag a change, and re-hashes the stored body against
 * its embedded hash to flag a hand edit. The export and empty-state helpers reuse the same marker
 * grammar.
 */
#nullable enable

using System.Text.RegularExpressions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Pure decision logic for a Generated Document refresh. Given what is already stored and
/// what a connector section has observed, it decides what changes and what does not — with
/// no database, so the rules are testable on their own.
/// </summary>
public static class GeneratedDocumentPlanner
{
    /// <summary>
    /// Decides what a refresh does to every Generated Part. A part of an unadmitted kind is
    /// skipped, a part whose section produced nothing is left untouched, and a produced section
    /// with no part to hold it is recorded as unplaced.
    /// </summary>
    /// <param name="parts">The Document Profile's parts, in document order.</param>
    /// <param name="storedByPartId">The Generated Parts already stored, keyed by their Part.</param>
    /// <param name="sections">The sections produced for this refresh.</param>
    /// <param name="generatorVersion">The version of the generator named in the markers written.</param>
    /// <param name="unplaced">Receives the Section Keys produced with no part to put them in.</param>
    public static List<GeneratedPartDecision> DecideParts(
        IReadOnlyList<DocumentProfilePart> parts,
        IReadOnlyDictionary<int, Article> storedByPartId,
        IReadOnlyList<GeneratedDocumentSection> sections,
        string generatorVersion,
        List<string> unplaced)
    {
        ArgumentNullException.ThrowIfNull(parts);
        ArgumentNullException.ThrowIfNull(storedByPartId);
        ArgumentNullException.ThrowIfNull(sections);
        ArgumentNullException.ThrowIfNull(unplaced);

        // Trimmed, case-insensitive keys: when two sections share a key, the later body wins, and
        // a null body is kept as empty text.
        var bodiesByKey = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var section in sections)
        {
            if (string.IsNullOrWhiteSpace(section?.SectionKey))
            {
                continue;
            }

            bodiesByKey[section.SectionKey.Trim()] = section.Body ?? string.Empty;
        }

        // Collects every key that found at least one part, so leftover produced keys can be
        // reported as unplaced afterwards.
        var placed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var decisions = new List<GeneratedPartDecision>();
        foreach (var part in parts)
        {
            // Only generated-section parts with an id and a key take part. A section whose only
            // matching part is of another kind therefore ends up unplaced.
            if (part?.DocumentProfilePartId is null
                || part.Kind != DocumentProfilePartKind.GeneratedSection
                || string.IsNullOrWhiteSpace(part.SectionKey))
            {
                continue;
            }

            var key = part.SectionKey.Trim();
            // A part whose section produced nothing gets no decision at all, so its stored content
            // is left exactly as it is.
            if (!bodiesByKey.TryGetValue(key, out var produced))
            {
                continue;
            }

            // Several parts sharing one key each get their own decision with identical content.
            placed.Add(key);

            // The body is normalised before composing, so a body differing only in line endings or
            // trailing whitespace yields the same content and is not reported as changed.
            var fresh = GeneratedPartMarker.Compose(key, GeneratedDocumentPlanner.NormalizeBody(produced), generatorVersion);
            storedByPartId.TryGetValue(part.DocumentProfilePartId.Value, out var current);
            var stored = current?.Content;
            // Ordinal comparison of the whole content, marker included, so a new generator version
            // alone marks the part as changed. A part with nothing stored always counts as
            // changed, because the composed content is never empty.
            var changed = !string.Equals(stored ?? string.Empty, fresh, StringComparison.Ordinal);
            // Drift looks only at the stored text: it is true when its body no longer hashes to
            // the hash in its own marker, whatever was produced this time.
            var drifted = stored is not null && GeneratedPartMarker.HasDrifted(stored);

            decisions.Add(new GeneratedPartDecision(part.DocumentProfilePartId.Value, key, fresh, changed, drifted));
        }

        // Produced keys that no eligible part claimed are appended to the caller's list, which is
        // added to and never cleared.
        foreach (var key in bodiesByKey.Keys)
        {
            if (!placed.Contains(key))
            {
                unplaced.Add(key);
            }
        }

        return decisions;
    }

    /// <summary>
    /// Decides how the Article's Entity links move to reach the links the sections produced.
    /// Only links a Generated Document owns are ever removed — a link an author typed by hand
    /// is left alone, whatever its type.
    /// </summary>
    /// <param name="stored">The Entity links already carried by the Article.</param>
    /// <param name="wanted">The links the sections produced.</param>
    /// <param name="ownedTypes">The Entity types a Generated Document is allowed to own.</param>
    public static GeneratedLinkDiff DecideLinks(
        IReadOnlyList<RepositoryEntityInArticle> stored,
        IReadOnlyList<GeneratedDocumentLink> wanted,
        IReadOnlyCollection<ArticleLinkEntityType> ownedTypes)
    {
        ArgumentNullException.ThrowIfNull(stored);
        ArgumentNullException.ThrowIfNull(wanted);
        ArgumentNullException.ThrowIfNull(ownedTypes);

        var diff = new GeneratedLinkDiff();

        // Null entries and ids of zero or below are dropped, and duplicate type and id pairs
        // collapse to one.
        var wantedKeys = new HashSet<(ArticleLinkEntityType Type, int Id)>();
        foreach (var link in wanted)
        {
            if (link is not null && link.EntityId > 0)
            {
                wantedKeys.Add((link.EntityType, link.EntityId));
            }
        }

        // Holds every stored link whatever its origin, so a wanted link an author already typed by
        // hand is never added a second time.
        var storedKeys = new HashSet<(ArticleLinkEntityType Type, int Id)>();
        var owned = new HashSet<ArticleLinkEntityType>(ownedTypes);

        foreach (var link in stored)
        {
            storedKeys.Add((link.EntityType, link.EntityId));

            // Removal is considered only for links of Auto origin whose type is owned; manual
            // links, and Auto links of unowned types, always stay.
            if (link.LinkOrigin != C4LinkOriginType.Auto || !owned.Contains(link.EntityType))
            {
                continue;
            }

            if (!wantedKeys.Contains((link.EntityType, link.EntityId)))
            {
                diff.ToRemove.Add(link);
            }
        }

        foreach (var key in wantedKeys)
        {
            if (!storedKeys.Contains(key))
            {
                diff.ToAdd.Add(new GeneratedDocumentLink(key.Type, key.Id));
            }
        }

        // Sorts by entity type, then by id, so the add list comes out in a stable order. For
        // example, wanted (A,3) and (A,1), with nothing stored, gives (A,1) then (A,3).
        diff.ToAdd.Sort(static (left, right) =>
            left.EntityType == right.EntityType
                ? left.EntityId.CompareTo(right.EntityId)
                : left.EntityType.CompareTo(right.EntityType));

        return diff;
    }

    /// <summary>
    /// Normalises a section body so a refresh that produced the same content compares equal,
    /// whatever line endings the generator used.
    /// </summary>
    public static string NormalizeBody(string body) => (body ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').TrimEnd();
}

/// <summary>
/// Reads and writes the marker a Generated Part carries as the first line of its Part Content.
/// </summary>
public static class GeneratedPartMarker
{
    /// <summary>The comment that closes a Generated Part in a Section export.</summary>
    public const string ClosingMarker = "<!-- /gallerel:generated -->";

    /// <summary>
    /// Anchored at the very start of the content, after optional whitespace. The key is required,
    /// while hash and generator are optional but must appear in that order. The match also swallows
    /// one trailing line break, so the captured length covers the whole marker line.
    /// </summary>
    private static readonly Regex OpeningMarker = new(
        @"^\s*<!--\s*gallerel:generated\s+key=""(?<key>[^""]*)""(?:\s+hash=""(?<hash>[^""]*)"")?(?:\s+generator=""(?<generator>[^""]*)"")?\s*-->[ \t]*(?:\r?\n|$)",
        RegexOptions.CultureInvariant | RegexOptions.Compiled);

    /// <summary>
    /// Builds the opening marker line for a Generated Part.
    /// </summary>
    /// <param name="key">The Section Key the part was generated for.</param>
    /// <param name="body">The generated block document; its hash is embedded so drift is detectable.</param>
    /// <param name="generator">The version of the generator that produced it.</param>
    public static string Build(string key, string body, string generator)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            throw new ArgumentException("A Generated Part marker needs a Section Key.", nameof(key));
        }

        // The key is trimmed and the hash is always written, a null body hashing as empty text;
        // the generator attribute is left out when blank.
        var builder = new System.Text.StringBuilder("<!-- gallerel:generated key=\"").Append(key.Trim()).Append('"');
        builder.Append(" hash=\"").Append(ComputeHash(body)).Append('"');
        if (!string.IsNullOrWhiteSpace(generator))
        {
            builder.Append(" generator=\"").Append(generator.Trim()).Append('"');
        }

        return builder.Append(" -->").ToString();
    }

    /// <summary>
    /// Composes a Generated Part's Content: the marker on its own first line, then the block
    /// document the generator produced.
    /// </summary>
    public static string Compose(string key, string body, string generator) =>
        Build(key, body, generator) + "\n" + (body ?? string.Empty);

    /// <summary>
    /// Reads the marker from a Generated Part's Content.
    /// </summary>
    /// <param name="content">The serialised Content of the Part.</param>
    /// <param name="marker">Receives the marker when one is present.</param>
    /// <param name="body">Receives the body, with the marker line removed.</param>
    public static bool TryParse(string content, out Marker? marker, out string body)
    {
        // When parsing fails, the out values still hold something usable: no marker, and the whole
        // content, or empty text for null, as the body.
        marker = null;
        body = content ?? string.Empty;
        if (string.IsNullOrEmpty(content))
        {
            return false;
        }

        var match = OpeningMarker.Match(content);
        if (!match.Success)
        {
            return false;
        }

        marker = new Marker(
            match.Groups["key"].Value,
            match.Groups["hash"].Value,
            match.Groups["generator"].Value);
        // Everything after the matched marker line, including its line break, is the body. For
        // content made by Compose, this is exactly the body that was hashed.
        body = content.Substring(match.Length);
        return true;
    }

    /// <summary>
    /// The body of a Generated Part, with its marker removed.
    /// </summary>
    public static string Body(string content)
    {
        TryParse(content, out _, out var body);
        return body;
    }

    /// <summary>
    /// Whether the body has been edited since the generator wrote it.
    /// </summary>
    /// <param name="content">The serialised Content of the Part.</param>
    public static bool HasDrifted(string content)
    {
        // With no marker, or a marker without a hash, drift cannot be judged, so it is reported as
        // not drifted.
        if (!TryParse(content, out var marker, out var body) || string.IsNullOrEmpty(marker!.Hash))
        {
            return false;
        }

        // The case-insensitive comparison accepts a hash written in upper-case hex.
        return !string.Equals(marker.Hash, ComputeHash(body), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The hash embedded in the marker: SHA-256 of the normalised body, as lower-case hex.
    /// </summary>
    public static string ComputeHash(string body)
    {
        // This normalisation matches NormalizeBody. Re-hashing a parsed body from Compose
        // therefore reproduces the embedded hash, and a later edit that only changes line endings
        // or trailing whitespace is not seen as drift.
        var normalized = (body ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').TrimEnd();
        var bytes = System.Text.Encoding.UTF8.GetBytes(normalized);
        return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(bytes)).ToLowerInvariant();
    }

    /// <summary>
    /// Re-wraps a Generated Part for the Section export, with its closing marker too.
    /// </summary>
    public static string WrapForExport(string key, string content)
    {
        // With a keyed marker, the stored marker line is kept verbatim, hash included; only the
        // body is trimmed and the closing marker added on its own line.
        if (TryParse(content, out var marker, out var body) && !string.IsNullOrEmpty(marker!.Key))
        {
            // The marker text is recovered by cutting the body's length off the end of the
            // content, then trimming the line break the match consumed.
            var opening = content.Substring(0, content.Length - body.Length).TrimEnd();
            return opening + "\n" + (body ?? string.Empty).TrimEnd() + "\n" + ClosingMarker;
        }

        // Without a marker, or with an empty key, a new marker is built from the given key over
        // the parsed body, with no generator. Build throws here when that key is blank.
        return Build(key, body, string.Empty) + "\n" + (body ?? string.Empty).TrimEnd() + "\n" + ClosingMarker;
    }

    /// <summary>
    /// The content of a part that holds no generated body yet.
    /// </summary>
    public static string EmptyState(string name, string key)
    {
        // A blank name falls back to a generic label; the key is inserted as given, untrimmed.
        var label = string.IsNullOrWhiteSpace(name) ? "This section" : name.Trim();
        return $"> _{label}_ (`{key}`) has not been generated yet. It is filled in by the generator; it cannot be written by hand.";
    }

    /// <summary>
    /// A Generated Part's opening marker: the Section Key, the content hash, the generator.
    /// </summary>
    public sealed record Marker(string Key, string Hash, string Generator);
}

/// <summary>
/// Everything a refresh decided for one Generated Part.
/// </summary>
/// <param name="PartId">The Document Profile Part to update.</param>
/// <param name="SectionKey">The Section Key the part is generated for.</param>
/// <param name="Content">The Part Content to store: the marker followed by the body.</param>
/// <param name="Changed">Whether the stored Content differs from what the generator produced.</param>
/// <param name="Drifted">The stored body differs from the one the generator wrote last.</param>
public sealed record GeneratedPartDecision(int PartId, string SectionKey, string Content, bool Changed, bool Drifted);

/// <summary>
/// The links to add and to remove from an Article that carries Generated Documents.
/// </summary>
public sealed class GeneratedLinkDiff
{
    /// <summary>The links the sections produced, which the Article does not yet carry.</summary>
    public List<GeneratedDocumentLink> ToAdd { get; } = new();

    /// <summary>The Generated-Document-owned links the sections no longer produce.</summary>
    public List<RepositoryEntityInArticle> ToRemove { get; } = new();
}
