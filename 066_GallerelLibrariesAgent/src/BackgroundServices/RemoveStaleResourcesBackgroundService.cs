using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Libraries.Agent.BackgroundServices;

/// <summary>
/// Only processors registered under the "Monitoring" key that also implement IMonitorProcessor are
/// swept.
/// </summary>
public class RemoveStaleResourcesBackgroundService<UNIONTYPE, SOURCETYPE> : BackgroundService
    where UNIONTYPE : UnionTypeBase<SOURCETYPE>
    where SOURCETYPE : Enum
{
    private readonly ILogger<RemoveStaleResourcesBackgroundService<UNIONTYPE, SOURCETYPE>> _logger;
    private readonly IEnumerable<IMonitorProcessor<UNIONTYPE, SOURCETYPE>> _monitorProcessors;
    /// <summary>
    /// Ticks do not queue up: if a pass takes longer than ten seconds, the next wait completes once
    /// and the loop continues.
    /// </summary>
    private PeriodicTimer _timer = new PeriodicTimer(TimeSpan.FromSeconds(10));

    public RemoveStaleResourcesBackgroundService(
        ILogger<RemoveStaleResourcesBackgroundService<UNIONTYPE, SOURCETYPE>> logger,
        [FromKeyedServices("Monitoring")] IEnumerable<IDataProcessor<UNIONTYPE, SOURCETYPE>> processors)
    {
        _logger = logger;

        // Ensure _monitorProcessor e.g. the IMonitorProcessor. The ToList is important to avoid deferred execution issues!
        _monitorProcessors = processors.OfType<IMonitorProcessor<UNIONTYPE, SOURCETYPE>>().ToList();
    }

    /// <summary>
    /// On a regular basis, check monitorProcessor for outdated resources and remove them.
    /// </summary>
    /// <param name="stoppingToken">The cancellation token.</param>
    /// <returns>A <see cref="Task" /> representing the asynchrounous method.</returns>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            // WaitForNextTickAsync throws OperationCanceledException when stoppingToken is
            // cancelled, which the outer catch absorbs so the loop ends quietly on shutdown; the
            // first check runs ten seconds after start, not immediately.
            while ((await _timer.WaitForNextTickAsync(stoppingToken)) &&
                    !stoppingToken.IsCancellationRequested)
            {
                foreach (var monitorProcessor in _monitorProcessors)
                {
                    // A failure in one processor skips only that processor for this tick; the
                    // others and later ticks still run.
                    try
                    {
                        // Ensure that we never mix our Monitor Processor's collections with the BackgroundService's collection!
                        var resourcesToBeRemoved = monitorProcessor.Resources.Where(r => r.DeleteAfter < DateTime.UtcNow).ToList();

                        // Removal iterates the copied list, so changing monitorProcessor.Resources
                        // inside this loop cannot invalidate the enumerator.
                        foreach (var resourceToBeRemoved in resourcesToBeRemoved)
                        {
                            _logger.LogDebug("Removing stale resource: {ResourceName}", resourceToBeRemoved.Name);
                            monitorProcessor.Resources.Remove(resourceToBeRemoved);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to remove stale resources from a monitor processor.");
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }
}
