/*
 * Turns Event Hub monitoring messages into Resource entries held in the Resources collection,
 * which persists across calls. ProcessAsync ignores messages without an Event Hub part, and it
 * records a completion-marker message without reading its lists. Otherwise it handles namespaces
 * first and then Event Hubs. Each entry is either removed, with a namespace also removing its
 * child hubs, or evaluated into a Resource and added or replaced. Errors are logged and swallowed,
 * so a failure partway through a message leaves the earlier entries applied.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.DataPipelines.EventHub.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.EventHub.Monitoring.Processors;

public class EventHubMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ICategoryTypeService _categoryTypes;
    private readonly ILogger<EventHubMonitorDataProcessor> _logger;

    /// <summary>
    /// Set once a message marks the initial collection complete; nothing here resets it.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }

    public SourceType HandledType
    {
        get
        {
            return SourceType.MonitoringEventHub;
        }
    }

    /// <summary>
    /// Entries are updated by matching Name and Application, and they are removed by matching Name,
    /// Application and CategoryId.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    public EventHubMonitorDataProcessor(ICategoryTypeService categoryTypes, ILogger<EventHubMonitorDataProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            if (message.EventHubMonitoringType is null)
            {
                _logger.LogWarning("Received message with null EventHubMonitoringType");
                return Task.CompletedTask;
            }

            // The marker returns before any lists are read, so entries sent in the same message
            // are ignored.
            if (message.EventHubMonitoringType.InitialCollectionComplete)
            {
                InitialProsessingComplete = true;
                return Task.CompletedTask;
            }

            var eventHubData = message.EventHubMonitoringType;

            // Namespaces go first, so when a namespace deletion removes its child hubs, a hub
            // listed later in the same message is still added back.
            foreach (var namespaceData in eventHubData.Namespaces)
            {
                if (namespaceData.Delete)
                {
                    HandleResourceDeletion(namespaceData);
                    continue;
                }

                var resource = EvaluateNamespace(namespaceData);
                AddOrUpdate(resource);
            }

            foreach (var eventHub in eventHubData.EventHubs)
            {
                if (eventHub.Delete)
                {
                    HandleResourceDeletion(eventHub);
                    continue;
                }

                var resource = EvaluateEventHub(eventHub);
                AddOrUpdate(resource);
            }
        }
        catch (Exception ex)
        {
            // Swallowing the exception keeps the pipeline running, but the entries handled before
            // the throw stay changed.
            _logger.LogError(ex, "Error processing Azure Event Hub data - skipping and continuing.");
        }

        return Task.CompletedTask;
    }

    private Resource EvaluateNamespace(EventHubNamespaceData namespaceData)
    {
        // This id has to match the namespace id in HandleResourceDeletion, or deleted namespaces
        // won't be found.
        const int eventHubNamespaceCategoryId = 16;

        var resource = new Resource
        {
            Name = namespaceData.NamespaceName,
            Description = $"Event Hub namespace in {namespaceData.ResourceGroup}",
            CategoryId = eventHubNamespaceCategoryId,
            Application = $"{namespaceData.SubscriptionDisplayName}/{namespaceData.ResourceGroup}",
            ApplicationDescription = $"{namespaceData.SubscriptionDisplayName}/{namespaceData.ResourceGroup}",
            StatusCode = ResourceStatusCodeDto.OK,
            LogText = string.Empty,
            ErrorCode = 0
        };

        return resource;
    }

    private Resource EvaluateEventHub(EventHubData eventHub)
    {
        const int eventHubCategoryId = 15;
        // The namespace segment, as in "Prod/rg-data/ns1", is how a namespace deletion finds its
        // child Event Hubs.
        var application = $"{eventHub.SubscriptionDisplayName}/{eventHub.ResourceGroup}/{eventHub.NamespaceName}";

        var resource = new Resource
        {
            Name = eventHub.EventHubName,
            Description = $"Event Hub in {eventHub.NamespaceName}",
            CategoryId = eventHubCategoryId,
            Application = application,
            ApplicationDescription = application,
            StatusCode = ResourceStatusCodeDto.OK,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // Specific Event Hub Monitoring entry that was not found in Azure.
        if (eventHub.IsUnavailable)
        {
            resource.StatusCode = ResourceStatusCodeDto.Unavailable;
            resource.LogText =
                $"This Event Hub is configured for Specific Event Hub Monitoring but was not found in Azure. " +
                $"Check the Azure portal to verify that the namespace '{eventHub.NamespaceName}' and Event Hub " +
                $"'{eventHub.EventHubName}' still exist. This resource stays Unavailable until it is restored, " +
                $"or remove the Specific Event Hub Monitoring entry if it is no longer needed.";
            resource.ErrorCode = 1;

            _logger.LogWarning(
                "Specific Event Hub '{NamespaceName}/{EventHubName}' not found in Azure; reporting UNAVAILABLE.",
                eventHub.NamespaceName,
                eventHub.EventHubName);

            return resource;
        }

        // Check status first (disabled or send disabled).
        var statusLower = eventHub.Status?.ToLowerInvariant() ?? "";

        // Disabled is the only status that produces Error, with ErrorCode 1.
        if (statusLower == "disabled")
        {
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.LogText = "Disabled";
            resource.ErrorCode = 1;

            _logger.LogWarning(
                "Event Hub '{NamespaceName}/{EventHubName}' is disabled",
                eventHub.NamespaceName,
                eventHub.EventHubName);

            return resource;
        }

        // SendDisabled returns a Warning with ErrorCode left at 0, and it skips the flow check.
        if (statusLower == "senddisabled")
        {
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = "The Event Hub may not function properly because send operations are not permitted";

            _logger.LogDebug(
                "Event Hub '{NamespaceName}/{EventHubName}' has send disabled",
                eventHub.NamespaceName,
                eventHub.EventHubName);

            return resource;
        }

        // Evaluate data flow (warning-only).
        if (eventHub.FlowMonitoringEnabled && eventHub.IncomingMessageCount.HasValue)
        {
            EvaluateDataFlow(eventHub, resource);
        }

        return resource;
    }

    private void EvaluateDataFlow(EventHubData eventHub, Resource resource)
    {
        // The incoming-events count over the configured FlowWarningTimeSpan.
        // Warning-only - never ERROR.
        var incomingMessageCount = eventHub.IncomingMessageCount;

        // Any positive count keeps the resource as it is, while a count of zero or below sets the
        // Warning.
        if (incomingMessageCount.HasValue && incomingMessageCount.Value > 0)
        {
            return;
        }

        var window = DescribeWindow(eventHub.FlowWarningTimeSpan);

        resource.StatusCode = ResourceStatusCodeDto.Warning;
        resource.LogText = $"No incoming events in the last {window}, data flow appears to have stopped.";

        _logger.LogWarning(
            "Event Hub '{NamespaceName}/{EventHubName}' received no incoming events in the last {Window}; data flow appears to have stopped.",
            eventHub.NamespaceName,
            eventHub.EventHubName,
            window);
    }

    /// <summary>
    /// Describes the configured flow window ("FlowWarningTimeSpan") in human-readable
    /// form for the log text. Returns the raw value when it cannot be parsed/normalized.
    /// </summary>
    private static string DescribeWindow(string? flowWarningTimeSpan)
    {
        // An unparseable, zero or negative window falls back to the raw string, or to generic
        // wording when the string is null.
        if (!Common.StrictTimeSpan.TryParse(flowWarningTimeSpan, out var span) || span <= TimeSpan.Zero)
        {
            return flowWarningTimeSpan ?? "the configured window";
        }

        var parts = new List<string>();

        // Each nonzero component is named, so 1 day, 2 hours and 30 minutes reads "1 day 2 hours
        // 30 minutes"; zero components and milliseconds are left out.
        if (span.Days > 0) parts.Add($"{span.Days} {(span.Days == 1 ? "day" : "days")}");
        if (span.Hours > 0) parts.Add($"{span.Hours} {(span.Hours == 1 ? "hour" : "hours")}");
        if (span.Minutes > 0) parts.Add($"{span.Minutes} {(span.Minutes == 1 ? "minute" : "minutes")}");
        if (span.Seconds > 0) parts.Add($"{span.Seconds} {(span.Seconds == 1 ? "second" : "seconds")}");

        // A positive span under one second, such as 500 ms, produces no parts, so the raw string
        // is returned instead.
        return parts.Count > 0 ? string.Join(" ", parts) : flowWarningTimeSpan ?? "the configured window";
    }

    private void HandleResourceDeletion(EventHubNamespaceData namespaceData)
    {
        const int eventHubNamespaceCategoryId = 16;
        // This has the same two-segment form as EvaluateNamespace, so the stored namespace entry
        // matches.
        var application = $"{namespaceData.SubscriptionDisplayName}/{namespaceData.ResourceGroup}";
        // This has the three-segment form that EvaluateEventHub gives each hub in this namespace.
        var eventHubApplication = $"{namespaceData.SubscriptionDisplayName}/{namespaceData.ResourceGroup}/{namespaceData.NamespaceName}";

        RemoveResource(namespaceData.NamespaceName, application, eventHubNamespaceCategoryId);

        // Also remove all child Event Hubs under this namespace.
        const int eventHubCategoryId = 15;
        // Matches are copied to a list first, so removing from Resources doesn't alter the
        // sequence being enumerated.
        var childEventHubs = Resources.Where(r => r.Application == eventHubApplication && r.CategoryId == eventHubCategoryId).ToList();

        foreach (var child in childEventHubs)
        {
            Resources.Remove(child);
            _logger.LogDebug(
                "Removed child Event Hub '{Name}' under deleted namespace '{NamespaceName}'",
                child.Name,
                namespaceData.NamespaceName);
        }
    }

    private void HandleResourceDeletion(EventHubData eventHubData)
    {
        const int eventHubCategoryId = 15;
        // This is built exactly as in EvaluateEventHub, so the stored hub's key matches.
        var application = $"{eventHubData.SubscriptionDisplayName}/{eventHubData.ResourceGroup}/{eventHubData.NamespaceName}";

        RemoveResource(eventHubData.EventHubName, application, eventHubCategoryId);
    }

    private void RemoveResource(string name, string application, int categoryId)
    {
        // Every entry matching all three fields is removed; a count of zero only logs a warning
        // and does not throw.
        var removed = Resources.RemoveAll(r => r.Name == name && r.Application == application && r.CategoryId == categoryId);

        if (removed == 0)
        {
            _logger.LogWarning(
                "Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion",
                name,
                application,
                categoryId);
        }
        else
        {
            _logger.LogDebug(
                "Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources",
                name,
                categoryId);
        }
    }

    private void AddOrUpdate(Resource resource)
    {
        // The predicate identifies an existing entry by Name and Application only; unlike
        // RemoveResource, CategoryId plays no part.
        Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);
    }
}
