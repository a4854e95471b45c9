/*
 * Reads BizTalk endpoints and message types for one log agent source from the database and turns
 * them into enriched records. Each query loads its entities untracked, with their log points, and
 * the records are then built in memory. ComputeLogPointRollup condenses the log points into one
 * count and time span, and GetNormalizationNote adds an explanation for generic message type
 * names. For endpoints, the injected status service turns the flags and the rollup into a status.
 * ResolveLogAgentSourceIdAsync maps an external value id to the source id that both list methods
 * take.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Gallerel.Core.McpServer.Data;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application
{
    /// <summary>
    /// Correlates BizTalk inventory entities (EndPoints, MessageTypes) with Gallerel runtime data.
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

        /// <summary>
        /// Filtering runs in the database, but the records are built only after ToListAsync,
        /// because the rollup, note and status come from C# methods applied to the loaded entities.
        /// </summary>
        public async Task<List<EnrichedEndPointDto>> GetEnrichedEndPointsAsync(int logAgentSourceId, CancellationToken ct = default)
        {
            // Query EndPoints belonging to this LogAgentSource
            var endPoints = await _db.EndPoints
                .AsNoTracking()
                .Include(e => e.LogAgentSource)
                .Include(e => e.DefaultMessageType)
                .Include(e => e.LogPoints)
                .Where(e => e.LogAgentSourceId == logAgentSourceId)
                .ToListAsync(ct);

            _logger.LogDebug("Correlated {Count} endpoint(s) for LogAgentSourceId {LogAgentSourceId}",
                endPoints.Count, logAgentSourceId);

            return endPoints.Select(e =>
            {
                // An endpoint with no log points gets a null rollup, which is passed unchanged to
                // both status calls.
                var rollup = ComputeLogPointRollup(e.LogPoints);
                var defaultMsgType = e.DefaultMessageType != null
                    ? new MessageTypeNormalizedIdentityDto(
                        e.DefaultMessageType.MessageTypeId,
                        e.DefaultMessageType.Name,
                        e.DefaultMessageType.Description,
                        GetNormalizationNote(e.DefaultMessageType.Name))
                    : null;

                // Build BizTalk status (no agent correlation at this layer)
                var status = _statusService.ComputeStatus(e.IsActive, e.IsDeleted, e.BizTalkTrackingFlags, rollup, null);
                // Whether the endpoint counts as possibly dead is decided from the tracking flags
                // and rollup alone, without the active and deleted flags that ComputeStatus also
                // receives.
                var isPossiblyDead = _statusService.IsPossiblyDead(e.BizTalkTrackingFlags, rollup);

                return new EnrichedEndPointDto(
                    e.EndPointId,
                    e.Name,
                    e.Description,
                    e.URI,
                    e.Direction,
                    e.IsActive,
                    e.IsDeleted,
                    e.BizTalkTrackingFlags,
                    defaultMsgType,
                    e.LogAgentSource?.Name,
                    e.LogAgentSourceId,
                    rollup,
                    isPossiblyDead,
                    status);
            }).ToList();
        }

        public async Task<List<EnrichedMessageTypeDto>> GetEnrichedMessageTypesAsync(int logAgentSourceId, CancellationToken ct = default)
        {
            // Query MessageTypes reachable via EndPoint.DefaultMessageType or LogPoint.MessageTypeId
            // for endpoints belonging to this LogAgentSource.
            var messageTypes = await _db.MessageTypes
                .AsNoTracking()
                .Include(mt => mt.LogPoints)
                    .ThenInclude(lp => lp.EndPoint)
                .Include(mt => mt.EndPoints)
                .Where(mt =>
                    mt.EndPoints.Any(e => e.LogAgentSourceId == logAgentSourceId) ||
                    mt.LogPoints.Any(lp => lp.EndPoint.LogAgentSourceId == logAgentSourceId))
                .ToListAsync(ct);

            _logger.LogDebug("Correlated {Count} message type(s) for LogAgentSourceId {LogAgentSourceId}",
                messageTypes.Count, logAgentSourceId);

            return messageTypes.Select(mt =>
            {
                var rollup = ComputeLogPointRollup(mt.LogPoints);

                // Count distinct endpoints that reference this message type directly or via LogPoint
                var epIds = new HashSet<int>();
                // The set counts each endpoint id once: an endpoint 7 that is the type's default
                // and also has two log points of that type adds 1, not 3.
                foreach (var ep in mt.EndPoints.Where(e => e.LogAgentSourceId == logAgentSourceId))
                    epIds.Add(ep.EndPointId);
                // The null check skips log points whose EndPoint navigation is not populated, so
                // they add nothing to the count.
                foreach (var lp in mt.LogPoints.Where(lp => lp.EndPoint != null && lp.EndPoint.LogAgentSourceId == logAgentSourceId))
                    epIds.Add(lp.EndPointId);

                return new EnrichedMessageTypeDto(
                    mt.MessageTypeId,
                    mt.Name,
                    mt.Description,
                    mt.IsActive,
                    mt.IsDeleted,
                    rollup,
                    epIds.Count,
                    GetNormalizationNote(mt.Name));
            }).ToList();
        }

        /// <summary>
        /// Resolves a LogAgentValueId (e.g. 2026053) to the actual LogAgentSourceId by querying DB.
        /// </summary>
        public async Task<int?> ResolveLogAgentSourceIdAsync(long logAgentValueId, CancellationToken ct = default)
        {
            // Casting to int? before FirstOrDefaultAsync makes an unknown value id return null;
            // without the cast a miss would come back as 0, which looks like a real id.
            int? resolvedLogAgentSourceId = await _db.Set<Data.Entities.Scaffolded.LogAgentSource>()
                .AsNoTracking()
                .Where(s => s.LogAgentValueId == logAgentValueId)
                .Select(s => (int?)s.LogAgentSourceId)
                .FirstOrDefaultAsync(ct);

            return resolvedLogAgentSourceId;
        }

        /// <summary>
        /// Computes a LogPoint rollup from a collection of LogPoints.
        /// </summary>
        public static LogPointRollupDto? ComputeLogPointRollup(ICollection<Data.Entities.Scaffolded.LogPoint> logPoints)
        {
            // Returning early keeps Min and Max from running on an empty collection, and it lets
            // callers tell "no logging activity" (null) apart from a real rollup.
            if (logPoints == null || logPoints.Count == 0)
                return null;

            // For two log points with counts 3 and 5, the rollup carries a total of 8, the earlier
            // of their FirstSeen values and the later of their LastSeen values.
            var totalCount = logPoints.Sum(lp => lp.Count);
            var globalFirstSeen = logPoints.Min(lp => lp.FirstSeen);
            var globalLastSeen = logPoints.Max(lp => lp.LastSeen);

            return new LogPointRollupDto(totalCount, globalFirstSeen, globalLastSeen);
        }

        /// <summary>
        /// Generates a normalization note for well-known biztalk message type names.
        /// </summary>
        public static string? GetNormalizationNote(string messageTypeName) => messageTypeName switch
        {
            "Unparsed Interchange" => "Generic BizTalk label: message was not parsed by a disassembler pipeline component. The actual schema is unknown.",
            "Serialized Interchange" => "Generic BizTalk label: message was serialized as a batch interchange. Individual message types are not distinguished.",
            "Any#Root" => "Generic BizTalk label: catch-all message type matching any XML root element. The actual schema is not specified.",
            _ => null
        };
    }
}
