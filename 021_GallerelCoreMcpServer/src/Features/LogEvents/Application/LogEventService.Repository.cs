/*
 * Runs five untracked queries on each call and turns them into dictionaries: endpoint and message
 * type pair to services, plus id lookups for services, systems and integrations and a
 * service-to-integrations map, all wrapped in one Repository.
 */
using Microsoft.EntityFrameworkCore;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Data;

namespace Gallerel.Core.McpServer.Features.LogEvents.Application;

internal sealed partial class LogEventService
{
    /// <summary>
    /// Loads the repository the failure queries map events onto: a service owns every endpoint × message type pair of
    /// its contracts' transport contracts; systems and integrations are reached through their services.
    /// </summary>
    private static async Task<Repository> LoadRepositoryAsync(AppDbContext db, CancellationToken ct)
    {
        // Deleted services, systems and integrations are left out, and the filters below use these
        // dictionaries to drop pairs and links that point at them.
        var services = await db.Services.AsNoTracking().Where(s => !s.IsDeleted)
            .Select(s => new ServiceInfo(s.ServiceId, s.Name, s.IsActive, s.SystemId)).ToDictionaryAsync(s => s.Id, ct);
        var systems = await db.Systems.AsNoTracking().Where(s => !s.IsDeleted)
            .Select(s => new FailureSummaryItem(s.SystemId, s.Name, s.IsActive, 0, 0, null, null)).ToDictionaryAsync(s => s.Id, ct);
        var integrations = await db.Integrations.AsNoTracking().Where(i => !i.IsDeleted)
            .Select(i => new FailureSummaryItem(i.IntegrationId, i.Name, i.IsActive, 0, 0, null, null)).ToDictionaryAsync(i => i.Id, ct);

        // Joining both tables on the transport contract yields every endpoint × message type
        // combination per contract; 2 endpoints and 3 message types give 6 rows, and Distinct
        // removes repeats.
        var pairs = await (from c in db.Contracts.AsNoTracking()
                           where c.ServiceId != null && !c.IsDeleted
                           join e in db.EndPointsInTransportContracts on c.TransportContractId equals e.TransportContractId
                           join m in db.MessageTypesInTransportContracts on c.TransportContractId equals m.TransportContractId
                           select new { e.EndPointId, m.MessageTypeId, ServiceId = c.ServiceId!.Value }).Distinct().ToListAsync(ct);
        // Pairs of deleted services are dropped, and a pair shared by several services lists each
        // service once.
        var servicesByPair = pairs.Where(p => services.ContainsKey(p.ServiceId))
            .GroupBy(p => (p.EndPointId, p.MessageTypeId))
            .ToDictionary(g => g.Key, g => g.Select(p => p.ServiceId).Distinct().ToList());

        var links = await db.ServicesInIntegrations.AsNoTracking().ToListAsync(ct);
        // Only links to live integrations are kept; the service side of a link is not filtered
        // here.
        var integrationsByService = links.Where(l => integrations.ContainsKey(l.IntegrationId))
            .GroupBy(l => l.ServiceId)
            .ToDictionary(g => g.Key, g => g.Select(l => l.IntegrationId).Distinct().ToList());

        return new Repository(servicesByPair, services, systems, integrations, integrationsByService);
    }
}
