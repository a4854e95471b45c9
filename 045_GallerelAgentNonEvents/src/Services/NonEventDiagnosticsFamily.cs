namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Which kind of Non-Event configuration a diagnostics report is built for.
/// </summary>
public enum NonEventDiagnosticsFamily
{
    FullInterval,

    PartialInterval,

    MonthlyInterval
}
