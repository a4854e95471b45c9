namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>Redacted flattened transport binding projection from BizTalkSendPort with dynamic-send flag.</summary>
/// <param name="SendPortName">Chained resource: SendPort. Display name of the BizTalk send port instance.</param>
/// <param name="Status">Host instance label associated with row (status source).</param>
/// <param name="IsDynamic">When true the port relies on dynamic send statements rather than only BindingData.PrimaryTransport.</param>
/// <param name="PrimaryAddress">Redacted when sensitive content detection is enabled at read time.</param>
/// <param name="PrimaryTransportType">BizTalk transport adapter identifier from BindingData when present.</param>
/// <param name="SecondaryAddress">Redacted secondary / failover host alias address when configured.</param>
/// <param name="SecondaryTransportType">BizTalk transport adapter identifier for secondary transport when present.</param>
public record SendPortTransportBindingDto(
    string SendPortName,
    string Status,
    bool IsDynamic,
    string? PrimaryAddress,
    string? PrimaryTransportType,
    string? SecondaryAddress,
    string? SecondaryTransportType);
