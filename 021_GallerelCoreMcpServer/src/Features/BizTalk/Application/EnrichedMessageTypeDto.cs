/*
 * Immutable positional record describing a message type with its log-point rollup, related
 * endpoint count and normalization note.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

public record EnrichedMessageTypeDto(
    int MessageTypeId,
    string Name,
    string Description,
    bool IsActive,
    bool IsDeleted,
    LogPointRollupDto LogPointsRollup,
    int RelatedEndPointCount,
    string MessageTypeNormalizationNote
);
