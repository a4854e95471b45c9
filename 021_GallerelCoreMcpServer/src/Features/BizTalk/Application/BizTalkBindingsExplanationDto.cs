using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// The deployed port bindings for a BizTalk application: orchestration port bindings,
/// receive port-to-location mappings (with transport type and address), and send port bindings
/// grouped via send port groups. Composes all four result sets.
/// </summary>
[Description(
     """
     Returns the deployed binding structure for a BizTalk application (resolved by its CI id).

     Composes four result sets:
     - orchestrationBindings[]: every orchestration with its port bindings — the LOG side
       points to a send port, the MSGBOX side points to a receive port, and for send-port-side
       bindings the send port GROUP is surfaced separately. Use this ('craft') pattern to
       explain how messaging ports flow through each orchestration.
     - receivePortMappings[]: every receive port with its locations, including TransportType
       (FILE, FTP, SMTP, EventLog, ...), address and isPrimary/isEnabled. Use this to explain
       inbound connectivity ('which endpoints feed this application').
     - sendPortBindings[]: every send port with its transport type, address filter and
       status — the outbound connectivity.
     - sendPortGroupMemberships[]: group -> member send port edges, so groups are visible as
       mergers (use this when a port points to a send port GROUP).
     """)]
public record BizTalkBindingsExplanationDto(
    string ApplicationName,
    List<OrchestrationBindingDto> OrchestrationBindings,
    List<ReceivePortLocationMappingDto> ReceivePortMappings,
    List<SendPortTransportBindingDto> SendPortBindings,
    List<SendPortGroupMembershipDto> SendPortGroupMemberships);
