/*
 * Builds, serializes and parses the JSON stored as a building-block document's generation
 * definition. From collects the model's sensitive findings for the artifact through a
 * BizTalkSensitiveScope. It turns empty strings into null so the serializer leaves them out.
 * Serialize writes compact camel-case JSON, and Parse reads it back with the same options and
 * rejects definitions it cannot use.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

namespace Gallerel.Libraries.Core.BizTalk.Articles;

/// <summary>
/// The building block article's persisted <c>Article.GenerationDefinition</c>: ODX hash,
/// design version, the optional composite-image ODX hash and resource id and the sensitive
/// findings at source. Schema-versioned.
/// </summary>
public sealed class BizTalkBuildingBlockGenerationDefinition
{
    public const int CurrentSchemaVersion = 1;
    /// <summary>
    /// The Web defaults write camel-case names and read property names case-insensitively. Null
    /// properties are left out of the output.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public int SchemaVersion { get; set; } = CurrentSchemaVersion;
    public string? EnvironmentKey { get; set; }
    public string? Kind { get; set; }
    public string? ArtifactName { get; set; }
    public string? ApplicationName { get; set; }
    /// <summary>ODX hash; null while unknown.</summary>
    public string? OdxHash { get; set; }
    public int? DesignVersion { get; set; }
    /// <summary>ODX hash of the composite image, when there is one.</summary>
    public string? ImageOdxHash { get; set; }
    public bool? WithImage { get; set; }
    public int? ResourceId { get; set; }
    public List<BizTalkSensitiveFindingAtSource> SensitiveFindings { get; set; } = [];

    /// <summary>
    /// Computed from the findings list and left out of the JSON.
    /// </summary>
    [JsonIgnore]
    public bool HasSensitiveFindings => SensitiveFindings.Count > 0;

    public BizTalkRenderOptions? Options { get; set; }

    public static BizTalkBuildingBlockGenerationDefinition From(
        BizTalkEnvironmentModel model,
        BizTalkBuildingBlockKind kind,
        string artifactName,
        string? applicationName,
        string? odxHash = null,
        string? imageOdxHash = null,
        int? resourceId = null,
        bool? withImage = null,
        int? designVersion = null)
    {
        ArgumentNullException.ThrowIfNull(model);
        // Facts must be added to the scope before Findings is read from it.
        var scope = new BizTalkSensitiveScope();
        scope.AddFacts(model, kind, artifactName);
        // Empty strings become null so they are not written. DesignVersion is kept only when there
        // is an ODX hash, so a version of 3 without a hash is stored as null. Options is not set
        // here.
        return new BizTalkBuildingBlockGenerationDefinition
        {
            EnvironmentKey = model.EnvironmentKey,
            Kind = BizTalkGenerationKeys.TypeCode(kind),
            ArtifactName = artifactName,
            ApplicationName = string.IsNullOrEmpty(applicationName) ? null : applicationName,
            OdxHash = string.IsNullOrEmpty(odxHash) ? null : odxHash,
            DesignVersion = string.IsNullOrEmpty(odxHash) ? null : designVersion,
            ImageOdxHash = string.IsNullOrEmpty(imageOdxHash) ? null : imageOdxHash,
            ResourceId = resourceId,
            WithImage = withImage,
            SensitiveFindings = [.. scope.Findings(model)],
        };
    }

    public string Serialize() => JsonSerializer.Serialize(this, JsonOptions);

    /// <summary>
    /// Returns null for blank input, malformed JSON, a schema version newer than
    /// CurrentSchemaVersion, or a missing Kind. The current version and older versions are
    /// accepted.
    /// </summary>
    public static BizTalkBuildingBlockGenerationDefinition? Parse(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            var definition = JsonSerializer.Deserialize<BizTalkBuildingBlockGenerationDefinition>(json, JsonOptions);
            if (definition is null || definition.SchemaVersion > CurrentSchemaVersion || string.IsNullOrEmpty(definition.Kind))
            {
                return null;
            }

            // An explicit JSON null for the findings list would leave the property null. Restoring
            // an empty list keeps HasSensitiveFindings from failing.
            definition.SensitiveFindings ??= [];
            return definition;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
