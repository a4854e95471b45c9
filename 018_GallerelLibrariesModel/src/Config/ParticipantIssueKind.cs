namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Identifies a system-level participant contract issue serialized in InfoPath attempt metadata.
/// </summary>
public enum ParticipantIssueKind
{
    /// <summary>
    /// A required transport contract could not be resolved for a reachable partner system.
    /// </summary>
    MissingTransportContractMatch,

    /// <summary>
    /// Multiple transport contract candidates matched the same reachable partner system.
    /// </summary>
    AmbiguousTransportContractMatch,

    /// <summary>
    /// A business-endpoint-confirmed business contract endpoint could not be attributed to exactly one internal system assignment.
    /// </summary>
    MissingSystemAssignment,

    /// <summary>
    /// A contract actually ties two internal systems together inside a single integration.
    /// </summary>
    CrossSystemTransportContract,
    Ambiguous = AmbiguousTransportContractMatch,
    NoOwningSystem = MissingSystemAssignment,
    ContractMismatch = 4,
    SystemHealthConflict = 5,
}
