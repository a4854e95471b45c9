/*
 * Turns the agent's query duration statistics from channel messages into the status of a single
 * Resource that represents this agent. The constructor creates that Resource and adds it to
 * Resources. Each ProcessAsync call then finds it by name and overwrites its status and log text.
 * Only Ok and Warning are produced, and the outcome depends only on the latest message, so nothing
 * accumulates between calls.
 */
using Gallerel.Agent.NonEvents.DataPipelines.Agent.Models;
using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Agent.NonEvents.DataPipelines.Agent
{
    /// <summary>
    /// Publishes the Agent's own performance monitoring to Gallerel Portal. Evaluates the
    /// collected statistics against the configured warning thresholds and surfaces the result
    /// on a dedicated Resource of the Agent Resource Category.
    /// </summary>
    public sealed class AgentMonitorDataProcessor
        : IMonitorProcessor<MonitorUnionType, SourceType>, IDataProcessor<MonitorUnionType, SourceType>
    {
        /// <summary>
        /// Shown as the Resource's log text while the warning is active.
        /// </summary>
        private const string SlowQueryLogText =
            "One or more queries took a long time to complete. This may indicate poor performance or high load. "
            + "Reset the statistics to clear this warning.";

        private readonly ILogger<AgentMonitorDataProcessor> _logger;
        /// <summary>
        /// The Resource's name is the lookup key for every later update.
        /// </summary>
        private readonly string _agentResourceName;
        private readonly string _categoryName;

        public SourceType HandledType => SourceType.Agent;

        /// <summary>
        /// Always true, because the Resource exists from construction and needs no first pass of
        /// data.
        /// </summary>
        public bool InitialProsessingComplete => true;

        public ResourceCollection Resources { get; } = [];

        public AgentMonitorDataProcessor(
            ILogger<AgentMonitorDataProcessor> logger,
            Services.CategoryTypeService categoryTypes)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            ArgumentNullException.ThrowIfNull(categoryTypes);

            // Including the machine name makes the Resource name differ from host to host.
            var agentResource = new Resource
            {
                Name = "Non-Events Monitoring Agent [" + Environment.MachineName + "]",
                Description = "Overview of agent and configuration.",
                Application = string.Empty,
                ApplicationDescription = string.Empty,
                CategoryId = categoryTypes.Agent.CategoryId,
                StatusCode = ResourceStatusCodeDto.Ok,
                LogText = string.Empty
            };

            _agentResourceName = agentResource.Name;
            _categoryName = categoryTypes.GetCategoryName(agentResource.CategoryId);
            // The Resource starts as Ok with empty log text until the first message is evaluated.
            Resources.Add(agentResource);
        }

        public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
        {
            var agentUnion = message.AgentType;

            // A message without an AgentType payload is ignored and leaves the Resource unchanged.
            if (agentUnion is null)
            {
                return Task.CompletedTask;
            }

            Evaluate(agentUnion);
            return Task.CompletedTask;
        }

        private void Evaluate(AgentMonitoringUnionType payload)
        {
            var stats = payload.Statistics;
            // A Warning is raised only when the warning is enabled and either the NonEvents or the
            // AckNaks statistics report AnySlowerThan the threshold. When disabled, the
            // short-circuit skips both checks and the status returns to Ok.
            var slow = payload.Enabled && (
                stats.NonEvents.AnySlowerThan(payload.ThresholdSeconds) ||
                stats.AckNaks.AnySlowerThan(payload.ThresholdSeconds));

            var statusCode = slow ? ResourceStatusCodeDto.Warning : ResourceStatusCodeDto.Ok;
            var logText = slow ? SlowQueryLogText : string.Empty;

            _logger.LogDebug("Updating agent resource '{ResourceName}' ({Category}) => {StatusCode}: {LogText}",
                _agentResourceName, _categoryName, statusCode, logText);

            // Both fields are written every time, so once the condition clears the Resource goes
            // back to Ok with empty log text.
            Resources.Update(
                r => r.Name == _agentResourceName,
                current =>
                {
                    current.StatusCode = statusCode;
                    current.LogText = logText;
                    return current;
                });
        }
    }
}
