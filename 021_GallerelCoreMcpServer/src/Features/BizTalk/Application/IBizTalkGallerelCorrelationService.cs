namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Joins BizTalk data with endpoint and message-type records that are keyed by a typed CMD source
/// id.
/// </summary>
public interface IBizTalkGallerelCorrelationService
{
    /// <summary>
    /// logAgentSourceId is the typed CMD source id, which ResolveLogAgentSourceIdAsync can derive
    /// from a logAgentValueId.
    /// </summary>
    Task<List<EnrichedEndPointDto>> GetEnrichedEndPointsAsync(int logAgentSourceId, CancellationToken ct = default);
    Task<List<EnrichedMessageTypeDto>> GetEnrichedMessageTypesAsync(int logAgentSourceId, CancellationToken ct = default);

    /// <summary>
    /// Resolves the typed CMD <c>source.id</c> from a known <c>logAgentValueId</c>.
    /// </summary>
    /// <param name="logAgentValueId">The id returned in <c>BizTalkTransportClassificationDto.LogAgentValueId</c>.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The typed CMD source id, or <c>null</c> when no LogAgentValue has that id.</returns>
    Task<int?> ResolveLogAgentSourceIdAsync(long logAgentValueId, CancellationToken ct = default);
}
