using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Processors;

/// <summary>
/// Shared helpers for the RabbitMQ processors: building resource entries, syncing them into the
/// published collection, keeping names unique and formatting text.
/// </summary>
internal static class RabbitMqProcessorUtilities
{
    public const long Megabyte = 1024L * 1024L;

    /// <summary>
    /// Creates a Resource with common fields pre-populated.
    /// Callers set StatusCode/ErrorCode/LogText/Metadata afterwards.
    /// </summary>
    public static Libraries.Agent.Models.Resource CreateBaseResource(
        string name,
        int categoryTypeId,
        string brokerName,
        string applicationDescription)
    {
        return new Libraries.Agent.Models.Resource
        {
            Name = name,
            Description = string.Empty,
            CategoryId = categoryTypeId,
            Application = brokerName,
            ApplicationDescription = applicationDescription,
            StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK,
            LogText = string.Empty,
            ErrorCode = 0
        };
    }

    /// <summary>
    /// Replaces resources in the published ResourceCollection from a previous List
    /// with new resources by matching Resource.Name.
    /// Matched old items preserve their original position (AddOrReplace);
    /// truly new items are appended at the end (Add).
    /// </summary>
    public static void ReplaceConfigurationResources(
        Libraries.Agent.Models.ResourceCollection published,
        IReadOnlyList<Libraries.Agent.Models.Resource> previous,
        IReadOnlyList<Libraries.Agent.Models.Resource> current)
    {
        // Build a lookup from previous resources by name
        var previousByName = new Dictionary<string, Libraries.Agent.Models.Resource>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in previous)
        {
            // On duplicate names (compared ignoring case) only the first previous resource is kept
            // for matching; later ones are removed at the end unless replaced.
            _ = previousByName.TryAdd(item.Name, item);
        }

        // Reference equality lets each previous resource be replaced at most once, even when two
        // of them have equal names or equal values.
        var replaced = new HashSet<Libraries.Agent.Models.Resource>(ReferenceEqualityComparer.Instance);

        foreach (var resource in current)
        {
            // If a second current resource has the same name, replaced.Add fails, so it is
            // appended instead of overwriting the slot already reused.
            if (previousByName.TryGetValue(resource.Name, out var existing) && replaced.Add(existing))
            {
                // Same name — replace at original position to preserve collection order
                published.AddOrReplace(resource, r => ReferenceEquals(r, existing));
            }
            else
            {
                // New resource — append at end
                published.Add(resource);
            }
        }

        // Remove old resources that are no longer in the current set
        RemoveResources(published, previous.Where(r => !replaced.Contains(r)));
    }

    /// <summary>
    /// Removes configuration-specific Resource entries from the published ResourceCollection
    /// and from the tracked list.
    /// </summary>
    public static int RemoveConfigurationResources(
        Libraries.Agent.Models.ResourceCollection published,
        List<Libraries.Agent.Models.Resource> configurationResources,
        Predicate<Libraries.Agent.Models.Resource> match)
    {
        // Capture the matching references before removing them from the tracked list, so the same
        // instances can be removed from the published collection.
        var toRemove = configurationResources.FindAll(match);
        _ = configurationResources.RemoveAll(match);
        RemoveResources(published, toRemove);

        return toRemove.Count;
    }

    private static void RemoveResources(
        Libraries.Agent.Models.ResourceCollection published,
        IEnumerable<Libraries.Agent.Models.Resource> resources)
    {
        // Removal is by reference, so other entries with equal names stay; an empty set skips the
        // scan.
        var refs = new HashSet<Libraries.Agent.Models.Resource>(resources, ReferenceEqualityComparer.Instance);
        if (refs.Count > 0)
        {
            _ = published.RemoveAll(refs.Contains);
        }
    }

    /// <summary>
    /// Ensures a resource name is unique within the collection, appending " [N]" suffix if needed.
    /// When a name is dynamically renamed, the Description is updated to document the original name.
    /// </summary>
    public static void EnsureUniqueName(List<Libraries.Agent.Models.Resource> resources, Libraries.Agent.Models.Resource resource, IReadOnlyCollection<string>? otherNames = null)
    {
        // The resource itself is not in the list yet; callers add it only after this call.
        var allNames = resources.Select(r => r.Name).ToList();
        if (otherNames != null)
        {
            allNames.AddRange(otherNames);
        }

        var originalName = resource.Name;
        var suffix = 0;
        // Example: if "q" and "q [1]" are taken, the name becomes "q [2]". The suffix always grows
        // from the original name, never from an already suffixed one.
        while (allNames.Any(name => string.Equals(name, resource.Name, StringComparison.OrdinalIgnoreCase)))
        {
            suffix++;
            resource.Name = $"{originalName} [{suffix}]";
        }

        if (suffix > 0)
        {
            resource.Description = $"Original name is: {originalName}. The [{suffix}] was renamed by the system, since the monitored resources must be unique (case sensitive)";
        }
    }

    /// <summary>
    /// Formats a byte count into a human-readable size (MB or GB).
    /// </summary>
    public static string FormatBytes(this long bytes)
    {
        // Negative counts show as "0 MB".
        if (bytes < 0)
        {
            return "0 MB";
        }

        // Example: 1610612736 bytes gives "1.5 GB"; 524288 bytes gives "0.5 MB". Values below 1 GB
        // always stay in MB.
        if (bytes >= 1024L * 1024L * 1024L)
        {
            return ((double)bytes / (1024L * 1024L * 1024L)).ToString("N1", CultureInfo.InvariantCulture) + " GB";
        }

        return ((double)bytes / (1024L * 1024L)).ToString("N1", CultureInfo.InvariantCulture) + " MB";
    }

    /// <summary>
    /// Formats a TimeSpan into a human-readable string (max two time units).
    /// </summary>
    public static string FormatTimeSpanReadable(TimeSpan timeSpan)
    {
        var parts = new List<string>();

        // These are the span's components, not totals. Example: 1 day 2 hours 3 minutes gives "1
        // day 2 hours".
        if (timeSpan.Days > 0)
        {
            parts.Add($"{timeSpan.Days} {(timeSpan.Days == 1 ? "day" : "days")}");
        }

        if (timeSpan.Hours > 0)
        {
            parts.Add($"{timeSpan.Hours} {(timeSpan.Hours == 1 ? "hour" : "hours")}");
        }

        if (timeSpan.Minutes > 0)
        {
            parts.Add($"{timeSpan.Minutes} {(timeSpan.Minutes == 1 ? "minute" : "minutes")}");
        }

        // A zero span has no other parts, so it gives "0 seconds".
        if (timeSpan.Seconds > 0 || parts.Count == 0)
        {
            parts.Add($"{timeSpan.Seconds} {(timeSpan.Seconds == 1 ? "second" : "seconds")}");
        }

        // Only the two largest non-zero units are kept; smaller ones are dropped without rounding.
        return parts.Count <= 2 ? string.Join(" ", parts) : parts[0] + " " + parts[1];
    }

    /// <summary>
    /// Determines which RabbitMQ nodes are unavailable by comparing
    /// the collected cluster nodes against the active nodes.
    /// </summary>
    public static HashSet<string> DetermineUnavailableNodes(
        Models.RabbitMqCollectedData collected,
        IReadOnlyList<string> activeClusterNodes)
    {
        var unavailableNodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var node in collected.Nodes)
        {
            // A null active list marks every collected node as unavailable.
            var isActive = activeClusterNodes != null && activeClusterNodes.Any(n => string.Equals(n, node.Name, StringComparison.OrdinalIgnoreCase));
            if (!isActive)
            {
                var _ = unavailableNodes.Add(node.Name);
            }
        }

        return unavailableNodes;
    }

    /// <summary>
    /// Builds a description string for a queue resource with properties from metadata.
    /// </summary>
    public static string BuildQueueDescription(Models.RabbitMqQueueSnapshot queue)
    {
        var quotaInfo = string.Empty;
        var queueNode = string.Empty;

        if (queue.Metadata != null)
        {
            if (queue.Metadata.TryGetValue("node", out var nodeValue) && nodeValue is string nodeStr)
            {
                queueNode = nodeStr;
            }

            // The max length is shown only when it is stored as a long and is positive.
            if (queue.Metadata.TryGetValue("maxLength", out var maxLengthValue) && maxLengthValue is long maxLength && maxLength > 0)
            {
                quotaInfo = $"Max length: {maxLength}\r\n";
            }
        }

        return $"Node: {queueNode}\r\n{quotaInfo}Durable: {queue.Durable}\r\nAuto delete: {queue.AutoDelete}";
    }

    /// <summary>
    /// Builds a description string for a node resource with port and cluster.
    /// </summary>
    public static string BuildNodeDescription(Models.RabbitMqNodeSnapshot node)
    {
        var parts = new List<string>
        {
            "Node: " + node.Name
        };

        if (node.Port.HasValue)
        {
            parts.Add($"Port: {node.Port.Value}");
        }

        if (!string.IsNullOrWhiteSpace(node.ClusterName))
        {
            parts.Add("Belongs to cluster: " + node.ClusterName);
        }

        return string.Join("\r\n", parts);
    }
}
