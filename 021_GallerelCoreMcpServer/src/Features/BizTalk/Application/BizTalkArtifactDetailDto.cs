namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Detail DTO containing the properties of all BizTalk artifact types
/// (Application, ReceivePort, SendPort, Orchestration, Pipeline, Schema, Host).
/// Properties that do not apply to an artifact type are left null.
/// </summary>
public record BizTalkArtifactDetailDto(
    string ArtifactType,
    string Name,
    string ApplicationName,
    string Description,
    bool? IsTwoWay,
    int? Authentication,
    int? ReceiveLocationCount,
    string ReceivePortName,
    string Address,
    string TransportType,
    bool? IsPrimary,
    bool? IsEnabled,
    string ReceivePipeline,
    string SendPipeline,
    string Status,
    bool? IsDynamic,
    string PrimaryTransportAddress,
    string PrimaryTransportType,
    string SecondaryTransportAddress,
    string SecondaryTransportType,
    int? SendPortCount,
    string FullName,
    string Host,
    string AssemblyName,
    List<OrchestrationPortBindingDto> PortBindings,
    string SourceSchema,
    string TargetSchema,
    string SchemaType,
    string PipelineType,
    string Version,
    string Culture,
    string PublicKeyToken,
    string DisplayName);
