namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// What an end of a Dynamic step resolved to.
/// </summary>
public enum C4DynamicStepEndKind
{
    Unbound,
    Resolved,
    Unclassified,
    Uncertain,
    External,
    System,
    Infrastructure
}

/// <summary>
/// Kind of problem found on a Dynamic step.
/// </summary>
public enum C4DynamicStepIssueKind
{
    MessageTypeMissingFromContract,
    CannotResolveToTransport,
    UnclassifiedParticipant
}
