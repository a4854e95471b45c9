/*
 * Turns each incoming monitor message into one fixed resource describing this agent and stores it
 * in the public Resources collection, replacing by name. The message content is never read, so
 * each call builds the same resource apart from the machine name. The returned task is already
 * completed because all work runs synchronously.
 */
using Gallerel.Agent.PickupService.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Logging;
using Gallerel.Libraries.Agent.Models;
namespace Gallerel.Agent.PickupService.DataPipelines.Source.Monitoring;

public class VirtualSourceDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ILogger<VirtualSourceDataProcessor> _logger;

    public ResourceCollection Resources { get; } = [];

    public VirtualSourceDataProcessor(ILogger<VirtualSourceDataProcessor> logger)
    {
        _logger = logger;
        _logger.LogDebug("VirtualSourceDataProcessor initialized");
    }

    public SourceType HandledType => SourceType.VirtualSources;

    /// <summary>
    /// Always true, so nothing waits on a startup phase for this processor.
    /// </summary>
    public bool InitialProsessingComplete => true;

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        _logger.LogDebug("Processing VirtualSource message");

        var res = GetResource(message);

        AddOrUpdate(res);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Built only from constants and the machine name; the status code is its type's default value.
    /// </summary>
    private Resource GetResource(MonitorUnionType message)
    {
        var res = new Resource()
        {
            Name = "Pickup Service",
            Description = $"Pickup Service Agent on {Environment.MachineName}",
            Application = "Pickup Service Agent",
            ApplicationDescription = "Virtual resource to assist displaying information about the agent.",
            CategoryId = CategoryTypeService.AgentConfiguration.CategoryId,
            StatusCode = default(Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto)
        };

        return res;
    }

    private void AddOrUpdate(Resource resource)
    {
        _logger.LogDebug("Adding or updating VirtualSource resource: {ResourceName}", resource.Name);

        // The name predicate picks which existing entry is replaced, so repeated calls target the
        // same one.
        Resources.AddOrReplace(resource, r => r.Name == resource.Name);
    }
}
