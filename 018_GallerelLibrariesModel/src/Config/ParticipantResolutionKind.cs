namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Identifies the resolved counterpart created for a truthful business endpoint participant.
/// </summary>
public enum ParticipantResolutionKind
{
    /// <summary>
    /// The endpoint matched exactly one canonical Service node.
    /// </summary>
    Service,

    /// <summary>
    /// The endpoint matched exactly one canonical Contract node.
    /// </summary>
    Contract,

    /// <summary>
    /// The endpoint matched more than one canonical destination.
    /// </summary>
    Ambiguous,

    /// <summary>
    /// The endpoint did not match any canonical Service or Contract destination.
    /// </summary>
    Unknown,
    AmbiguousParticipant = Ambiguous,
    UnknownParticipant = Unknown,
}
