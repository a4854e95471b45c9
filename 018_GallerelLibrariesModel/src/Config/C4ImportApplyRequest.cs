/*
 * Request to apply an imported diagram. It carries the source markup and format, plus the name,
 * level, state, mode and set of the diagram to create. It also holds per-alias conflict
 * resolutions and entity type overrides, relationships, icon suggestions, Drawio flow-splitting
 * and geometry options, and the chosen subject and scope.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Types;

#nullable enable

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class C4ImportApplyRequest
{
    /// <summary>
    /// Marked Required for DataAnnotations validation, which rejects empty strings by default, so
    /// the empty-string default fails validation until markup is supplied.
    /// </summary>
    [Required]
    public string MermaidMarkup { get; set; } = string.Empty;
    public C4SourceFormat SourceFormat { get; set; }
    [Required]
    public string DiagramName { get; set; } = string.Empty;
    /// <summary>
    /// Diagram level head segment (Context, Container, Component).
    /// </summary>
    public int DiagramLevel { get; set; } = 2;
    /// <summary>
    /// DiagramState and DiagramMode are plain ints defaulting to 1 here, while C4DiagramModel
    /// stores both as enums.
    /// </summary>
    public int DiagramState { get; set; } = 1;
    public int DiagramMode { get; set; } = 1;
    public int C4DiagramSetId { get; set; }
    public Dictionary<string, C4NodeEntityType>? EntityTypeOverrides { get; set; }
    public C4DiagramType? DiagramTypeOverride { get; set; }
    public List<C4ImportConflictResolution> ConflictResolutions { get; set; } = new();
    public List<C4ImportRelationship>? Relationships { get; set; }
    public List<C4ImportIconSuggestion>? IconSuggestions { get; set; }
    public bool DrawioSplitFlowOnNewLine { get; set; } = true;
    public bool PreserveImportedGeometry { get; set; }
    public bool DrawioSplitFlowOnComma { get; set; }
    public bool DrawioSplitFlowOnSemicolon { get; set; }
    public int? SelectedSubjectEntityType { get; set; }
    public int? SelectedSubjectEntityId { get; set; }
    public string? SelectedScopeImportAlias { get; set; }
    public int? ComponentSubjectEntityType { get; set; }
    public int? ComponentSubjectEntityId { get; set; }
}
