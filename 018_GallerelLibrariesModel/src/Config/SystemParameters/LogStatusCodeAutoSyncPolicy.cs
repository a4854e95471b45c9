/*
 * Holds a default status-code auto-sync mode plus per-message-type overrides, and works out which
 * mode applies to a given message type name. Deserialization fails when the "default" property is
 * absent. Override keys are exact names or patterns using '*' wildcards, compared without regard
 * to case. GetModeForMessageType returns the first matching override, or the default when none
 * matches.
 */
using Gallerel.Libraries.Model.Config.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.SystemParameters;

/// <summary>
/// Stored as the <c>LogStatusCodeAutoSyncPolicy</c> SystemParameter.
/// </summary>
public class LogStatusCodeAutoSyncPolicy
{
    /// <summary>Default mode for message types without a specific override.</summary>
    [JsonProperty(PropertyName = "default", Required = Required.Always)]
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public LogStatusCodeAutoSyncMode Default { get; set; }

    /// <summary>Per message-type overrides. Key is exact MessageType.Name or a '*' wildcard pattern.</summary>
    [JsonProperty(PropertyName = "messageTypes")]
    public Dictionary<string, LogStatusCodeAutoSyncMode> MessageTypes { get; set; } =
        new Dictionary<string, LogStatusCodeAutoSyncMode>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Throws if the policy is structurally invalid.</summary>
    public void Validate()
    {
        // A null map is replaced with an empty case-insensitive one and accepted, so the key check
        // below is skipped.
        if (MessageTypes == null)
        {
            MessageTypes = new Dictionary<string, LogStatusCodeAutoSyncMode>(StringComparer.OrdinalIgnoreCase);
            return;
        }

        // Only blank keys are rejected; overlapping patterns are allowed.
        foreach (var key in MessageTypes.Keys)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("Message type override keys must not be empty.");
            }
        }
    }

    /// <summary>Resolve the effective mode for a given MessageType name. Falls back to <see cref="Default"/>.</summary>
    public LogStatusCodeAutoSyncMode GetModeForMessageType(string messageTypeName)
    {
        if (MessageTypes == null)
        {
            return Default;
        }

        // A blank name skips all overrides, so even a "*" key does not apply to it.
        if (!string.IsNullOrWhiteSpace(messageTypeName))
        {
            // The first key in enumeration order that matches wins, so with overlapping keys such
            // as "Order*" and "OrderCreated" the result depends on that order.
            foreach (var kv in MessageTypes)
            {
                if (IsMatch(kv.Key, messageTypeName))
                {
                    return kv.Value;
                }
            }
        }

        return Default;
    }

    private static bool IsMatch(string pattern, string candidate)
    {
        // '*' is the only wildcard; matching is capped by a short timeout.
        var regexPattern = "^" + global::System.Text.RegularExpressions.Regex.Escape(pattern).Replace(@"\*", ".*") + "$";
        // Escape makes every character literal and turns '*' into \*, which is then widened to .*;
        // so "Order*" becomes ^Order.*$, which matches "ordercreated" but not "NewOrder".
        return global::System.Text.RegularExpressions.Regex.IsMatch(
            candidate,
            regexPattern,
            global::System.Text.RegularExpressions.RegexOptions.IgnoreCase,
            TimeSpan.FromSeconds(1));
    }
}
