/*
 * Describes a next-layer preview: the source diagram and its focus, the target type, any required
 * or suggested scope entity, and whether generation may go ahead. The string fields start as empty
 * strings and Warnings starts as an empty list, so a fresh instance has nulls only in its nullable
 * scope fields.
 */
using System.Collections.Generic;

namespace Gallerel.WebAPICore.ApiControllers.Dtos;
public class C4GenerateNextLayerPreviewResponseDto
{
    public string TargetDiagramTypeName { get; set; } = string.Empty;

    public int SourceDiagramId { get; set; }

    public int SourceDiagramType { get; set; }

    public string SourceFocusKind { get; set; } = string.Empty;

    public string SourceFocusName { get; set; } = string.Empty;

    public int TargetDiagramType { get; set; }

    public int? RequiredScopeEntityType { get; set; }

    public string? RequiredScopeEntityTypeName { get; set; }

    public int? SuggestedScopeEntityType { get; set; }

    public int? SuggestedScopeEntityId { get; set; }

    public string? SuggestedScopeEntityName { get; set; }

    public string ScopeStatus { get; set; } = string.Empty;

    public bool CanGenerate { get; set; }

    public List<string> Warnings { get; set; } = new();
}
