namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// BizTalk send port data transfer object.
/// </summary>
/// <param name="Name">Send port name</param>
/// <param name="Description">Send port description</param>
/// <param name="Status">Send port status (e.g., Started, Stopped)</param>
/// <param name="IsDynamic">Dynamic or static send port</param>
/// <param name="PrimaryTransportAddress">Primary transport URI or address</param>
/// <param name="PrimaryTransportType">Primary transport type (e.g., FILE, HTTP, SFTP)</param>
/// <param name="SecondaryTransportAddress">Secondary/backup transport URI or address</param>
/// <param name="SecondaryTransportType">Secondary transport type</param>
/// <param name="SendPipeline">Send pipeline name</param>
/// <param name="ReceivePipeline">Receive pipeline name (for two-way ports)</param>
/// <param name="ApplicationName">Parent application name</param>
public record BizTalkSendPortDto(
    string Name,
    string Description,
    string Status,
    bool IsDynamic,
    string PrimaryTransportAddress,
    string PrimaryTransportType,
    string SecondaryTransportAddress,
    string SecondaryTransportType,
    string SendPipeline,
    string ReceivePipeline,
    string ApplicationName);
