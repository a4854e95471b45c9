/*
 * Reads how many days of run history an Azure workflow keeps, either from a Consumption workflow's
 * runtime configuration JSON or from a Standard site's app settings. When nothing is set it falls
 * back to the 90-day default. FromStandard first narrows the app settings to retention keys with
 * KeepRetentionKeys, then prefers the workflow's own key over the site key. A null result means
 * the value could not be worked out, which the status rules treat apart from a configured number.
 * IsMonitored tells whether any retention threshold is configured at all.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

namespace Gallerel.Agent.AzureLogicApps.Services;

/// <summary>Shared reading of a workflow's configured run history retention.</summary>
public static class RunHistoryRetention
{
    /// <summary>The Azure default retention in days when nothing is configured (90).</summary>
    public const int AzureDefaultDays = 90;

    /// <summary>
    /// Both the site key and every workflow key start with this prefix and end with KeySuffix. In
    /// the site key the dot after the prefix doubles as the suffix's leading dot, so
    /// KeepRetentionKeys keeps the site key as well.
    /// </summary>
    private const string KeyPrefix = "Workflows.";

    private const string KeySuffix = ".RuntimeConfiguration.RetentionInDays";

    /// <summary>The site setting key holding the retention for all workflows of the site.</summary>
    public const string SiteKey = KeyPrefix + "RuntimeConfiguration.RetentionInDays";

    /// <summary>The API's key for a workflow's retention.</summary>
    public static string WorkflowKey(string workflowName) => KeyPrefix + workflowName + KeySuffix;

    /// <summary>
    /// The retention in days configured in Consumption: the default when nothing is set, or
    /// lifetime.count in lifetime.unit. Any other unit than days is not a day count. Null when not determinable.
    /// </summary>
    public static int? FromConsumption(JsonElement? runtimeConfiguration)
    {
        // A missing or JSON-null configuration means nothing was set, so the default applies. A
        // value of the wrong JSON kind is unreadable and gives null.
        if (runtimeConfiguration is null
            || runtimeConfiguration.Value.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
        {
            return AzureDefaultDays;
        }

        if (runtimeConfiguration.Value.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        if (!runtimeConfiguration.Value.TryGetProperty("lifetime", out var lifetime))
        {
            return AzureDefaultDays;
        }

        if (lifetime.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        // Only a day unit, matched ignoring case, and an integer count that fits in Int32 give a
        // number. For example {"unit":"day","count":30} gives 30, while an hour unit or a
        // fractional count falls through to null.
        if (lifetime.TryGetProperty("unit", out var unit)
            && unit.ValueKind == JsonValueKind.String
            && string.Equals(unit.GetString(), "Day", System.StringComparison.OrdinalIgnoreCase)
            && lifetime.TryGetProperty("count", out var count)
            && count.ValueKind == JsonValueKind.Number
            && count.TryGetInt32(out var days))
        {
            return days;
        }

        return null;
    }

    /// <summary>The site's retention keys, kept case-insensitively.</summary>
    public static IReadOnlyDictionary<string, string> KeepRetentionKeys(IReadOnlyDictionary<string, string> appSettings)
    {
        // The copy is case-insensitive, so lookups match keys however the app settings spelled
        // them. When two settings differ only in case, the later one in enumeration order wins.
        var retention = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        foreach (var (key, value) in appSettings)
        {
            if (key.StartsWith(KeyPrefix, System.StringComparison.OrdinalIgnoreCase)
                && key.EndsWith(KeySuffix, System.StringComparison.OrdinalIgnoreCase))
            {
                retention[key] = value;
            }
        }

        return retention;
    }

    /// <summary>
    /// The retention in days configured for a Standard workflow: its own setting, else the site's, else
    /// the Azure default of 90. Stateless does not keep run history, so it has none. Null when not
    /// determinable.
    /// </summary>
    public static int? FromStandard(
        IReadOnlyDictionary<string, string>? retentionSettings,
        string workflowName,
        string kind)
    {
        // Stateless is matched ignoring case and returns null before any setting is looked at.
        if (string.Equals(kind, "Stateless", System.StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        if (retentionSettings is null)
        {
            return null;
        }

        var retention = KeepRetentionKeys(retentionSettings);

        // For workflow "Orders" the key is
        // "Workflows.Orders.RuntimeConfiguration.RetentionInDays". An unparsable workflow value
        // returns null rather than falling back to the site value, so a workflow value of "abc"
        // with a site value of "30" gives null.
        if (retention.TryGetValue(WorkflowKey(workflowName), out var workflow))
        {
            return ParseDays(workflow);
        }

        if (retention.TryGetValue(SiteKey, out var site))
        {
            return ParseDays(site);
        }

        // Reached only when neither the workflow key nor the site key exists.
        return AzureDefaultDays;
    }

    /// <summary>
    /// Whether the subscription's workflow settings, or any specific workflow setting that does not use
    /// the global thresholds, has a run history retention threshold.
    /// </summary>
    public static bool IsMonitored(SubscriptionSettings subscriptionSettings)
    {
        // A specific workflow setting that uses the global thresholds is skipped, since the first
        // check already covers those thresholds.
        return subscriptionSettings.Workflows.HasRunHistoryRetentionThreshold()
            || subscriptionSettings.Workflows.SpecificWorkflowSettings
                .Any(s => !s.UseGlobalThresholds && s.HasRunHistoryRetentionThreshold());
    }

    // InvariantCulture, so the value parses the same on every server whatever the runtime's culture.
    private static int? ParseDays(string? value)
    {
        // Surrounding spaces are trimmed and a sign is allowed, so " 30 " gives 30 and "-5" gives
        // -5. Null, empty or non-integer text gives null.
        return int.TryParse(value?.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var days) ? days : null;
    }
}
