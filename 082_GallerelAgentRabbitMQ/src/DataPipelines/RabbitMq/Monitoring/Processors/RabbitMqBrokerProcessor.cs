using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;
using Gallerel.Agent.RabbitMQ.Services;
using Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring;
using Gallerel.Agent.RabbitMQ.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Processors;

/// <summary>
/// Processes data pipeline monitoring messages for RabbitMQ broker and creates resources that will be sent to Gallerel dashboard.
/// </summary>
/// <remarks>
/// This processor handles the transformation of collected monitoring data into resource objects
/// that represent the current state of RabbitMQ brokers for Logger reporting and alerting.
/// </remarks>
public sealed class RabbitMqBrokerProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;
    private readonly ILogger<RabbitMqBrokerProcessor> _logger;

    /// <summary>
    /// Gets whether processer has completed initial processing.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }

    private readonly Dictionary<Guid, Resource> _resourcesByConfiguration = [];

    /// <summary>
    /// Gets the collection of created resources based on the received messages.
    /// </summary>
    /// <remarks>
    /// This collection approach optimizes performance by creating resources once during message processing
    /// and reusing them in periodic reporting, avoiding redundant status determination logic.
    /// </remarks>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="RabbitMqBrokerProcessor"/> class.
    /// </summary>
    /// <param name="categoryTypes">The category coordinator for broker resources.</param>
    /// <param name="settings">Agent settings monitor for accessing current configuration.</param>
    /// <param name="logger">Logger for diagnostic output.</param>
    /// <exception cref="ArgumentNullException">Thrown when categoryTypes, settings or logger is null.</exception>
    public RabbitMqBrokerProcessor(
        CategoryTypeService categoryTypes,
        IOptionsMonitor<AgentSettingsModel> settings,
        ILogger<RabbitMqBrokerProcessor> logger)
    {
        _categoryTypes = categoryTypes ?? throw new ArgumentNullException(nameof(categoryTypes));
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Gets the specific data type that this processor is responsible for handling.
    /// </summary>
    public SourceType HandledType => SourceType.RabbitMqBroker;

    /// <summary>
    /// Processes a monitoring message and converts it into a Resource object for Logger reporting.
    /// </summary>
    /// <param name="message">The message to process containing RabbitMQ monitoring data.</param>
    /// <param name="token">Cancellation token for async operations.</param>
    /// <remarks>
    /// Deleted broker resources are handled via the DeletedResources collection in monitoring messages.
    /// </remarks>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        var payload = message.MonitoringRabbitMqType;
        if (payload is null)
        {
            return Task.CompletedTask;
        }

        // A snapshot flagged InitialCollectionComplete only marks the end of the first pass; it
        // carries no broker data, so no resource is built from it.
        if (payload.InitialCollectionComplete)
        {
            InitialProsessingComplete = true;
            return Task.CompletedTask;
        }

        _logger.LogDebug("Processing RabbitMQ broker snapshot for '{BrokerName}'", payload.BrokerName);

        // Check for deleted resources in the message - removes old resources from collection
        if (payload.DeletedResources is { Count: > 0 })
        {
            ProcessDeletedResources(payload.ConfigurationId, payload.DeletedResources);
            return Task.CompletedTask;
        }

        var settings = _settings.CurrentValue;
        var monitoring = settings.Monitoring;
        if (monitoring is null)
        {
            _logger.LogWarning("RabbitMQ monitoring settings not available; skipping broker payload for {Broker}.", payload.BrokerName);
            return Task.CompletedTask;
        }

        // Payloads are matched to settings by ConfigurationId, read from the current options value
        // on every message. A broker removed from settings stops being updated, but its existing
        // resource is left in place.
        var brokerSettings = monitoring.Brokers.FirstOrDefault(b => b.ConfigurationId == payload.ConfigurationId);
        if (brokerSettings is null)
        {
            _logger.LogWarning("Received RabbitMQ broker snapshot for unknown configuration {ConfigurationId} ({Broker}).", payload.ConfigurationId, payload.BrokerName);
            return Task.CompletedTask;
        }

        var resource = EvaluateBroker(payload, brokerSettings);

        // Replace or add resource in collection
        _resourcesByConfiguration.TryGetValue(payload.ConfigurationId, out var previous);
        // The predicate compares by reference, so it matches only the instance stored for this
        // configuration. Two brokers configured with the same Name do not overwrite each other.
        Resources.AddOrReplace(resource, r => ReferenceEquals(r, previous));
        // The map must always point at the instance held in Resources. Otherwise the next replace
        // or delete would fail to find it.
        _resourcesByConfiguration[payload.ConfigurationId] = resource;

        _logger.LogDebug("Updated broker resource for '{BrokerName}', status: '{StatusCode}'", payload.BrokerName, resource.StatusCode);

        return Task.CompletedTask;
    }

    private void ProcessDeletedResources(Guid configurationId, IReadOnlyList<RabbitMqDeletedResource> deletedResources)
    {
        foreach (var deletedResource in deletedResources.Where(d => d.SourceType == SourceType.RabbitMqBroker))
        {
            // A deletion removes the entry only when it names the resource currently held for this
            // configuration. Other names, or a configuration with no entry, are ignored.
            if (_resourcesByConfiguration.TryGetValue(configurationId, out var resource) &&
                resource.Name == deletedResource.ResourceName)
            {
                Resources.Remove(resource);
                _resourcesByConfiguration.Remove(configurationId);
                _logger.LogInformation("Removed deleted broker resource: {ResourceName}", deletedResource.ResourceName);
            }
        }
    }

    private Resource EvaluateBroker(
        RabbitMqMonitoringUnionType payload,
        RabbitMqBrokerSettings configuration)
    {
        var applicationName = configuration.Name;
        var applicationDescription = configuration.Description ?? string.Empty;
        var collected = payload.CollectedData;

        // Any of the three conditions produces an error resource. When collected is null there is
        // no error snapshot, and the log text falls back to the generic "unable to collect"
        // message.
        if (collected is null || collected.Error is not null || collected.Broker is null)
        {
            return BuildErrorBrokerResource(
                configuration,
                applicationName,
                applicationDescription,
                collected?.Error);
        }

        return BuildBrokerResource(
            collected,
            configuration,
            applicationName,
            applicationDescription);
    }

    /// <summary>
    /// Builds a resource representing the broker status based on collected monitoring data.
    /// </summary>
    private Resource BuildBrokerResource(
        RabbitMqCollectedData collected,
        RabbitMqBrokerSettings configuration,
        string applicationName,
        string applicationDescription)
    {
        var resource = CreateBaseResource(configuration.Name, _categoryTypes.RabbitMqBroker.CategoryId, applicationName, applicationDescription);

        var snapshot = collected.Broker;
        // Node names are compared without regard to case. Example: ClusterNodes {a, B, c} with
        // ActiveNodes {A, b} gives missing {c}. Active nodes that are not listed in the cluster
        // are ignored.
        var missingNodes = snapshot.ClusterNodes
            .Except(snapshot.ActiveNodes, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // A single-node or empty cluster list still gets the plain "RabbitMQ Broker" description.
        if (snapshot.ClusterNodes.Count > 1)
        {
            _logger.LogDebug("Broker '{BrokerName}' is part of cluster with {Count} nodes", configuration.Name, snapshot.ClusterNodes.Count);
            resource.Description = $"This node is part of a cluster with {snapshot.ClusterNodes.Count} nodes";
        }
        else
        {
            resource.Description = "RabbitMQ Broker";
        }

        resource.LogText = snapshot.LogText ?? string.Empty;

        // Because EvaluateBroker only reaches this point when collected.Error is null, the result
        // here is Warning or Operational.
        resource.StatusCode = DetermineBrokerStatus(collected, missingNodes);

        // ErrorCode is 1 for any non-operational status, including Warning for missing nodes.
        resource.ErrorCode = resource.StatusCode != ResourceStatusCodeDto.Operational ? 1 : 0;

        if (missingNodes.Count > 0)
        {
            _logger.LogDebug("Cluster for '{BrokerName}' missing {Count} nodes: '{NodeList}'", configuration.Name, missingNodes.Count, string.Join(", ", missingNodes));
            var missingNodesMessage = $"Cluster is missing {missingNodes.Count} node(s): {string.Join(", ", missingNodes)}.";
            // The missing-nodes sentence is appended after the broker's own log text, separated by
            // a space. Example: "ok" becomes "ok Cluster is missing 1 node(s): c.".
            resource.LogText = string.IsNullOrWhiteSpace(resource.LogText)
                ? missingNodesMessage
                : string.Join(' ', [resource.LogText, missingNodesMessage]);
        }

        return resource;
    }

    private Resource BuildErrorBrokerResource(
        RabbitMqBrokerSettings configuration,
        string applicationName,
        string applicationDescription,
        RabbitMqErrorSnapshot? error)
    {
        _logger.LogDebug("Building error resource for broker '{BrokerName}', error type: '{ErrorType}'", configuration.Name, error?.Type.ToString() ?? "Unknown");
        var resource = CreateBaseResource(configuration.Name, _categoryTypes.RabbitMqBroker.CategoryId, applicationName, applicationDescription);

        // Unauthorized, Timeout and ConnectionFailed count as unreachable. A null error or any
        // other type counts as an execution error. DetermineBrokerStatus uses the same mapping.
        if (error?.Type is RabbitMqExceptionType.Unauthorized or RabbitMqExceptionType.Timeout or RabbitMqExceptionType.ConnectionFailed)
        {
            resource.StatusCode = ResourceStatusCodeDto.UnreachableNetworkError;
        }
        else
        {
            resource.StatusCode = ResourceStatusCodeDto.ExecutionError;
        }

        // Timeout: produce a clear, actionable message including the configured timeout for troubleshooting.
        if (error?.Type == RabbitMqExceptionType.Timeout)
        {
            // Timeout is in seconds. A value of zero or below means no timeout was configured, so
            // the generic error text is used instead.
            int? configuredTimeoutSeconds =
                configuration.Timeout > 0
                    ? configuration.Timeout
                    : null;

            resource.LogText = configuredTimeoutSeconds.HasValue
                ? $"There is a problem to evaluate the state of the RabbitMQ Broker. Timeout waiting for {configuredTimeoutSeconds.Value} seconds."
                : BuildErrorLog(error, configuration.Name);
        }
        else
        {
            resource.LogText = BuildErrorLog(error, configuration.Name);
        }

        // Error resources carry no description, replacing any cluster text from an earlier
        // successful snapshot.
        resource.Description = string.Empty;
        resource.ErrorCode = 1;

        return resource;
    }

    private static string BuildErrorLog(RabbitMqErrorSnapshot? error, string brokerName)
    {
        if (error is null)
        {
            return $"Unable to collect data for broker '{brokerName}'.";
        }

        // The inner exception's message takes precedence over the snapshot's own message. The
        // Detail branch, however, uses only error.Message.
        var message = error.Exception?.Message ?? error.Message;
        if (error.Type == RabbitMqExceptionType.Unauthorized)
        {
            return $"Failed to log on, unauthorized: '{message}'";
        }

        if (error.Type == RabbitMqExceptionType.ConnectionFailed)
        {
            return $"Failed to connect: {message}";
        }

        // If the payload provided a more specific detail, include it
        if (error.Detail != null)
        {
            return $"{error.Message}. Detail: {error.Detail}";
        }

        return error.Message;
    }

    private static ResourceStatusCodeDto DetermineBrokerStatus(
        RabbitMqCollectedData collected,
        IReadOnlyCollection<string> missingNodes)
    {
        if (collected.Error is not null)
        {
            var type = collected.Error.Type;
            if (type is RabbitMqExceptionType.Unauthorized or RabbitMqExceptionType.Timeout or RabbitMqExceptionType.ConnectionFailed)
            {
                return ResourceStatusCodeDto.UnreachableNetworkError;
            }

            return ResourceStatusCodeDto.ExecutionError;
        }

        return missingNodes.Count > 0
            ? ResourceStatusCodeDto.Warning
            : ResourceStatusCodeDto.Operational;
    }

    private Resource CreateBaseResource(
        string name,
        int categoryId,
        string applicationName,
        string applicationDescription)
    {
        return new Resource
        {
            Name = name,
            Description = string.Empty,
            CategoryId = categoryId,
            Application = applicationName,
            ApplicationDescription = applicationDescription,
            StatusCode = ResourceStatusCodeDto.Operational,
            LogText = string.Empty,
            ErrorCode = 0
        };
    }
}
