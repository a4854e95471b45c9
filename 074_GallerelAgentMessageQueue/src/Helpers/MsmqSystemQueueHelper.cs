using System;
using System.Collections.Generic;

namespace Gallerel.Agent.MessageQueue.Helpers;

/// <summary>
/// Provides a bidirectional mapping between the <c>\\machine\XXXX</c> display
/// names shown in Windows Explorer and the technical <c>System$;XXXX</c>
/// queue names used by the MSMQ API.
/// </summary>
public static class MsmqSystemQueueHelper
{
    /// <summary>
    /// Technical names of known system queues.
    /// </summary>
    public static readonly string[] TechnicalNames = ["System$;DEADLETTER", "System$;JOURNAL", "System$;DEADXACT"];

    /// <summary>
    /// Maps both display forms and the three current technical names to the technical name
    /// (e.g. "Dead-letter" -> "System$;DEADLETTER").
    /// </summary>
    private static readonly Dictionary<string, string> DisplayToTechnicalName =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Dead-letter"]             = "System$;DEADLETTER",
            ["Transactional dead-letter"] = "System$;DEADXACT",
            ["Journal"]                 = "System$;JOURNAL",
            ["DEADLETTER"]              = "System$;DEADLETTER",
            ["DEADXACT"]                = "System$;DEADXACT",
            ["JOURNAL"]                 = "System$;JOURNAL",
            ["System$;DEADLETTER"]      = "System$;DEADLETTER",
            ["System$;DEADXACT"]        = "System$;DEADXACT",
            ["System$;JOURNAL"]         = "System$;JOURNAL",
        };

    /// <summary>
    /// Maps any recognised name form to the human-readable display name shown in Windows Explorer.
    /// Both technical names and display names are accepted.
    /// </summary>
    private static readonly Dictionary<string, string> DisplayNameMap =
        new(StringComparer.OrdinalIgnoreCase)
        {
            // Technical names
            ["JOURNAL"]                      = "Journal",
            ["DEADLETTER"]                   = "Dead-letter",
            ["DEADXACT"]                     = "Transactional dead-letter",
            ["System$;JOURNAL"]              = "Journal",
            ["System$;DEADLETTER"]           = "Dead-letter",
            ["System$;DEADXACT"]             = "Transactional dead-letter",
            // Already display names - preserved so repeated calls are idempotent
            ["Journal"]                      = "Journal",
            ["Dead-letter"]                  = "Dead-letter",
            ["Transactional dead-letter"]    = "Transactional dead-letter",
        };

    /// <summary>
    /// Returns the MSMQ API name for a queue name.
    /// If <paramref name="queueName"/> is a display form or already a valid
    /// <c>System$;</c> name it is mapped/returned accordingly; any other value is returned unchanged.
    /// </summary>
    public static string GetTechnicalName(string queueName)
    {
        // Lookup is case-insensitive, so "deadletter", "Dead-letter" and "system$;deadletter" all
        // return "System$;DEADLETTER". Names not in the map, including null and empty, come back
        // unchanged. The empty check guards TryGetValue, which throws on a null key. Every key of
        // DisplayNameMap is also a key here, so GetTechnicalName(GetDisplayName(x)) gives the
        // technical name for any known form.
        return !string.IsNullOrEmpty(queueName) && DisplayToTechnicalName.TryGetValue(queueName, out var resolved)
            ? resolved
            : queueName;
    }

    /// <summary>
    /// Returns the human-readable display name for an MSMQ queue name.
    /// </summary>
    /// <remarks>
    /// For the three known system queues the legacy display casing is used
    /// (e.g. "Dead-letter", not "DeadLetter"); any other value is returned unchanged.
    /// </remarks>
    public static string GetDisplayName(string queueName)
    {
        // Because display names map to themselves, calling this twice gives the same result as
        // calling it once, e.g. "system$;journal" -> "Journal" -> "Journal".
        // IsKnownSystemQueueName uses this map's keys, so adding an entry here also makes that
        // name count as a system queue. Unknown, null and empty names are returned unchanged.
        return !string.IsNullOrEmpty(queueName) && DisplayNameMap.TryGetValue(queueName, out var resolved)
            ? resolved
            : queueName;
    }

    /// <summary>
    /// Returns <c>true</c> when the MSMQ category name identifies a system queue category.
    /// </summary>
    public static bool IsSystemQueueCategory(string categoryName)
        => categoryName.Equals("MSMQ System Queue", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns <c>true</c> when the queue name identifies a transactional system queue
    /// (<c>System$;DEADXACT</c>, <c>DEADXACT</c>, or the display name).
    /// </summary>
    public static bool IsTransactional(string queueName)
        => queueName.Equals("System$;DEADXACT", StringComparison.OrdinalIgnoreCase)    ||
           queueName.Equals("DEADXACT",          StringComparison.OrdinalIgnoreCase)    ||
           queueName.Equals("Transactional dead-letter", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns <c>true</c> when <paramref name="name"/> is one of the three MSMQ system queues
    /// (regardless of format - technical, short, or display).
    /// </summary>
    public static bool IsKnownSystemQueueName(string name)
        => !string.IsNullOrEmpty(name) && DisplayNameMap.ContainsKey(name);
}
