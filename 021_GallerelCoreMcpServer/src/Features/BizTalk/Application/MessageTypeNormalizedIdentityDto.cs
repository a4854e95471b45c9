namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>Message type identity normalized from the BizTalk namespace plus base document element name.</summary>
/// <param name="MessageTypeId">Surrogate key of the reusable message type row.</param>
/// <param name="Name">Normalized qualified message type identity.</param>
/// <param name="Description">Original or derived description text.</param>
/// <param name="MessageTypeNormalizationNote">Optional hint describing mapping resolution path.</param>
public record MessageTypeNormalizedIdentityDto(
    int MessageTypeId,
    string Name,
    string? Description,
    string? MessageTypeNormalizationNote);
