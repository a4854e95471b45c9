namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// A single receive location assigned to a BizTalk receive port.
/// </summary>
/// <param name="Name">The receive location name.</param>
/// <param name="ReceivePortName">The name of the receive port that owns this location.</param>
/// <param name="Address">The adapter address (URI or endpoint).</param>
/// <param name="TransportType">The adapter transport type name.</param>
/// <param name="IsPrimary">Whether this is the primary receive location on the receive port.</param>
/// <param name="IsEnabled">Whether this receive location is enabled.</param>
/// <param name="ReceivePipeline">The name of the receive pipeline assigned to this location.</param>
/// <param name="SendPipeline">The name of the send pipeline assigned to this location.</param>
/// <param name="ApplicationName">The BizTalk application the receive port belongs to.</param>
/// <param name="ReceivePipelineData">Receive pipeline settings. May be <see langword="null"/>.</param>
public record BizTalkReceiveLocationDto(
	string Name,
	string ReceivePortName,
	string Address,
	string TransportType,
	bool IsPrimary,
	bool IsEnabled,
	string ReceivePipeline,
	string SendPipeline,
	string ApplicationName,
	string ReceivePipelineData = null);

/// <summary>
/// A single send port transform (map) referenced by a BizTalk send port.
/// </summary>
/// <param name="SendPortName">The name of the send port that owns this map.</param>
/// <param name="TargetSchema">The target schema produced by this transform.</param>
/// <param name="ApplicationName">The BizTalk application the send port belongs to.</param>
public record BizTalkSendPortMapDto(
	string SendPortName,
	string TargetSchema,
	string ApplicationName);
