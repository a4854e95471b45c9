namespace Gallerel.Libraries.Core;

/// <summary>
/// A single graph invariant violation.
/// </summary>
public sealed class C4GraphInvariantViolation
{
    /// <summary>The specific invariant that was violated.</summary>
    public C4GraphInvariantCode Code { get; init; }

    /// <summary>Human-readable description of the violation.</summary>
    public string Message { get; init; } = string.Empty;

    /// <summary>ID of the entity associated with this violation (DiagramBoundary, DiagramNode, etc.).</summary>
    public int? EntityId { get; init; }

    /// <summary>Alias of the entity associated with this violation.</summary>
    public string? Alias { get; init; }
}

/// <summary>
/// The member order sets the numeric values; reordering members changes any persisted or
/// serialized codes. RuntimeStepReferencesMissingNode is never produced by the validator.
/// </summary>
public enum C4GraphInvariantCode { DuplicateNodeId, DuplicateBoundaryId, DuplicateConnectorId, DuplicateNodeAlias, DuplicateBoundaryAlias, EdgeEndpointMissing, NodeBoundaryMissing, BoundaryParentMissing, BoundaryParentCycle, RuntimeStepReferencesMissingNode, DuplicateRuntimeStepOrder, NonPositiveRuntimeStepOrder, DuplicateConnectorRelOrder }
