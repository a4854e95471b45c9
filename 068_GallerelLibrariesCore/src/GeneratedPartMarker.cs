using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Reads and writes the explicit marker that separates generated content from content written by a person.
/// </summary>
/// <remarks>
/// The opening marker is a single HTML comment on its own line at the START of the part. It carries the
/// Section key, a hash of the generated body and, optionally, the generator id. <see cref="WrapForExport"/>
/// also ends the generated block with the closing marker on its own line; <see cref="Compose"/> writes only
/// the opening marker followed by the body.
/// </remarks>
public static class GeneratedPartMarker
{
    /// <summary>The closing marker; the opening marker mirrors it with <c>gallerel:generated key="..."</c>.</summary>
    public const string ClosingMarker = "<!-- /gallerel:generated -->";

    /// <summary>Builds the opening marker for one Section.</summary>
    /// <param name="key">The Section key, for example <c>log-variable-catalog@atm-debit</c>.</param>
    /// <param name="body">The generated markdown that follows the marker.</param>
    /// <param name="generator">The generator id, recorded so the producer can be checked.</param>
    public static string Build(string key, string body, string generator)
    {
        // Null, empty or whitespace keys are rejected; the generator, by contrast, is optional.
        if (string.IsNullOrWhiteSpace(key))
        {
            throw new ArgumentException("A Generated Part marker needs a Section Key.", nameof(key));
        }

        // Attributes are written in key, hash, generator order, the only order the OpeningMarker
        // pattern accepts.
        var builder = new StringBuilder("<!-- gallerel:generated key=\"").Append(key.Trim()).Append('"')
            .Append(" hash=\"").Append(ComputeHash(body)).Append('"');

        // A blank generator leaves out the attribute entirely instead of writing an empty value.
        if (!string.IsNullOrWhiteSpace(generator))
        {
            builder.Append(" generator=\"").Append(generator.Trim()).Append('"');
        }

        return builder.Append(" -->").ToString();
    }

    /// <summary>Writes the opening marker on its own line, followed by the generated body.</summary>
    public static string Compose(string key, string body, string generator)
    {
        // A null body is written as empty, so the hash in the marker matches ComputeHash of an
        // empty body.
        return Build(key, body, generator) + "\n" + (body ?? string.Empty);
    }

    /// <summary>Splits a Generated Part's content into its opening marker (if any) and the body below it.</summary>
    /// <returns><c>true</c> when a marker was found; otherwise the whole content is the body.</returns>
    public static bool TryParse(string content, out Marker marker, out string body)
    {
        marker = null;
        // When there is no marker, the whole content is returned as the body.
        body = content ?? string.Empty;
        if (string.IsNullOrEmpty(content))
        {
            return false;
        }

        // The marker is only recognised at the very start of the content, after optional leading
        // whitespace; a marker further down is body text.
        var match = OpeningMarker.Match(content);
        if (!match.Success)
        {
            return false;
        }

        marker = new Marker(match.Groups["key"].Value, match.Groups["hash"].Value, match.Groups["generator"].Value);
        // The match includes the marker's line break, so the body starts on the next line.
        body = content.Substring(match.Length);
        return true;
    }

    /// <summary>The body of a Generated Part, with its opening marker removed.</summary>
    public static string Body(string content)
    {
        TryParse(content, out _, out var body);
        return body;
    }

    /// <summary>
    /// True when the generated part no longer hashes to what its marker recorded, which means the
    /// generated block was edited by hand.
    /// </summary>
    public static bool HasDrifted(string content)
    {
        // Content without a marker or without a hash never counts as drifted.
        return TryParse(content, out var marker, out var body)
               && !string.IsNullOrEmpty(marker.Hash)
               && !string.Equals(marker.Hash, ComputeHash(body), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>SHA-256 of the body, lower-case, normalised to one end-of-line convention.</summary>
    public static string ComputeHash(string body)
    {
        // CRLF and lone CR become LF and trailing whitespace is dropped, so changes in line
        // endings or in trailing newlines alone do not cause drift.
        var text = (body ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').TrimEnd();
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }

    /// <summary>
    /// Wraps one Section between an opening marker and the closing marker. A Section that already has an
    /// opening marker keeps it; otherwise one is built for the given key.
    /// </summary>
    public static string WrapForExport(string key, string content)
    {
        // An existing opening marker with a key is kept word for word, including its recorded
        // hash; in every other case a new one is built from the body without a generator.
        var opening = TryParse(content, out var marker, out var body) && !string.IsNullOrEmpty(marker.Key)
            ? content.Substring(0, content.Length - body.Length).TrimEnd()
            : Build(key, body, string.Empty);

        // The body's trailing whitespace is trimmed so the closing marker always sits on the line
        // right after the content.
        return opening + "\n" + (body ?? string.Empty).TrimEnd() + "\n" + ClosingMarker;
    }

    /// <summary>Body text shown only until the generator runs, so a fresh Section is never blank.</summary>
    public static string EmptyState(string name, string key)
    {
        return $"> _{(string.IsNullOrWhiteSpace(name) ? "This section" : name.Trim())}_ (`{key}`) has not been generated yet. It is filled in by the generator; it cannot be written by hand.";
    }

    /// <summary>
    /// Without Multiline, ^ matches only at the start of the string; hash and generator are
    /// optional but must come in that order after key.
    /// </summary>
    private static readonly Regex OpeningMarker = new(
        @"^\s*<!--\s*gallerel:generated\s+key=""(?<key>[^""]*)""(?:\s+hash=""(?<hash>[^""]*)"")?(?:\s+generator=""(?<generator>[^""]*)"")?\s*-->[ \t]*(?:\r?\n|$)",
        RegexOptions.CultureInvariant | RegexOptions.Compiled);

    /// <summary>The values carried by one generated-part marker.</summary>
    public sealed record Marker(string Key, string Hash, string Generator);
}
