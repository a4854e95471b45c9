/*
 * Mutable property bag with no logic; every filter except the failed-runs flag is nullable and may
 * be left unset.
 */
namespace Gallerel.Agent.Azure.Services.Actions;

public sealed class DataFactoryPipelineHistoryOptions
{
    public bool IsFailedRunsMode { get; set; }
    public int? RunStatus { get; set; }
    public string? LogText { get; set; }
    public string? GroupId { get; set; }
    public int? LookBackInterval { get; set; }
}
