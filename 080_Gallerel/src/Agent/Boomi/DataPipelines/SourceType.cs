namespace Gallerel.Agent.Boomi.DataPipelines;

/// <summary>
/// The kinds of data the collectors write to the monitoring channel; each processor handles one.
/// </summary>
public enum SourceType
{
    AIDiagnostics = 0,
    Atom = 1,
    Molecule = 2,
    Process = 3,
    FailedExecution = 4,
    Environment = 5,
    Account = 6,
    Certificate = 7
}
