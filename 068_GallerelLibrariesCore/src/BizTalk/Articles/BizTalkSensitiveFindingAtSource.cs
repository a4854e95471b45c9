/*
 * Describes one fix-at-source finding and reads a list of them back from stored JSON. Read
 * deserialises a private wrapper that holds a schema version and the finding list. It returns an
 * empty list instead of throwing whenever the text is missing, is not JSON, or is from a newer
 * schema. NullIfEmpty turns an empty result into null, so callers treat empty and absent alike.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Libraries.Core.BizTalk.Articles;

/// <summary>
/// One <em>Needs fixing at source?</em> finding read from the stored AzureBlob source.
/// </summary>
public sealed class BizTalkSensitiveFindingAtSource
{
    public string ArtifactKind { get; set; }
    public string ArtifactName { get; set; }
    public string Location { get; set; }
    public string Detail { get; set; }
    /// <summary>
    /// BizTalkSensitiveScope.Findings sets this to true for a not-shown artifact and leaves it null
    /// for a printed one, so that path never writes false.
    /// </summary>
    public bool? NotShown { get; set; }

    /// <summary>
    /// The Web defaults give camelCase member names and case-insensitive matching, so
    /// "sensitiveFindings" and "SensitiveFindings" both bind.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions =
        new(JsonSerializerDefaults.Web);

    private sealed class StoredFindings
    {
        /// <summary>
        /// A missing version deserialises as 0 and is accepted; Read rejects only values above 1.
        /// </summary>
        public int SchemaVersion { get; set; }
        public List<BizTalkSensitiveFindingAtSource> SensitiveFindings { get; set; }
    }

    /// <summary>
    /// The sensitive findings in stored AzureBlob source JSON — in file order. Null,
    /// blank, malformed, or from a newer schema than this engine understands → an empty list and no exception.
    /// </summary>
    public static List<BizTalkSensitiveFindingAtSource> Read(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return new List<BizTalkSensitiveFindingAtSource>();
        try
        {
            // The JSON literal null deserialises to a null wrapper, which the next check turns
            // into an empty list.
            var stored = JsonSerializer.Deserialize<StoredFindings>(json, JsonOptions);
            if (stored == null || stored.SchemaVersion > 1 || stored.SensitiveFindings == null)
                return new List<BizTalkSensitiveFindingAtSource>();
            // Null entries left by a JSON null in the array are dropped; unknown extra members are ignored.
            return stored.SensitiveFindings.Where(f => f != null).ToList();
        }
        catch (JsonException)
        {
            return new List<BizTalkSensitiveFindingAtSource>();
        }
    }

    /// <summary>A present but empty list is equivalent to absent.</summary>
    public static List<BizTalkSensitiveFindingAtSource> NullIfEmpty(List<BizTalkSensitiveFindingAtSource> findings)
        => findings is { Count: > 0 } ? findings : null;
}
