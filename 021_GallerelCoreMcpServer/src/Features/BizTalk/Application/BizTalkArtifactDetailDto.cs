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
    string Description = null,
    bool? IsTwoWay = null,
    int? Authentication = null,
    int? ReceiveLocationCount = null,
    string ReceivePortName = null,
    string Address = null,
    string TransportType = null,
    bool? IsPrimary = null,
    bool? IsEnabled = null,
    string ReceivePipeline = null,
    string SendPipeline = null,
    string Status = null,
    bool? IsDynamic = null,
    string PrimaryTransportAddress = null,
    string PrimaryTransportType = null,
    string SecondaryTransportAddress = null,
    string SecondaryTransportType = null,
    int? SendPortCount = null,
    string FullName = null,
    string Host = null,
    string AssemblyName = null,
    List<OrchestrationPortBindingDto> PortBindings = null,
    string SourceSchema = null,
    string TargetSchema = null,
    string SchemaType = null,
    string PipelineType = null,
    string Version = null,
    string Culture = null,
    string PublicKeyToken = null,
    string DisplayName = null);
