/*
 * Reads pipeline definition XML into stages of components. Stage and Component elements are found
 * by local name at any depth, so XML namespaces do not matter. Each stage's CategoryId, with
 * braces stripped, is looked up for a name and order; unknown ids get a generic stage at order 99.
 * Components with a blank Name are skipped, and a stage left without components is dropped. Blank
 * or malformed XML yields an empty list instead of an exception.
 */
using System.Xml.Linq;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Parses BizTalk pipeline definition XML and stage/component raw names into
/// processing-stage order and readable component labels for runtime flow.
/// </summary>
public static class BizTalkPipelineDefinitionParser
{
    /// <summary>
    /// Lookup ignores case and expects ids without braces, as NormalizeCategoryId produces them.
    /// The Order values 1 to 7 drive the final sort of stages.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, (string DisplayName, int Order)> StageCategories =
        new Dictionary<string, (string DisplayName, int Order)>(StringComparer.OrdinalIgnoreCase)
        {
            ["9d0e4103-4cce-4536-83fa-4a5040674ad6"] = ("Decode", 1),
            ["9d0e4105-4cce-4536-83fa-4a5040674ad6"] = ("Disassemble", 2),
            ["9d0e410d-4cce-4536-83fa-4a5040674ad6"] = ("Validate", 3),
            ["9d0e410e-4cce-4536-83fa-4a5040674ad6"] = ("Resolve Party", 4),
            ["9d0e4101-4cce-4536-83fa-4a5040674ad6"] = ("Pre-Assemble", 5),
            ["9d0e4107-4cce-4536-83fa-4a5040674ad6"] = ("Assemble", 6),
            ["9d0e4108-4cce-4536-83fa-4a5040674ad6"] = ("Encode", 7)
        };

    /// <summary>
    /// Keys are bare type names. Assembly details after a comma are stripped by
    /// NormalizeRawComponentName before any lookup.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> ComponentDisplayNames =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Microsoft.BizTalk.Component.XmlDasmComp"] = "XML Disassembler",
            ["Microsoft.BizTalk.Component.XmlAsmComp"] = "XML Assembler",
            ["Microsoft.BizTalk.Component.FFDasmComp"] = "Flat File Disassembler",
            ["Microsoft.BizTalk.Component.FFAsmComp"] = "Flat File Assembler",
            ["Microsoft.BizTalk.Component.MIME_SMIME_Decoder"] = "MIME/SMIME Decoder",
            ["Microsoft.BizTalk.Component.MIME_SMIME_Encoder"] = "MIME/SMIME Encoder",
            ["Microsoft.BizTalk.Component.PartyResolution"] = "Party Resolution",
            ["Microsoft.BizTalk.Component.XmlValidator"] = "XML Validator",
            ["Microsoft.BizTalk.Component.JsonEncoder"] = "JSON Encoder",
            ["Microsoft.BizTalk.Component.JsonDecoder"] = "JSON Decoder",
            ["Microsoft.BizTalk.Component.BtfDasmComp"] = "BTF Disassembler",
            ["Microsoft.BizTalk.Component.BtfAsmComp"] = "BTF Assembler"
        };

    public static IReadOnlyList<BizTalkPipelineStageDto> Parse(string? pipelineDataXml)
    {
        if (string.IsNullOrWhiteSpace(pipelineDataXml))
        {
            return Array.Empty<BizTalkPipelineStageDto>();
        }

        XDocument document;
        // Only XmlException is caught here; any other exception from parsing propagates to the
        // caller.
        try
        {
            document = XDocument.Parse(pipelineDataXml);
        }
        catch (System.Xml.XmlException)
        {
            return Array.Empty<BizTalkPipelineStageDto>();
        }

        var stages = new List<BizTalkPipelineStageDto>();

        foreach (var stageElement in document.Descendants().Where(e => string.Equals(e.Name.LocalName, "Stage", StringComparison.Ordinal)))
        {
            // A missing CategoryId attribute casts to null, normalizes to empty, and resolves to
            // the generic stage.
            var categoryId = NormalizeCategoryId((string?)stageElement.Attribute("CategoryId"));
            var (stageName, order) = ResolveStage(categoryId);
            var components = stageElement
                .Descendants()
                .Where(e => string.Equals(e.Name.LocalName, "Component", StringComparison.Ordinal))
                .Where(e => !string.IsNullOrWhiteSpace((string?)e.Attribute("Name")))
                .Select(e =>
                {
                    // The null-forgiving cast is sound because the previous Where already excluded
                    // components without a non-blank Name.
                    var rawName = (string)e.Attribute("Name")!;
                    return new BizTalkPipelineComponentDto(
                        DisplayName: ResolveComponentDisplayName(rawName),
                        RawName: NormalizeRawComponentName(rawName),
                        DocumentSpecName: ExtractDocumentSpecName(e),
                        Properties: ExtractProperties(e));
                })
                .ToList();

            if (components.Count == 0)
            {
                continue;
            }

            stages.Add(new BizTalkPipelineStageDto(stageName, order, components));
        }

        // The sort is stable, so several unknown stages at order 99 keep their document order.
        return stages
            .OrderBy(stage => stage.StageOrder)
            .ToList();
    }

    /// <summary>
    /// For example, "Microsoft.BizTalk.Component.XmlDasmComp" followed by a comma and assembly
    /// details maps to "XML Disassembler". An unknown "My.Custom.Stamp" falls back to "Stamp". A
    /// name ending in a dot has an empty last segment, so the full name is returned. Blank input
    /// returns "Pipeline Component".
    /// </summary>
    public static string ResolveComponentDisplayName(string? rawComponentName)
    {
        var normalized = NormalizeRawComponentName(rawComponentName);
        if (string.IsNullOrWhiteSpace(normalized))
        {
            return "Pipeline Component";
        }

        if (ComponentDisplayNames.TryGetValue(normalized, out var display))
        {
            return display;
        }

        var lastSegment = normalized.Split('.', StringSplitOptions.None).LastOrDefault();
        return string.IsNullOrWhiteSpace(lastSegment) ? normalized : lastSegment;
    }

    /// <summary>
    /// Keeps only the text before the first comma, trimmed; blank input gives an empty string.
    /// </summary>
    private static string NormalizeRawComponentName(string? rawComponentName)
    {
        if (string.IsNullOrWhiteSpace(rawComponentName))
        {
            return string.Empty;
        }

        var commaIndex = rawComponentName.IndexOf(',');
        var typeName = commaIndex >= 0 ? rawComponentName[..commaIndex] : rawComponentName;
        return typeName.Trim();
    }

    /// <summary>
    /// Trims whitespace before braces, so " {abc} " becomes "abc".
    /// </summary>
    private static string NormalizeCategoryId(string? categoryId)
    {
        return string.IsNullOrWhiteSpace(categoryId)
            ? string.Empty
            : categoryId.Trim().Trim('{', '}');
    }

    private static (string DisplayName, int Order) ResolveStage(string categoryId)
    {
        return StageCategories.TryGetValue(categoryId, out var stage)
            ? stage
            : ("Pipeline Stage", 99);
    }

    /// <summary>The component's configured properties (children of its Properties element) by name; the last of a repeated name wins.</summary>
    private static Dictionary<string, string?>? ExtractProperties(XElement componentElement)
        => componentElement.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, "Properties", StringComparison.Ordinal))?
            .Elements()
            .GroupBy(e => e.Name.LocalName, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => (string?)g.Last().Value, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Reads the first Properties child, then its first DocumentSpecName child matched
    /// case-insensitively, and drops any assembly part. For example, "Ns.OrderSchema, Ns.Schemas"
    /// gives "Ns.OrderSchema". A missing or blank value gives null.
    /// </summary>
    private static string? ExtractDocumentSpecName(XElement componentElement)
    {
        var properties = componentElement.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, "Properties", StringComparison.Ordinal));
        if (properties is null)
        {
            return null;
        }

        var documentSpec = properties
            .Elements()
            .FirstOrDefault(e => string.Equals(e.Name.LocalName, "DocumentSpecName", StringComparison.OrdinalIgnoreCase));
        if (documentSpec is null)
        {
            return null;
        }

        var raw = documentSpec.Value?.Trim();
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        var commaIndex = raw.IndexOf(',', StringComparison.Ordinal);
        return commaIndex < 0 ? raw : raw[..commaIndex].Trim();
    }
}

/// <summary>
/// Properties is null when the component has no Properties element, but an empty dictionary when
/// that element has no children.
/// </summary>
public sealed record BizTalkPipelineComponentDto(
    string DisplayName,
    string RawName,
    string? DocumentSpecName = null,
    IReadOnlyDictionary<string, string?>? Properties = null);

/// <summary>
/// StageOrder is 1 to 7 for known categories and 99 otherwise.
/// </summary>
public sealed record BizTalkPipelineStageDto(
    string StageName,
    int StageOrder,
    IReadOnlyList<BizTalkPipelineComponentDto> Components);
