namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// BizTalk send port group data transfer object.
/// </summary>
/// <param name="Name">Send port group name</param>
/// <param name="Description">Send port group description</param>
/// <param name="Status">Send port group status (e.g., Started, Stopped)</param>
/// <param name="SendPortCount">Number of send ports in the group</param>
/// <param name="ApplicationName">Parent application name</param>
public record BizTalkSendPortGroupDto(
    string Name,
    string Description,
    string Status,
    int SendPortCount,
    string ApplicationName);
