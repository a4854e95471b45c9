namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Per-schema usage summary for a BizTalk application.
/// </summary>
/// <param name="DocumentSpec">Canonical schema FQN (e.g. <c>Ordermanagement.v1.PurchaseOrderSchema</c>).</param>
/// <param name="MessageCount">Total message instances referencing this schema.</param>
/// <param name="FirstSeen">Earliest timestamp contributing to this count.</param>
/// <param name="LastSeen">Most recent timestamp contributing to this count.</param>
public record DtaMessageTypeUsageDto(
    string DocumentSpec,
    int MessageCount,
    DateTime FirstSeen,
    DateTime LastSeen);
