/*
 * Records that carry BizTalk discovery results: an environment's connection details and, for each
 * application, its counts of artifacts.
 */
namespace Gallerel.WebAPICore.Services;

public record BizTalkDiscoveryEnvironmentDto(
    long LogAgentValueId,
    string LogAgentName,
    string EnvironmentDisplayName,
    string MgmtServerName,
    string MgmtDatabaseName,
    string DTAServerName,
    string DTADatabaseName,
    int LogAgentSourceId = 0);

/// <summary>
/// ApplicationId defaults to 0 when the caller leaves it out.
/// </summary>
public record BizTalkDiscoveryApplicationDto(
    string Name,
    string? Description,
    int ReceivePortCount,
    int ReceiveLocationCount,
    int SendPortCount,
    int SendPortGroupCount,
    int OrchestrationCount,
    int MapCount,
    int SchemaCount,
    int PipelineCount,
    int AssemblyCount,
    int ReferencedApplicationCount,
    int ApplicationId = 0);
