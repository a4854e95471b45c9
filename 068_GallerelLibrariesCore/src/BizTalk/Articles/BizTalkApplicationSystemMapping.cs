/*
 * Holds the mapping from applications to systems and the two stored generation definitions, one
 * for an application and one for a receive port entry point. Both definitions round-trip through
 * compact JSON with web naming. Parse returns null for input that is blank, malformed or written
 * by a newer schema, instead of throwing on malformed JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

namespace Gallerel.Libraries.Core.BizTalk.Articles;

public sealed class BizTalkApplicationSystemMapping
{
    public string ApplicationName { get; set; }

    public int SystemId { get; set; }

    /// <summary>
    /// Excluded from JSON, so only the application name and system id are stored, and a
    /// deserialized mapping has SystemName null.
    /// </summary>
    [JsonIgnore]
    public string SystemName { get; set; }

    /// <summary>
    /// Returns the stored mapping for each distinct non-blank name, skipping names without one,
    /// sorted by ApplicationName in ordinal order; null or empty input gives an empty list, never
    /// null. Duplicates are removed ignoring case, while the lookup follows the dictionary's own
    /// comparer.
    /// </summary>
    public static List<BizTalkApplicationSystemMapping> Of(
        IEnumerable<string> applicationNames,
        IReadOnlyDictionary<string, BizTalkApplicationSystemMapping> systemsByApplication)
    {
        if (applicationNames == null || systemsByApplication == null || systemsByApplication.Count == 0)
        {
            return new List<BizTalkApplicationSystemMapping>();
        }

        return applicationNames
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(name => systemsByApplication.TryGetValue(name, out var mapping) ? mapping : null)
            .Where(mapping => mapping is not null)
            .OrderBy(mapping => mapping.ApplicationName, StringComparer.Ordinal)
            .ToList();
    }
}

public sealed class BizTalkApplicationGenerationDefinition
{
    public const int CurrentSchemaVersion = 1;

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading; null properties are left out
    /// when writing.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Stays 1 when the JSON has no schemaVersion, because the initializer value is kept on
    /// reading.
    /// </summary>
    public int SchemaVersion { get; set; } = CurrentSchemaVersion;

    public string EnvironmentKey { get; set; }

    public string ApplicationName { get; set; }

    public int? SystemId { get; set; }

    public List<BizTalkSensitiveFindingAtSource> SensitiveFindings { get; set; }

    public BizTalkRenderOptions Options { get; set; }

    public string Serialize() => JsonSerializer.Serialize(this, JsonOptions);

    public static BizTalkApplicationGenerationDefinition Parse(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            var definition = JsonSerializer.Deserialize<BizTalkApplicationGenerationDefinition>(json, JsonOptions);
            // A literal JSON null or a version above the current one yields null; equal or lower
            // versions, zero included, are accepted.
            return definition is null || definition.SchemaVersion > CurrentSchemaVersion ? null : definition;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}

public sealed class BizTalkEntryPointGenerationDefinition
{
    public const int CurrentSchemaVersion = 1;

    /// <summary>
    /// Same settings as the application definition, so both kinds of definition are written and
    /// read alike.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public int SchemaVersion { get; set; } = CurrentSchemaVersion;

    public string EnvironmentKey { get; set; }

    public string ReceivePortName { get; set; }

    public List<BizTalkSensitiveFindingAtSource> SensitiveFindings { get; set; }

    public BizTalkRenderOptions Options { get; set; }

    public string Serialize() => JsonSerializer.Serialize(this, JsonOptions);

    public static BizTalkEntryPointGenerationDefinition Parse(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            var definition = JsonSerializer.Deserialize<BizTalkEntryPointGenerationDefinition>(json, JsonOptions);
            return definition is null || definition.SchemaVersion > CurrentSchemaVersion ? null : definition;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
