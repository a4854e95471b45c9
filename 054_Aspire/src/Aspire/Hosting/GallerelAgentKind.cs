namespace Aspire.Hosting;

/// <summary>
/// Describes the operational role of a Gallerel Agent.
/// </summary>
public enum GallerelAgentKind
{
    /// <summary>
    /// Agent that executes monitoring workflows.
    /// </summary>
    Monitoring,

    /// <summary>
    /// Agent that executes log-management workflows.
    /// </summary>
    Log,
}
