namespace Gallerel.Agent.MessageQueue.Services.Msmq;

using System;
using System.Collections.Generic;

/// <summary>
/// Maps between technical MSMQ system queue names (used in queue paths) and display names (shown in the UI).
/// </summary>
public static class MsmqSystemQueueHelper
{
    /// <summary>
    /// Unknown names, null and empty pass through unchanged; for example "Journal" becomes
    /// "System$;JOURNAL", while "orders" stays "orders".
    /// </summary>
    public static string GetTechnicalName(string queueName)
        => string.IsNullOrEmpty(queueName) || !DisplayToTechnicalName.TryGetValue(queueName, out var technical) ? queueName : technical;

    /// <summary>
    /// Lookup ignores case, so "deadxact" and "System$;DEADXACT" both give "Transactional
    /// dead-letter"; unmapped names are returned as given.
    /// </summary>
    public static string GetDisplayName(string queueName)
        => string.IsNullOrEmpty(queueName) || !DisplayNameMap.TryGetValue(queueName, out var display) ? queueName : display;

    /// <summary>
    /// Throws on a null category, unlike the name mappings which tolerate null.
    /// </summary>
    public static bool IsSystemQueueCategory(string categoryName)
        => categoryName.Equals("MSMQ System Queue", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Accepts the technical, short and display forms of the transactional dead-letter queue; a
    /// null name throws.
    /// </summary>
    public static bool IsTransactional(string queueName)
        => queueName.Equals("System$;DEADXACT", StringComparison.OrdinalIgnoreCase)
        || queueName.Equals("DEADXACT", StringComparison.OrdinalIgnoreCase)
        || queueName.Equals("Transactional dead-letter", StringComparison.OrdinalIgnoreCase);

    /// <summary>Technical system queue names as returned by <see cref="System.Messaging.MessageQueue.GetPrivateQueuesByMachine"/> with ParentCategory "MSMQ System Queue".</summary>
    public static readonly string[] TechnicalNames =
        ["System$;DEADLETTER", "System$;JOURNAL", "System$;DEADXACT"];

    /// <summary>Maps user-facing queue name to technical path name (used in <see cref="Client.Models.QueueMessage.QueueName"/> and delete payloads).</summary>
    private static readonly Dictionary<string, string> DisplayToTechnicalName = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Dead-letter"] = "System$;DEADLETTER",
        ["Transactional dead-letter"] = "System$;DEADXACT",
        ["Journal"] = "System$;JOURNAL",
        ["DEADLETTER"] = "System$;DEADLETTER",
        ["DEADXACT"] = "System$;DEADXACT",
        ["JOURNAL"] = "System$;JOURNAL",
        ["System$;DEADLETTER"] = "System$;DEADLETTER",
        ["System$;DEADXACT"] = "System$;DEADXACT",
        ["System$;JOURNAL"] = "System$;JOURNAL"
    };

    /// <summary>
    /// Every technical, short and display form maps to its display name, so the mapping stays
    /// stable when applied to an already converted name.
    /// </summary>
    private static readonly Dictionary<string, string> DisplayNameMap = new(StringComparer.OrdinalIgnoreCase)
    {
        ["JOURNAL"] = "Journal",
        ["DEADLETTER"] = "Dead-letter",
        ["DEADXACT"] = "Transactional dead-letter",
        ["System$;JOURNAL"] = "Journal",
        ["System$;DEADLETTER"] = "Dead-letter",
        ["System$;DEADXACT"] = "Transactional dead-letter",
        ["Journal"] = "Journal",
        ["Dead-letter"] = "Dead-letter",
        ["Transactional dead-letter"] = "Transactional dead-letter"
    };
}
