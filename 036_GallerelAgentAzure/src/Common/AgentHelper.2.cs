using System.Text.RegularExpressions;

using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.DataPipelines;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.OldSettingsModelSchemaBeforeDevKit;
using Gallerel.Libraries.Agent.Exceptions;

namespace Gallerel.Agent.Azure.Common;

/// <summary>
/// Common methods for the agent.
/// </summary>
public static class AgentHelper
{
    #region methods

    /// <summary>
    /// Compares 2 string values.
    /// </summary>
    /// <param name="firstString">First string to compare.</param>
    /// <param name="secondString">Second string to compare.</param>
    /// <param name="ignoreCase">If true, comparison ignore Case sensitivity.</param>
    /// <returns>True if firstString is equal with secondString.</returns>
    public static bool Compare(string firstString, string? secondString, bool ignoreCase = true) =>
        string.Compare(firstString, secondString, ignoreCase, global::System.Globalization.CultureInfo.CurrentCulture) == 0;

    /// <summary>
    /// Splits ApplicationName value into 3 fields.
    /// ApplicationName format: "SubscriptionDisplayName/Resource Group Name/Resource Name"
    /// </summary>
    /// <param name="applicationName">ApplicationName value</param>
    /// <param name="resourceGroupName">resourceGroupName is assigned here</param>
    /// <param name="resourcename">resourcename is assigned here</param>
    /// <param name="subscriptionDisplayName">subscriptionDisplayName is assigned here</param>
    public static void SplitApplicationName(string applicationName, out string resourceGroupName, out string resourcename, out string subscriptionDisplayName)
    {
        // Outputs start empty so callers get empty strings, never null, for any part the name does
        // not supply.
        resourceGroupName = string.Empty;
        resourcename = string.Empty;
        subscriptionDisplayName = string.Empty;

        if (string.IsNullOrEmpty(applicationName) == false)
        {
            // Empty entries are dropped, so "a//b" counts as two parts and doubled or trailing
            // slashes do not shift fields.
            var splittedValues = applicationName.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            // Four or more parts match no branch and leave all outputs empty, so a resource ID
            // string yields nothing here.
            if (splittedValues.Count() == 3)
            {
                subscriptionDisplayName = splittedValues[0];
                resourceGroupName = splittedValues[1];
                resourcename = splittedValues[2];
            }
            else if (splittedValues.Count() == 2)
            {
                // With two parts there is no resource name; the resource group is the second part.
                subscriptionDisplayName = splittedValues[0];
                resourceGroupName = splittedValues[1];
                resourcename = string.Empty;
            }
            else if (splittedValues.Count() == 1)
            {
                subscriptionDisplayName = splittedValues[0];
            }
        }
    }

    /// <summary>
    /// Gets subscription from appsettings based on a subscriptionDisplayName.
    /// </summary>
    /// <param name="subscriptionDisplayName">The subscription display name</param>
    /// <param name="agentSettings">Agent settings containing monitoring.subscriptions</param>
    /// <returns>The subscription or null if not found.</returns>
    public static SubscriptionSettings? GetSubscription(string subscriptionDisplayName, IOptionsMonitor<AgentSettingsModel> agentSettings)
    {
        if (!string.IsNullOrWhiteSpace(subscriptionDisplayName))
        {
            // The first match wins if several subscriptions share a display name, compared without
            // case.
            return agentSettings.CurrentValue.Monitoring.Subscriptions.FirstOrDefault(s => string.Equals(s.DisplayName, subscriptionDisplayName, StringComparison.OrdinalIgnoreCase));
        }

        return null;
    }

    /// <summary>
    /// Gets subscription from appsettings based on a subscriptionId.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID</param>
    /// <param name="agentSettings">Agent settings containing monitoring.subscriptions</param>
    /// <returns>The subscription or null if not found.</returns>
    public static SubscriptionSettings? GetSubscriptionById(string subscriptionId, IOptionsMonitor<AgentSettingsModel> agentSettings)
    {
        if (!string.IsNullOrWhiteSpace(subscriptionId))
        {
            return agentSettings.CurrentValue.Monitoring.Subscriptions.FirstOrDefault(s => string.Equals(s.SubscriptionId, subscriptionId, StringComparison.OrdinalIgnoreCase));
        }

        return null;
    }

    /// <summary>
    /// Gets subscription from appsettings based on tenantId.
    /// </summary>
    /// <param name="tenantId">The tenant ID</param>
    /// <param name="agentSettings">Agent settings containing monitoring.subscriptions</param>
    /// <returns>The subscription or null if not found.</returns>
    public static SubscriptionSettings? GetSubscriptionByTenantId(string tenantId, IOptionsMonitor<AgentSettingsModel> agentSettings)
    {
        if (!string.IsNullOrWhiteSpace(tenantId))
        {
            return agentSettings.CurrentValue.Monitoring.Subscriptions.FirstOrDefault(s => string.Equals(s.TenantId, tenantId, StringComparison.OrdinalIgnoreCase));
        }

        return null;
    }

    /// <summary>
    /// Parses ApplicationName which can be either:
    /// - Display name format: "SubscriptionDisplayName/ResourceGroupName/ResourceName"
    /// - Resource ID format: "subscriptions/{SubscriptionId}/resourceGroups/{ResourceGroupName}/providers/..."
    /// Returns the parsed parts and resolved subscription settings.
    /// </summary>
    /// <param name="applicationName">ApplicationName value in either format</param>
    /// <param name="agentSettings">Agent settings containing monitoring.subscriptions</param>
    /// <returns>Tuple with (parts array, subscription settings or null)</returns>
    public static (string[] parts, SubscriptionSettings? subscription) ParseApplicationName(string applicationName, IOptionsMonitor<AgentSettingsModel> agentSettings, bool createPlaceholderSubscriptionForResourceId = false)
    {
        // A null name splits like an empty one, giving no parts and a null subscription.
        var parts = (applicationName ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // Check if it's a resource ID format: subscriptions/{subscriptionId}/...
        if (parts.Length >= 2 && string.Equals(parts[0], "subscriptions", StringComparison.OrdinalIgnoreCase))
        {
            var subscriptionId = parts[1];
            // A missing "resourceGroups" segment gives -1, which leaves the group empty below.
            var resourceGroupsIndex = Array.FindIndex(parts, part => string.Equals(part, "resourceGroups", StringComparison.OrdinalIgnoreCase));

            // Try to resolve the actual subscription display name from settings by subscription ID.
            var subscription = GetSubscriptionById(subscriptionId, agentSettings)
                ?? (createPlaceholderSubscriptionForResourceId
                    ? new SubscriptionSettings
                    {
                        SubscriptionId = subscriptionId,
                        DisplayName = subscriptionId
                    }
                    : null);

            // Return parts normalized to 3-part format: DisplayName/ResourceGroupName/WebAppName
            // Use the actual display name if found, otherwise fall back to the subscription ID
            var normalizedParts = new[]
            {
                subscription?.DisplayName ?? subscriptionId,
                resourceGroupsIndex >= 0 && parts.Length > resourceGroupsIndex + 1 ? parts[resourceGroupsIndex + 1] : string.Empty,
                parts.Length > 0 ? parts[^1] : string.Empty
            };

            return (normalizedParts, subscription);
        }

        // Display-name parts pass through as split, so their count can be anything; callers must
        // check the length.
        var displayNameParts = parts;
        var resolvedSubscription = GetSubscription(displayNameParts.Length > 0 ? displayNameParts[0] : null, agentSettings);

        return (displayNameParts, resolvedSubscription);
    }

    /// <summary>
    /// Parses a JSON data field from an Application instance's Data property.
    /// </summary>
    /// <param name="jsonData">The JSON data string</param>
    /// <param name="fieldName">Name of the field to extract</param>
    /// <param name="defaultValue">Default value if field is not found (default: empty string)</param>
    /// <returns>The field value or default value if not found</returns>
    public static string ParseDataField(string? jsonData, string fieldName, string defaultValue = "")
    {
        if (string.IsNullOrWhiteSpace(jsonData))
            return defaultValue;

        try
        {
            // Only the top level is searched; a field in a nested object is not found.
            using var document = System.Text.Json.JsonDocument.Parse(jsonData);
            if (document.RootElement.ValueKind == System.Text.Json.JsonValueKind.Object &&
                document.RootElement.TryGetProperty(fieldName, out var fieldValue))
            {
                // Non-string values come back as their JSON text, so an object field yields its
                // raw JSON, which lets the result be parsed again.
                return fieldValue.ToString();
            }
        }
        catch (System.Text.Json.JsonException)
        {
            // If JSON is invalid, return default value
        }

        return defaultValue;
    }

    /// <summary>
    /// Parses a JSON data field that may be nested as { "data": { ... } },
    /// peeling one or two layers when present.
    /// </summary>
    public static string UnwrapNestedData(string? jsonData)
    {
        // Unwrapping goes at most two "data" layers deep; if the inner layer is missing or blank
        // the outer payload is kept.
        var payload = ParseDataField(jsonData, "data", string.Empty);
        var nestedPayload = ParseDataField(payload, "data", string.Empty);

        return string.IsNullOrWhiteSpace(nestedPayload) ? payload : nestedPayload;
    }

    /// <summary>
    /// Parses a datetime string as UTC using invariant formatting.
    /// </summary>
    public static DateTime? ParseUtcDateTime(string value)
    {
        // A value with no offset is read as UTC, and one with an offset is converted to UTC, so
        // the result is always UTC.
        return string.IsNullOrWhiteSpace(value) || !DateTime.TryParse(
            value,
            global::System.Globalization.CultureInfo.InvariantCulture,
            global::System.Globalization.DateTimeStyles.AssumeUniversal | global::System.Globalization.DateTimeStyles.AdjustToUniversal,
            out var parsed)
            ? null
            : parsed;
    }

    /// <summary>
    /// Creates a storage action result object optimized for JSON serialization.
    /// </summary>
    /// <param name="result">Storage action result</param>
    /// <returns>Optimized anonymous object with timezone-aware timestamp</returns>
    public static object CreateStorageActionResult(StorageActionResult result)
    {
        // The three success flags carry the same fact in different names for different front-end
        // parts and must stay in step.
        return new
        {
            success = result.Success,
            failure = !result.Success,  // Frontend expects this for chip coloring
            isSucceed = result.Success,  // Some components use this
            message = result.Message,
            error = result.ErrorMessage ?? string.Empty,  // Ensure never undefined
            storageAccountName = result.StorageAccountName,
            queueName = result.QueueName,
            timestamp = result.Timestamp
        };
    }

    /// <summary>
    /// Normalizes ProtectedString content from deserialization.
    /// Handles both string format and { "Protected": "..." } object format from legacy settings.
    /// </summary>
    /// <param name="element">JsonElement from settings JSON</param>
    /// <returns>ProtectedString with Protected property populated, or empty if invalid</returns>
    public static ProtectedString NormalizeProtectedString(System.Text.Json.JsonElement? element)
    {
        if (element == null)
        {
            return new ProtectedString { Protected = string.Empty };
        }

        var value = element.Value;

        // Format 1: Plain string
        if (value.ValueKind == System.Text.Json.JsonValueKind.String)
        {
            var stringValue = value.GetString();
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                return new ProtectedString { Protected = stringValue };
            }

            return new ProtectedString { Protected = string.Empty };
        }

        // Format 2: Object with Protected property
        if (value.ValueKind == System.Text.Json.JsonValueKind.Object)
        {
            // An object without a string "Protected" property falls through to the empty result
            // below.
            if (value.TryGetProperty("Protected", out var protectedProp) &&
                protectedProp.ValueKind == System.Text.Json.JsonValueKind.String)
            {
                var stringValue = protectedProp.GetString();
                if (!string.IsNullOrWhiteSpace(stringValue))
                {
                    return new ProtectedString { Protected = stringValue };
                }

                return new ProtectedString { Protected = string.Empty };
            }
        }

        // Invalid or missing format
        return new ProtectedString { Protected = string.Empty };
    }

    /// <summary>
    /// Converts protected string from settings to plain text.
    /// Handles empty/null/invalid strings gracefully.
    /// </summary>
    public static string ConvertLegacyProtectedString(System.Text.Json.JsonElement protectedValue)
    {
        var normalized = NormalizeProtectedString(protectedValue);
        var encryptedString = normalized.Protected;
        // Any blank or invalid input turns into an empty protected string before decryption, and a
        // null result becomes empty text.
        return UpdateSettingsSchema.DecryptOldString(encryptedString) ?? string.Empty;
    }

    #endregion
}
