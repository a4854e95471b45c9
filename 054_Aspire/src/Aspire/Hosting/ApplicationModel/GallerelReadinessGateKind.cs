namespace Aspire.Hosting.ApplicationModel;

/// <summary>
/// Selects how an init gate determines a subject is ready.
/// </summary>
public enum GallerelReadinessGateKind
{
    /// <summary>Subject is running and its health check passes.</summary>
    RunningAndHealthy,

    /// <summary>Subject has run to completion (the migration/init case).</summary>
    RanToCompletion
}
