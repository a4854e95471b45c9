namespace Gallerel.WebAPICore.ApiControllers.Dtos;

/// <summary>
/// Request payload for creating a C4 draft from an existing diagram-rule binding.
/// </summary>
public class CreateDraftFromBindingRequestDto
{
    /// <summary>
    /// Diagram element type.
    /// </summary>
    public int RepositoryEntityType { get; set; }

    /// <summary>
    /// Repository entity identifier for the draft diagram element.
    /// </summary>
    public int RepositoryEntityId { get; set; }

    /// <summary>
    /// Optional source diagram identifier.
    /// </summary>
    public int? SourceDiagramId { get; set; }

    /// <summary>
    /// Optional source rule identifier.
    /// </summary>
    public string? SourceRuleId { get; set; }

    /// <summary>
    /// Optional caller-provided display name.
    /// </summary>
    public string? EntityName { get; set; }
}
