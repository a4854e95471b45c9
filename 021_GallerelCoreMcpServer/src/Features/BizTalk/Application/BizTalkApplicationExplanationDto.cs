namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Comprehensive explanation of a BizTalk application combining live BizTalkExplorer metadata,
/// static artifact structure, and Vision system messages and missed messages.
/// Cross-references three data sources for migration readiness assessment.
/// </summary>
/// <param name="ApplicationName">BizTalk application name.</param>
/// <param name="Description">Application description from BizTalk.</param>
/// <param name="IsSystem">Whether this is a BizTalk system application.</param>
/// <param name="IsDefault">Whether this is the default BizTalk application.</param>
/// <param name="DateModified">Last modification date in BizTalk management DB.</param>
/// <param name="ReferencedApplicationCount">Number of BizTalk application references.</param>
/// <param name="ReferencedApplicationNames">Names of BizTalk application references.</param>
/// <param name="Assemblies">Deployed BizTalk assemblies (from live BizTalkExplorer).</param>
/// <param name="Orchestrations">Orchestrations with bound ports (from static JSON).</param>
/// <param name="Bindings">Complete binding information correlating orchestrations to physical ports.</param>
/// <param name="ReceivePorts">Receive ports with source locations (from live BizTalkExplorer).</param>
/// <param name="ReceiveLocations">Receive locations with transport details (from live BizTalkExplorer).</param>
/// <param name="SendPorts">Send ports with transport details (from live BizTalkExplorer).</param>
/// <param name="SendPortGroups">Send port groups (from live BizTalkExplorer).</param>
/// <param name="Maps">Deployed BizTalk maps (from static JSON).</param>
/// <param name="Schemas">Deployed BizTalk schemas (from static JSON).</param>
/// <param name="Pipelines">BizTalk pipelines (from static JSON).</param>
/// <param name="EndPoints">Vision endpoints for this application with PipelineSupportNote.</param>
/// <param name="MessageTypes">Vision message types bound to this application with PipelineSupportNote.</param>
/// <param name="StatusSummary">Vision artifact status summary (migration readiness).</param>
/// <param name="ActivitySummary">Vision LogPoint message flow summary (activity metrics).</param>
/// <param name="MigrationNotes">Human-readable migration readiness notes.</param>
public record BizTalkApplicationExplanationDto(
    string ApplicationName,
    string Description,
    bool IsSystem,
    bool IsDefault,
    DateTime? DateModified,
    int ReferencedApplicationCount,
    List<string> ReferencedApplicationNames,
    List<BizTalkAssemblyDto> Assemblies,
    List<BizTalkOrchestrationDto> Orchestrations,
    BizTalkBindingsExplanationDto Bindings,
    List<BizTalkReceivePortDto> ReceivePorts,
    List<BizTalkReceiveLocationDto> ReceiveLocations,
    List<BizTalkSendPortDto> SendPorts,
    List<BizTalkSendPortGroupDto> SendPortGroups,
    List<BizTalkMapDto> Maps,
    List<BizTalkSchemaDto> Schemas,
    List<BizTalkPipelineDto> Pipelines,
    List<EnrichedEndPointDto> EndPoints,
    List<EnrichedMessageTypeDto> MessageTypes,
    ArtifactStatusSummaryDto StatusSummary,
    LogPointActivitySummaryDto ActivitySummary,
    List<string> MigrationNotes);
