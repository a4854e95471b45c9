/*
 * Paging request for ACK/NAK diagnostics with optional string filters; it passes Page and PageSize
 * to AckNakPageRequest and its Clamp.
 */
namespace Gallerel.Agent.NonEvents.Models.Requests;

public sealed record AckNakDiagnosticsRequest(
      int Page,
      int PageSize,
      string? MessageType = null,
      string? EndpointId = null,
      string? InterchangeId = null,
      bool ShowNonChainGroups = false) : AckNakPageRequest(Page, PageSize);
