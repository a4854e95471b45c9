/*
 * Splits a comma separated reference string into four groups: endpoint Ids, endpoint Names, whole
 * numbers too large for an int, and a count of blank entries. Parse is the only way to build an
 * instance, and nothing changes the lists afterwards. Matches then tests an endpoint against the
 * Ids or the case insensitive Names, and Describe renders those same two lists for logging.
 * IsWellFormed lets a caller reject input that would match nothing or be read ambiguously.
 */
using System.Globalization;

namespace Gallerel.Agent.NonEvents.Helpers;

/// <summary>
/// The entries of a comma separated integration endpoint reference string. Each entry that is purely
/// numeric may refer to an integration endpoint by its database Id. Any other entry is treated as an
/// endpoint Name. Entries that are numeric, but not within the Integer range, are kept as
/// <see cref="OutOfRangeIds"/> which a consumer must not invent a match for.
/// </summary>
public sealed class EndpointReferences
{
    private EndpointReferences(IReadOnlyList<int> ids, IReadOnlyList<string> names, IReadOnlyList<string> outOfRangeIds, int emptyEntries)
    {
        Ids = ids;
        Names = names;
        OutOfRangeIds = outOfRangeIds;
        EmptyEntries = emptyEntries;
    }

    /// <summary>The endpoint references that can be resolved to an integer Id.</summary>
    public IReadOnlyList<int> Ids { get; }

    /// <summary>The endpoint references that are treated as endpoint Names.</summary>
    public IReadOnlyList<string> Names { get; }

    /// <summary>The whole numeric entries that are outside the range of a 32-bit Integer. They are
    /// never silently converted to a wrong Id.</summary>
    public IReadOnlyList<string> OutOfRangeIds { get; }

    /// <summary>The number of blank entries, such as repeated separators. A blank String is not an
    /// endpoint reference.</summary>
    public int EmptyEntries { get; }

    /// <summary>Whether the value holds no resolvable reference, that is both <see cref="Ids"/> and
    /// <see cref="Names"/> are empty.</summary>
    public bool IsEmpty => Ids.Count == 0 && Names.Count == 0;

    /// <summary>Whether the value is unambiguous. It holds resolvable references and no blank entry
    /// and no numeric entry is out of range.</summary>
    public bool IsWellFormed => !IsEmpty && EmptyEntries == 0 && OutOfRangeIds.Count == 0;

    /// <summary>
    /// Parses a comma separated list of endpoint references.
    /// </summary>
    public static EndpointReferences Parse(string? value)
    {
        var ids = new List<int>();
        var names = new List<string>();
        var outOfRange = new List<string>();
        var empty = 0;

        // Null, empty or blank input gives an instance with no entries and EmptyEntries of zero,
        // so IsEmpty is true and IsWellFormed is false.
        if (string.IsNullOrWhiteSpace(value))
            return new EndpointReferences(ids, names, outOfRange, empty);

        foreach (var candidate in value.Split(','))
        {
            // Trimming lets " 7 , Policy " give Id 7 and the Name 'Policy'.
            var entry = candidate.Trim();

            // Repeated or trailing separators are counted but not stored: "7,,8," gives Ids 7 and
            // 8 and EmptyEntries 2.
            if (entry.Length == 0)
            {
                empty++;
                continue;
            }

            // Anything that is not a signed run of ASCII digits, such as "12a" or "1.5", becomes a
            // Name as written.
            if (!IsWholeNumber(entry))
            {
                names.Add(entry);
                continue;
            }

            // A sign is allowed here because IsWholeNumber accepts one. "-3" gives Id -3, while
            // "99999999999" overflows and goes to OutOfRangeIds instead of becoming some other Id.
            if (int.TryParse(entry, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var id))
                ids.Add(id);
            else
                outOfRange.Add(entry);
        }

        return new EndpointReferences(ids, names, outOfRange, empty);
    }

    /// <summary>
    /// Whether the resolvable references match an endpoint, by its database Id or by its Name. The
    /// Name comparison is case insensitive.
    /// </summary>
    public bool Matches(int endpointId, string? endpointName) =>
        Ids.Contains(endpointId)
        || (endpointName is not null && Names.Any(name => string.Equals(name, endpointName, StringComparison.OrdinalIgnoreCase)));

    /// <summary>Describes the resolvable references for a log entry, such as: 7, 8, 'Policy Endpoint'</summary>
    public string Describe() =>
        string.Join(", ",
            Ids.Select(id => id.ToString(CultureInfo.InvariantCulture))
               .Concat(Names.Select(name => $"'{name}'")));

    private static bool IsWholeNumber(string entry)
    {
        // Only one leading sign is stripped. "--5" still has a '-' among its digits and becomes a
        // Name, and a lone "+" leaves no digits.
        var digits = entry.StartsWith('-') || entry.StartsWith('+') ? entry.AsSpan(1) : entry.AsSpan();

        // IndexOfAnyExceptInRange returns -1 when every char is '0' to '9', so the result is true
        // only for a non-empty digit run.
        return digits.Length > 0 && digits.IndexOfAnyExceptInRange('0', '9') < 0;
    }
}
