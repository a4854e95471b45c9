/*
 * Loads the BizTalk endpoints and message types tied to one log agent source through EF Core and
 * turns each into a DTO. Each DTO adds a rollup of the entity's log points and a note for generic
 * message type names, and endpoints also get statuses from the injected status service. Both list
 * methods share ComputeLogPointRollup and GetNormalizationNote. ResolveLogAgentSourceIdAsync turns
 * a log agent value id into the source id that the other two methods take. Queries use
 * AsNoTracking, so the loaded entities are not tracked by the context.
 */
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Data.Entities.Scaffolded;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Correlates BizTalk EndPoints and MessageTypes with their corresponding
/// Gallerel log sources to produce enriched, normalized data for MCP tools.
/// </summary>
public sealed class BizTalkGallerelCorrelationService : IBizTalkGallerelCorrelationService
{
    private readonly AppDbContext _db;
    private readonly IBizTalkArtifactStatusService _statusService;
    private readonly ILogger<BizTalkGallerelCorrelationService> _logger;

    public BizTalkGallerelCorrelationService(
        AppDbContext db,
        IBizTalkArtifactStatusService statusService,
        ILogger<BizTalkGallerelCorrelationService> logger)
    {
        _db = db;
        _statusService = statusService;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<List<EnrichedEndPointDto>> GetEnrichedEndPointsAsync(int logAgentSourceId, CancellationToken ct = default)
    {
        // The three Includes load the navigation data that the in-memory projection below reads,
        // all within this one query.
        var endPoints = await _db.EndPoints
            .Include(e => e.DefaultMessageType)
            .Include(e => e.LogAgentSource)
            .Include(e => e.LogPoints)
            .Where(e => e.LogAgentSourceId == logAgentSourceId)
            .AsNoTracking()
            .ToListAsync(ct);

        _logger.LogDebug("Correlated {Count} endpoint(s) for LogAgentSourceId {LogAgentSourceId}", endPoints.Count, logAgentSourceId);

        return endPoints.Select(e =>
        {
            var logPointRollup = ComputeLogPointRollup(e.LogPoints);

            MessageTypeNormalizedIdentityDto? defaultMessageTypeId = e.DefaultMessageType is not null
                ? new MessageTypeNormalizedIdentityDto(
                    e.DefaultMessageType.MessageTypeId,
                    e.DefaultMessageType.Name,
                    e.DefaultMessageType.Description,
                    GetNormalizationNote(e.DefaultMessageType.Name))
                : null;

            // When the endpoint has no log points, the rollup passed here and to IsPossiblyDead is
            // null, not a zero-count rollup.
            var artifactStatus = _statusService.ComputeStatus(
                e.IsActive,
                e.IsDeleted,
                e.BizTalkTrackingFlags,
                logPointRollup,
                sourceHadRowsInWindow: null); // No time window in this context

            var possiblyDead = _statusService.IsPossiblyDead(e.BizTalkTrackingFlags, logPointRollup);

            return new EnrichedEndPointDto(
                e.EndPointId,
                e.Name,
                e.Description,
                e.URI,
                e.Direction,
                e.IsActive,
                e.IsDeleted,
                e.BizTalkTrackingFlags,
                defaultMessageTypeId,
                e.LogAgentSource?.Name,
                e.LogAgentSourceId,
                logPointRollup,
                possiblyDead,
                artifactStatus);
        }).ToList();
    }

    /// <inheritdoc />
    public async Task<List<EnrichedMessageTypeDto>> GetEnrichedMessageTypesAsync(int logAgentSourceId, CancellationToken ct = default)
    {
        // A message type matches if any endpoint linked to it directly, or any endpoint reached
        // through one of its log points, belongs to the source. The Includes are unfiltered, so
        // every endpoint and log point of a matched type is loaded, and the rollup below covers
        // log points from all sources.
        var messageTypes = await _db.MessageTypes
            .Include(mt => mt.LogPoints)
                .ThenInclude(lp => lp.EndPoint)
            .Include(mt => mt.EndPoints)
            .Where(mt => mt.EndPoints.Any(e => e.LogAgentSourceId == logAgentSourceId) ||
                         mt.LogPoints.Any(lp => lp.EndPoint.LogAgentSourceId == logAgentSourceId))
            .AsNoTracking()
            .ToListAsync(ct);

        _logger.LogDebug("Correlated {Count} message type(s) for LogAgentSourceId {LogAgentSourceId}", messageTypes.Count, logAgentSourceId);

        return messageTypes.Select(mt =>
        {
            var logPointRollup = ComputeLogPointRollup(mt.LogPoints);

            // Count distinct endpoints referencing this message type from this log agent source
            var distinctEndPointIds = new HashSet<int>();
            foreach (var ep in mt.EndPoints.Where(e => e.LogAgentSourceId == logAgentSourceId))
                distinctEndPointIds.Add(ep.EndPointId);
            // This skips log points whose EndPoint was not loaded before reading its
            // LogAgentSourceId.
            foreach (var lp in mt.LogPoints.Where(lp => lp.EndPoint != null && lp.EndPoint.LogAgentSourceId == logAgentSourceId))
                distinctEndPointIds.Add(lp.EndPointId);

            return new EnrichedMessageTypeDto(
                mt.MessageTypeId,
                mt.Name,
                mt.Description,
                mt.IsActive,
                mt.IsDeleted,
                logPointRollup,
                distinctEndPointIds.Count,
                GetNormalizationNote(mt.Name));
        }).ToList();
    }

    /// <inheritdoc />
    public async Task<int?> ResolveLogAgentSourceIdAsync(long logAgentValueId, CancellationToken ct = default)
    {
        // The cast to int? makes FirstOrDefaultAsync return null when no source has this value id,
        // rather than 0. If several sources match, the query sets no order, so whichever row the
        // database returns first is used.
        return await _db.Set<LogAgentSource>()
            .AsNoTracking()
            .Where(s => s.LogAgentValueId == logAgentValueId)
            .Select(s => (int?)s.LogAgentSourceId)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Computes rollup statistics from a collection of log points.
    /// </summary>
    public static LogPointRollupDto? ComputeLogPointRollup(ICollection<LogPoint> logPoints)
    {
        // Returning null rather than a zero rollup lets callers tell "no log points" apart from
        // log points with a count of zero.
        if (logPoints == null || logPoints.Count == 0)
            return null;

        // For example, log points with counts 3 and 5 give a total of 8, with the earliest
        // FirstSeen and the latest LastSeen across both.
        var totalCount = logPoints.Sum(lp => lp.Count);
        var firstSeen = logPoints.Min(lp => lp.FirstSeen);
        var lastSeen = logPoints.Max(lp => lp.LastSeen);

        return new LogPointRollupDto(totalCount, firstSeen, lastSeen);
    }

    /// <summary>
    /// Returns a normalization note for well-known generic BizTalk message type labels.
    /// </summary>
    public static string? GetNormalizationNote(string? messageTypeName) => messageTypeName switch
    {
        "Unparsed Interchange" => "Generic BizTalk label: message was not parsed by a disassembler pipeline component. The actual schema is unknown.",
        "Serialized Interchange" => "Generic BizTalk label: message was serialized as a batch interchange. Individual message types are not distinguished.",
        "Any#Root" => "Generic BizTalk label: catch-all message type matching any XML root element. The actual schema is not specified.",
        _ => null,
    };
}
