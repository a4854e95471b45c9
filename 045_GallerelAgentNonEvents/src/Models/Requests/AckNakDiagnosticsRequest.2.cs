namespace Gallerel.Agent.NonEvents.Models.Requests;

/// <summary>
/// Request parameters for ACK/NAK diagnostics.
/// </summary>
/// <param name="Page">Current page number (1-based).</param>
/// <param name="PageSize">Number of rows per page.</param>
/// <param name="MessageType">Optional message type filter.</param>
/// <param name="EndpointId">Optional endpoint ID filter.</param>
/// <param name="InterchangeId">Optional BizTalk interchange ID filter.</param>
/// <param name="ShowNonChainGroups">Whether to include non-chain InterchangeGroups in the result set. Default: false (only chains shown).</param>
public sealed record AckNakDiagnosticsRequest(int Page, int PageSize, string? MessageType = null, string? EndpointId = null, string? InterchangeId = null, bool ShowNonChainGroups = false);
