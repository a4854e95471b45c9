/*
 * Reads BizTalk environment registrations from the application database through EF Core, pairing
 * each log agent row with its source row. The active query keeps only pairs where both agent and
 * source are active and undeleted. The full query returns every pair with those four flags
 * exposed, so callers can tell an unregistered environment from a switched-off one. Both queries
 * project directly into records without change tracking, so the results are read-only snapshots.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;
using Gallerel.Core.McpServer.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

internal sealed class BizTalkCapabilityDiscoveryService : IBizTalkCapabilityDiscoveryService
{
    private readonly AppDbContext _db;
    private readonly ILogger<BizTalkCapabilityDiscoveryService> _logger;

    public BizTalkCapabilityDiscoveryService(AppDbContext db, ILogger<BizTalkCapabilityDiscoveryService> logger)
    {
        _db = db;
        _logger = logger;
    }

    public async Task<List<BizTalkEnvironmentRecord>> DiscoverActiveEnvironmentsAsync(CancellationToken ct = default)
    {
        // The filter runs in SQL, so an environment appears only if its agent and source are both
        // active and undeleted. The source name fills both the agent-name and display-name slots
        // of the record.
        var environments = await _db.BizTalkLogAgents
            .Include(b => b.LogAgentSource)
            .Where(b => b.IsActive && !b.IsDeleted && b.LogAgentSource.IsActive && !b.LogAgentSource.IsDeleted)
            .Select(b => new BizTalkEnvironmentRecord(
                b.LogAgentSource.LogAgentValueId,
                b.LogAgentSource.Name,
                b.LogAgentSource.Name,
                b.MgmtServerName,
                b.MgmtDatabaseName,
                b.DTAServerName,
                b.DTADatabaseName))
            .AsNoTracking()
            .ToListAsync(ct);

        // Only the count is logged. An empty list is returned as a normal result, not an error.
        _logger.LogDebug("Discovered {Count} active BizTalk environment(s)", environments.Count);
        return environments;
    }

    /// <inheritdoc />
    /// <remarks>
    /// No <c>IsActive</c> / <c>IsDeleted</c> predicate — inactive and deleted rows that
    /// <see cref="DiscoverActiveEnvironmentsAsync"/> would hide are returned as well.
    /// </remarks>
    public async Task<List<BizTalkEnvironmentRawRecord>> DiscoverAllEnvironmentsAsync(CancellationToken ct = default)
    {
        // Uses the same projection as the active query but passes the flags through in the order
        // agent active, agent deleted, source active, source deleted.
        var environments = await _db.BizTalkLogAgents
            .Include(b => b.LogAgentSource)
            .Select(b => new BizTalkEnvironmentRawRecord(
                b.LogAgentSource.LogAgentValueId,
                b.LogAgentSource.Name,
                b.LogAgentSource.Name,
                b.MgmtServerName,
                b.MgmtDatabaseName,
                b.DTAServerName,
                b.DTADatabaseName,
                b.IsActive,
                b.IsDeleted,
                b.LogAgentSource.IsActive,
                b.LogAgentSource.IsDeleted))
            .AsNoTracking()
            .ToListAsync(ct);

        return environments;
    }
}
