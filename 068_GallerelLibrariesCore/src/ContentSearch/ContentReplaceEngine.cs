/*
 * Drives the preview and apply steps of Replace. Parse rejects Words mode and oversized
 * replacements, then hands the query to the search parser. Evaluate matches one field's normalized
 * display text and maps each match back to a raw source offset. A match becomes a manual match
 * when that mapping fails or when it overlaps a macro, reference token or icon in the raw source;
 * otherwise it becomes an applicable occurrence. Apply rewrites raw text only where the recorded
 * original still sits at its offset, and Stamp hashes the fields so changes between preview and
 * apply show.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// Parses a Replace query and turns loaded text into per-document results: occurrences the human can apply and
/// manual matches the engine refuses to rewrite blind. Matching, context and highlights run on the decoded, display-ready
/// text; new text is only ever written back into the source at a recorded offset.
/// </summary>
public static class ContentReplaceEngine
{
    /// <summary>The reason shown when Replace is asked for Words mode.</summary>
    public const string WordsModeMessage = "Replace needs a phrase or a regular expression; Words mode finds words anywhere in a document.";

    /// <summary>The reason shown for a match that crosses formatting, a link or an encoded character.</summary>
    public const string MarkupReason = "Crosses formatting, a link or an encoded character; edit it in the editor.";

    /// <summary>The reason shown for a match inside a macro, a reference token or an icon, where rewriting could change behaviour.</summary>
    public const string ReferenceReason = "Inside a macro, a reference token or an icon; edit it in the editor.";

    /// <summary>The largest accepted replacement text.</summary>
    public const int MaxReplacementLength = 4096;

    /// <summary>
    /// These patterns run over the raw source, not the normalized text, so their spans are in
    /// source offsets and can be compared directly with mapped match starts.
    /// </summary>
    private static readonly Regex[] ProtectedPatterns =
    {
        // Template logic: liquid statements and output. Anything the macro expands may carry document-dependent behaviour.
        new(@"\{\{.*?\}\}|\{%.*?%\}", RegexOptions.Singleline | RegexOptions.CultureInvariant, ContentSearchQueryParser.MatchTimeout),

        // Reference tokens: a change here would change behaviour, not just text.
        new(@"\{nd[a-z]\}/[^\s)\]""'<>|]+(?:\[[a-z]{1,3}\])?", RegexOptions.CultureInvariant, ContentSearchQueryParser.MatchTimeout),

        ContentTextNormalizer.IconShortcode,
    };

    /// <summary>Parses the page's query into validated match rules.</summary>
    /// <param name="query">The query exactly as the page supplied it.</param>
    /// <returns>The parsed query.</returns>
    /// <exception cref="ContentReplaceQueryException">Words mode, a bad replacement, or a query the search parser rejects.</exception>
    public static ParsedContentQuery Parse(ContentReplaceQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Words mode is rejected before anything else, so the replacement check never runs for it.
        if (query.Mode == ContentSearchMode.Words)
        {
            throw new ContentReplaceQueryException(WordsModeMessage);
        }

        var replacement = query.Replacement ?? string.Empty;
        // A null replacement counts as empty and passes. The limit applies to the typed text,
        // before HTML escaping can lengthen it.
        if (replacement.Length > MaxReplacementLength)
        {
            throw new ContentReplaceQueryException($"The replacement is too long (at most {MaxReplacementLength} characters).");
        }

        return ContentSearchQueryParser.Parse(query.ToSearchQuery());
    }

    /// <summary>Evaluates the matches of a query against one field's text.</summary>
    /// <param name="field">The field as loaded.</param>
    /// <param name="parsed">The parsed query.</param>
    /// <param name="query">The raw query (mode and replacement).</param>
    /// <returns>The occurrences and manual matches for the field.</returns>
    public static ContentReplaceFieldResult Evaluate(ReplaceableField field, ParsedContentQuery parsed, ContentReplaceQuery query)
    {
        ArgumentNullException.ThrowIfNull(field);
        ArgumentNullException.ThrowIfNull(parsed);
        ArgumentNullException.ThrowIfNull(query);

        var result = new ContentReplaceFieldResult
        {
            Key = field.Key,
            Name = field.Name,
            SectionKey = field.SectionKey,
            ContentArticleId = field.ContentArticleId,
            ContentType = field.ContentType,
        };

        // A null or empty field returns a result with no occurrences and no manual matches,
        // without normalizing anything.
        var source = field.Text ?? string.Empty;
        if (source.Length == 0)
        {
            return result;
        }

        var normalized = ContentTextNormalizer.Normalize(source, field.ContentType, ContentSearchElements.None);
        // Matching runs on the normalized text. Each span comes paired with the replacement to use
        // for it, and the flag tells the finder whether the query is a regular expression.
        var spans = parsed.FullQuery.FindReplacements(normalized.Text, query.Replacement ?? string.Empty, query.Mode == ContentSearchMode.Regex);
        if (spans.Count == 0)
        {
            return result;
        }

        // Protected spans are computed once per field, and only when there is at least one match.
        var protectedSpans = ProtectedSpans(source);

        foreach (var (span, replacement) in spans)
        {
            // This offset is used only for the line number of a manual match, so a line is
            // available even when the exact mapping below fails.
            var sourceStart = normalized.ToSourceOffset(span.Start);
            string reason = null;

            // A span that cannot be mapped to source becomes a manual match with MarkupReason.
            // Otherwise, a half-open overlap test sends any match that touches a protected span to
            // manual: a protected span 20..30 and a match mapped to 28 with length 4 overlap,
            // since 20 < 32 and 28 < 30.
            if (!normalized.TryMapToSource(span.Start, span.Length, out var mappedStart))
            {
                reason = MarkupReason;
            }
            else if (protectedSpans.Any(p => p.Start < mappedStart + span.Length && mappedStart < p.End))
            {
                reason = ReferenceReason;
            }

            // Manual matches get an excerpt, line and heading path for display, but no source
            // offset or replacement text, so they never reach Apply.
            if (reason is not null)
            {
                var (excerpt, highlights) = ExcerptBuilder.Build(normalized.Text, new[] { span });
                result.ManualMatches.Add(new ContentReplaceManualMatch
                {
                    Line = normalized.LineAt(sourceStart),
                    HeadingPath = normalized.HeadingPathAt(span.Start),
                    Excerpt = excerpt,
                    Highlights = highlights,
                    Reason = reason,
                });
                continue;
            }

            result.Occurrences.Add(ToOccurrence(normalized, source, span, mappedStart, replacement, field.ContentType));
        }

        return result;
    }

    /// <summary>Applies the chosen occurrences to raw text; source offsets must match before anything is edited.</summary>
    /// <param name="source">The raw text.</param>
    /// <param name="chosen">The occurrences the human kept.</param>
    /// <returns>The new raw text, or the input unchanged when nothing chosen still applies.</returns>
    public static string Apply(string source, IEnumerable<ContentReplaceOccurrence> chosen)
    {
        ArgumentNullException.ThrowIfNull(chosen);

        source ??= string.Empty;
        var builder = new StringBuilder(source);
        // The boundary starts at the text length and drops to each applied start, so an occurrence
        // that reaches into an already edited region is skipped.
        var boundary = source.Length;

        // Descending offset order means an edit never invalidates the offsets of earlier (lower) matches.
        foreach (var occurrence in chosen.OrderByDescending(static o => o.SourceStart))
        {
            // Skips occurrences outside the text or overlapping an edit already made. For example,
            // with 10:5 and 12:3 chosen, 12:3 is applied first and sets the boundary to 12, so
            // 10:5, which ends at 15, is skipped.
            var end = occurrence.SourceStart + occurrence.SourceLength;
            if (occurrence.SourceStart < 0 || end > boundary)
            {
                continue;
            }

            // The recorded original must equal the source at that offset exactly, using ordinal
            // comparison, so an occurrence taken from stale text is skipped instead of editing the
            // wrong characters.
            if (!string.Equals(source.Substring(occurrence.SourceStart, occurrence.SourceLength), occurrence.Original, StringComparison.Ordinal))
            {
                continue;
            }

            builder.Remove(occurrence.SourceStart, occurrence.SourceLength).Insert(occurrence.SourceStart, occurrence.Replacement);
            boundary = occurrence.SourceStart;
        }

        // When nothing applies, the builder is unchanged, so the input comes back as it was, or an
        // empty string for null.
        return builder.ToString();
    }

    /// <summary>Fingerprints everything the human saw matches in, so a change between preview and apply is detected.</summary>
    /// <param name="fields">The fields in stable order by key.</param>
    /// <returns>A hex SHA-256 stamp.</returns>
    public static string Stamp(IEnumerable<ReplaceableField> fields)
    {
        ArgumentNullException.ThrowIfNull(fields);

        var builder = new StringBuilder();
        // Sorting by key with ordinal comparison makes the stamp independent of the order in which
        // fields are passed.
        foreach (var field in fields.OrderBy(static f => f.Key, StringComparer.Ordinal))
        {
            // Control characters separate key, content type and text and close each field, so
            // moving characters between neighbouring fields changes the hashed string. Changing
            // only a field's content type also changes the stamp.
            builder.Append(field.Key).Append('\u0001').Append((int)field.ContentType).Append('\u0001').Append(field.Text ?? string.Empty).Append('\u0002');
        }

        // The stamp is uppercase hexadecimal: 64 characters for the 32-byte SHA-256 digest.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(builder.ToString())));
    }

    /// <summary>Builds the overlay selection key for one occurrence in one field.</summary>
    /// <param name="fieldKey">The field key.</param>
    /// <param name="occurrenceId">The occurrence id.</param>
    /// <returns><c>fieldKey#occurrenceId</c>.</returns>
    public static string SelectionId(string fieldKey, string occurrenceId)
        => fieldKey + "#" + occurrenceId;

    /// <summary>Escapes replacement text bound for HTML source; other content types take it as it is.</summary>
    /// <param name="replacement">What the human typed.</param>
    /// <param name="contentType">The single chosen content type.</param>
    /// <returns>The text to store.</returns>
    /// <remarks>
    /// Raw HTML cannot be undone by a pattern: a decoded <c>&lt;</c> stored as-is becomes a tag and swallows text around
    /// it. So what the human typed matches and is counted, but what is stored is escaped.
    /// </remarks>
    public static string ToStoredText(string replacement, ArticleContentType contentType)
    {
        replacement ??= string.Empty;
        // Only HTML content is escaped. The ampersand goes first so the entities produced for <
        // and > are not escaped again: a<b&c is stored as a&lt;b&amp;c.
        if (contentType != ArticleContentType.HTML)
        {
            return replacement;
        }

        return replacement
            .Replace("&", "&amp;", StringComparison.Ordinal)
            .Replace("<", "&lt;", StringComparison.Ordinal)
            .Replace(">", "&gt;", StringComparison.Ordinal);
    }

    private static ContentReplaceOccurrence ToOccurrence(
        NormalizedText normalized,
        string source,
        TextSpan span,
        int sourceStart,
        string replacement,
        ArticleContentType contentType)
    {
        // Before highlights the match in the normalized text. After splices the typed, unescaped
        // replacement into that text and highlights it at the same start, with the replacement's
        // length.
        var (before, beforeHighlights) = ExcerptBuilder.Build(normalized.Text, new[] { span });

        var afterText = normalized.Text[..span.Start] + replacement + normalized.Text[span.End..];
        var (after, afterHighlights) = ExcerptBuilder.Build(afterText, new[] { new TextSpan(span.Start, replacement.Length) });

        // The id joins the source start and the match length: a start of 120 and a length of 5
        // give "120:5". SelectionId prefixes it with the field key.
        return new ContentReplaceOccurrence
        {
            Id = sourceStart.ToString(CultureInfo.InvariantCulture) + ":" + span.Length.ToString(CultureInfo.InvariantCulture),
            SourceStart = sourceStart,
            SourceLength = span.Length,
            Original = source.Substring(sourceStart, span.Length),
            Replacement = ToStoredText(replacement, contentType),
            Line = normalized.LineAt(sourceStart),
            HeadingPath = normalized.HeadingPathAt(span.Start),
            Anchor = normalized.HeadingBefore(span.Start)?.Anchor,
            Before = before,
            BeforeHighlights = beforeHighlights,
            After = after,
            AfterHighlights = afterHighlights,
        };
    }

    /// <summary>
    /// Collects the raw-source spans of every protected pattern. A pattern that exceeds its match
    /// timeout ends the whole evaluation with a ContentSearchTimeoutException instead of being
    /// skipped.
    /// </summary>
    private static List<TextSpan> ProtectedSpans(string source)
    {
        var spans = new List<TextSpan>();
        foreach (var pattern in ProtectedPatterns)
        {
            try
            {
                foreach (Match match in pattern.Matches(source))
                {
                    spans.Add(new TextSpan(match.Index, match.Length));
                }
            }
            catch (RegexMatchTimeoutException ex)
            {
                throw new ContentSearchTimeoutException("The expression took too long to run; simplify it and search again.", ex);
            }
        }

        return spans;
    }
}
