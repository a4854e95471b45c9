namespace Gallerel.Agent.AzureLogicApps.DataAccess.Data;

/// <summary>
/// Whether the agent database accepts the per-workflow run history retention (@runHistoryRetentionDays):
/// assumed until a procedure refuses the parameter; shared by all scopes, so it is learned once.
/// </summary>
public class RunHistoryRetentionSchemaSupport
{
    private int _unsupported;

    public bool IsSupported => Volatile.Read(ref _unsupported) == 0;

    /// <summary>Marks the retention as not supported; true only for the call that changed it.</summary>
    public bool MarkUnsupported() => Interlocked.Exchange(ref _unsupported, 1) == 0;
}
