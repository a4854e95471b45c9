namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>Flattened send port group membership projection from BizTalkSendPortGroup.</summary>
/// <param name="SendPortGroupName">Display name of the BizTalk send port group instance.</param>
/// <param name="Status">Host instance label or group name column from catalog (primary grouping metadata).</param>
/// <param name="SendPortNames">Ordered list of member port names.</param>
public record SendPortGroupMembershipDto(
    string SendPortGroupName,
    string Status,
    List<string> SendPortNames);
