/*
 * Holds the product licence names and helpers that test whether a licence set or amount table
 * covers them. MapTypePermissions.IsLicensed passes its per-type requirement lists to
 * IsAnyLicensed, and Domains lists the two products, either of which unlocks domains.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Model.Config.Permissions;

/// <summary>
/// Product licence model: each licensed product unlocks a set of map types.
/// - BPM    = BPM map types.
/// - Mapify = C4 architecture modelling (MapType.C4DiagramSet, MapType.C4Diagram, MapType.ComponentType).
/// Domains follow exactly these two product licences.
/// </summary>
public static class ProductFeatureLicences
{
    /// <summary>Licence feature value for BPM.</summary>
    public const string BPM = "BPM";

    /// <summary>Licence feature value for Mapify.</summary>
    public const string Mapify = "Mapify";

    /// <summary>Licence products that can provide selectable Domains.</summary>
    public static IReadOnlyList<string> Domains { get; } = new[] { BPM, Mapify };

    /// <summary>
    /// True when ANY of the required licences is present in the licensed set, matched
    /// case-insensitively (e.g. "Mapify" matches "Mapify"/"mapify").
    /// </summary>
    public static bool IsAnyLicensed(IEnumerable<string> required, IEnumerable<string>? licensed)
    {
        // A null licensed set means nothing is licensed, whatever the requirement.
        if (licensed == null)
        {
            return false;
        }

        // The set is rebuilt on every call with ordinal case-insensitive comparison, so repeated
        // names, or names that differ only in case, collapse into one entry.
        var set = new HashSet<string>(licensed, StringComparer.OrdinalIgnoreCase);
        return required.Any(set.Contains);
    }

    /// <summary>
    /// Domains are usable when the BPM or the Mapify licence is enabled.
    /// </summary>
    public static bool AreDomainsLicensed(bool bpmEnabled, bool mapifyEnabled)
    {
        return bpmEnabled || mapifyEnabled;
    }

    /// <summary>
    /// Collects the amount of every key that matches BPM or Mapify, ignoring case. Returns null
    /// when there is no table, no matching key, or any matching amount is zero or negative, and
    /// otherwise the largest. Example: {"bpm": 5, "MAPIFY": 12} gives 12, while {"BPM": 5,
    /// "Mapify": 0} gives null.
    /// </summary>
    public static int? DomainLimit(IReadOnlyDictionary<string, int>? amounts)
    {
        if (amounts == null) return null;

        var values = Domains
            .SelectMany(key => amounts.Where(kv => string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase)))
            .Select(kv => kv.Value)
            .ToList();

        if (values.Count == 0 || values.Any(amount => amount <= 0)) return null;
        return values.Max();
    }
}
