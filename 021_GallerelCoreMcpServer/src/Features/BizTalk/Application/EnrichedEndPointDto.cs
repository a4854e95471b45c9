/*
 * Immutable positional record that joins an endpoint's own fields with its message type, log-agent
 * source, log-point rollup and artifact status.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// LogAgentSourceId is nullable, so an endpoint may carry no source id.
/// </summary>
public record EnrichedEndPointDto(
    int EndPointId,
    string Name,
    string Description,
    string URI,
    int Direction,
    bool IsActive,
    bool IsDeleted,
    int BizTalkTrackingFlags,
    MessageTypeNormalizedIdentityDto DefaultMessageType,
    string LogAgentSourceName,
    int? LogAgentSourceId,
    LogPointRollupDto LogPointsRollup,
    bool PossiblyDead,
    BizTalkArtifactStatusDto ArtifactStatus
);
