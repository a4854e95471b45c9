using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Orchestration with its port bindings. <paramref name="Status"/> is the orchestration
/// status string from Service Catalog discovery: <c>Unenlisted</c>, <c>Stopped</c>, <c>Enlisted</c>
/// or <c>Started</c>.
/// </summary>
[Description(
     """
     Orchestration inside a BizTalk application with its declared port bindings.
     status is the orchestration state from discovery: Unenlisted, Stopped, Enlisted or Started.
     """)]
public record OrchestrationBindingDto(
    string OrchestrationName,
    string FullName,
    string Status,
    List<OrchestrationPortBindingDto> PortBindings);

/// <summary>
/// A single port binding of an orchestration: LOG points to a send port, MSGBOX points to a
/// receive port, Direct binds directly to another orchestration. For send-port-side bindings
/// the optional <c>SendPortGroupName</c> is the send port group when the port binds to a group.
/// </summary>
[Description(
     """
     One port binding of an orchestration.
     - bindingType: LOG --> a send port (publish), MSGBOX --> a receive port (subscribe),
       Direct --> directly to another orchestration.
     - SendPortName / ReceivePortName are populated as appropriate per bindingType.
     - sendPortGroupName is populated when the orchestration binds to a send port group instead
       of an individual send port.
     """)]
public record OrchestrationPortBindingDto(
    string PortName,
    string BindingType,
    string? SendPortName,
    string? ReceivePortName,
    string? SendPortGroupName);

/// <summary>
/// Receive port with its receive locations — the inbound connectivity of the related application.
/// </summary>
[Description(
     "A receive port and the receive locations (endpoints) it polls.")]
public record ReceivePortLocationMappingDto(
    string ReceivePortName,
    bool IsTwoWay,
    List<ReceiveLocationSummaryDto> ReceiveLocations);

/// <summary>
/// A single receive location on a receive port.
/// </summary>
[Description(
     """
     A BizTalk receive location — one inbound endpoint on a receive port.
     transportType is FILE, FTP, SMTP, EventLog, etc.
     address is the transport-specific URI (file folder path, FTP host, SMTP mailbox, etc.).
     isPrimary indicates the primary receive location on the port.
     isEnabled is the receive location enabled flag.
     """)]
public record ReceiveLocationSummaryDto(
    string Name,
    string? Address,
    string TransportType,
    bool IsPrimary,
    bool IsEnabled);
