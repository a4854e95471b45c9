/*
 * Resolves the agent's resource names into their parts and into the configured subscription or
 * tenant, and offers small helpers for reading JSON payloads, parsing UTC timestamps, shaping
 * storage action results and reading legacy protected settings. Every settings lookup reads
 * agentSettings.CurrentValue at call time, so it sees the latest reloaded configuration, and the
 * class keeps no state of its own. ParseApplicationName accepts either a short
 * "subscription/resourceGroup/resource" name, whose first part is matched against subscription
 * display names, or a full resource ID, whose subscription GUID is matched by ID. UnwrapNestedData
 * is built on ParseDataField, and ConvertLegacyProtectedString on NormalizeProtectedString.
 */
#nullable enable
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.Models.Actions;

using System.Globalization;
using System.Text.Json;

namespace Gallerel.Agent.Azure.Common;

using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.OldSettingsModelSchemaBeforeDevKit;

/// <summary>
/// Helper methods for the Agent.
/// </summary>
public static class AgentHelper
{
    /// <summary>
    /// Compare two strings and return true if they are equal.
    /// </summary>
    /// <param name="firstString">The value to compare with the second string.</param>
    /// <param name="secondString">The second string.</param>
    /// <param name="ignoreCase">if set to <c>true</c> the comparison is case insensitive.</param>
    /// <returns>true if equal, false otherwise.</returns>
    public static bool Compare(string firstString, string secondString, bool ignoreCase = true)
    {
        // Equal means String.Compare returned 0 under the current culture's rules. Two nulls
        // compare equal, and a null against any non-null string does not.
        return String.Compare(firstString, secondString, ignoreCase, CultureInfo.CurrentCulture) == 0;
    }

    /// <summary>
    /// Splits on '/', drops empty parts and trims the rest, so "Prod / rg1 / app" gives
    /// subscription "Prod", group "rg1" and resource "app". "Prod//rg1" has two parts and leaves
    /// the resource name empty. Four or more parts match no branch, so all three outputs stay
    /// empty.
    /// </summary>
    public static void SplitApplicationName(string applicationName, out string resourceGroupName, out string resourcename, out string subscriptionDisplayName)
    {
        // All three outputs are set before any check, so null, empty and unmatched input still
        // leave every out parameter assigned to an empty string.
        resourceGroupName = string.Empty;
        resourcename = string.Empty;
        subscriptionDisplayName = string.Empty;

        if (!string.IsNullOrEmpty(applicationName))
        {
            var applicationNameParts = applicationName.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (applicationNameParts.Count() == 3)
            {
                subscriptionDisplayName = applicationNameParts[0];
                resourceGroupName = applicationNameParts[1];
                resourcename = applicationNameParts[2];
            }
            else if (applicationNameParts.Count() == 2)
            {
                subscriptionDisplayName = applicationNameParts[0];
                resourceGroupName = applicationNameParts[1];
                resourcename = string.Empty;
            }
            else if (applicationNameParts.Count() == 1)
            {
                subscriptionDisplayName = applicationNameParts[0];
            }
        }
    }

    /// <summary>
    /// Retrieves the subscription settings based on the specified subscription display name.
    /// </summary>
    /// <param name="subscriptionDisplayName">The display name of the subscription.</param>
    /// <param name="agentSettings">The options monitor containing the agent settings.</param>
    /// <returns>
    /// The subscription settings if a matching subscription is found; otherwise, <c>null</c>.
    /// </returns>
    public static SubscriptionSettings GetSubscription(string subscriptionDisplayName, IOptionsMonitor<AgentSettingsModel> agentSettings)
    {
        // Blank names return null without reading settings. The match is ordinal and
        // case-insensitive, and with duplicate display names the first configured subscription
        // wins.
        if (!string.IsNullOrWhiteSpace(subscriptionDisplayName))
        {
            return agentSettings.CurrentValue.Monitoring.Subscriptions.FirstOrDefault(s => string.Equals(s.DisplayName, subscriptionDisplayName, StringComparison.OrdinalIgnoreCase));
        }

        return null; // Return null if not found
    }

    /// <summary>
    /// Retrieves the tenant settings based on the specified tenant display name.
    /// </summary>
    /// <param name="tenantDisplayName">The display name of the tenant.</param>
    /// <param name="agentSettings">The options monitor containing the agent settings.</param>
    /// <returns>
    /// The tenant settings if a matching tenant is found; otherwise, <c>null</c>.
    /// </returns>
    public static TenantSettings GetTenant(string tenantDisplayName, IOptionsMonitor<AgentSettingsModel> agentSettings)
    {
        if (!string.IsNullOrWhiteSpace(tenantDisplayName))
        {
            // Tenants may be absent from the settings, and the null-conditional then yields null
            // instead of throwing.
            return agentSettings.CurrentValue.Monitoring.Tenants?.FirstOrDefault(t => string.Equals(t.DisplayName, tenantDisplayName, StringComparison.OrdinalIgnoreCase));
        }

        return null; // Return null if not found
    }

    /// <summary>
    /// Gets the subscription by its subscription ID from the configured tenants.
    /// </summary>
    /// <param name="subscriptionId">The subscription GUID to search for.</param>
    /// <param name="agentSettings">The options monitor containing the agent settings.</param>
    /// <returns>
    /// The subscription settings if a matching subscription is found; otherwise, <c>null</c>.
    /// </returns>
    public static SubscriptionSettings GetSubscriptionById(string subscriptionId, IOptionsMonitor<AgentSettingsModel> agentSettings)
    {
        if (!string.IsNullOrWhiteSpace(subscriptionId))
        {
            // Case-insensitive matching lets an upper-case and a lower-case form of the same GUID
            // find the same subscription.
            return agentSettings.CurrentValue.Monitoring.Subscriptions.FirstOrDefault(s => string.Equals(s.SubscriptionId, subscriptionId, StringComparison.OrdinalIgnoreCase));
        }

        return null;
    }

    /// <summary>
    /// Gets the subscription by tenant ID.
    /// </summary>
    /// <param name="tenantId">The tenant GUID to search for.</param>
    /// <param name="agentSettings">The options monitor containing the agent settings.</param>
    /// <returns>
    /// The subscription settings that has a tenant ID matching the parameter <paramref name="tenantId"/>; otherwise, <c>null</c>.
    /// </returns>
    public static SubscriptionSettings GetSubscriptionByTenantId(string tenantId, IOptionsMonitor<AgentSettingsModel> agentSettings)
    {
        if (!string.IsNullOrWhiteSpace(tenantId))
        {
            // Several subscriptions can share one tenant, and only the first configured one is
            // returned.
            return agentSettings.CurrentValue.Monitoring.Subscriptions.FirstOrDefault(s => string.Equals(s.TenantId, tenantId, StringComparison.OrdinalIgnoreCase));        }

        return null;
    }

    /// <summary>
    /// Parses the application name and retrieves the parts along with the subscription settings.
    /// </summary>
    /// <param name="applicationName">The application name to parse.</param>
    /// <param name="agentSettings">The options monitor containing the agent settings.</param>
    /// <returns>A tuple where Item1 is the string array of parsed application name parts and Item2 is the subscription settings if available, otherwise <c>null</c>.</returns>
    public static (string[], SubscriptionSettings) ParseApplicationName(string applicationName, IOptionsMonitor<AgentSettingsModel> agentSettings, bool createPlaceholderSubscriptionForResourceId = false)
    {
        var appName = applicationName ?? string.Empty;
        var applicationNameParts = appName.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // Input is treated as a full resource ID only when its first part is "subscriptions" in
        // any casing and a second part holds the subscription ID.
        if (applicationNameParts.Length >= 2 && string.Equals(applicationNameParts[0], "subscriptions", StringComparison.OrdinalIgnoreCase))
        {
            var subscriptionId = applicationNameParts[1];
            // FindIndex returns -1 when no "resourceGroups" part exists, which the group lookup
            // below checks for.
            var resourceGroupMarkerIndex = Array.FindIndex(
                applicationNameParts,
                part => string.Equals(part, "resourceGroups", StringComparison.OrdinalIgnoreCase));
            var configuredSubscription = GetSubscriptionById(subscriptionId, agentSettings);
            // An unconfigured subscription yields null unless the caller asks for a placeholder,
            // which uses the raw ID as both ID and display name.
            var subscription = configuredSubscription
                ?? (createPlaceholderSubscriptionForResourceId
                    ? new SubscriptionSettings
                    {
                        SubscriptionId = subscriptionId,
                        DisplayName = subscriptionId
                    }
                    : null);
            // Without a subscription the raw ID stands in as the display name, so the first
            // element of the result is never null.
            var displayName = subscription?.DisplayName ?? subscriptionId;
            // For "/subscriptions/abc/resourceGroups/rg/providers/Microsoft.Web/sites/app" the
            // marker is at index 2, so the group is "rg". A marker in the last position has no
            // following part and gives an empty group.
            var resourceGroupName = resourceGroupMarkerIndex >= 0 && applicationNameParts.Length > resourceGroupMarkerIndex + 1
                ? applicationNameParts[resourceGroupMarkerIndex + 1]
                : string.Empty;
            // The last segment is taken as the resource name, "app" in the example above.
            var resourceName = applicationNameParts.Length > 0
                ? applicationNameParts[^1]
                : string.Empty;

            // The resource-ID path always returns exactly three parts, in the same order as a
            // three-part short name.
            string[] applicationNameResource =
            [
                displayName,
                resourceGroupName,
                resourceName
            ];

            return (applicationNameResource, subscription);
        }

        // Short names return the split parts unchanged, so their count varies. Only the first part
        // is looked up as a display name, and empty input gives an empty array with a null
        // subscription.
        return (applicationNameParts, GetSubscription(applicationNameParts.Length > 0 ? applicationNameParts[0] : null, agentSettings));
    }

    /// <summary>
    /// Parses the data field from the data object and returns it as a string.
    /// </summary>
    public static string ParseDataField(string jsonData, string fieldName, string defaultValue = "")
    {
        if (string.IsNullOrWhiteSpace(jsonData))
        {
            return defaultValue;
        }

        try
        {
            // The using declaration disposes the document on return. ToString below produces a new
            // string first, so the returned value outlives the document.
            using var doc = JsonDocument.Parse(jsonData);
            if (doc.RootElement.ValueKind == JsonValueKind.Object && doc.RootElement.TryGetProperty(fieldName, out var value))
            {
                // For a JSON string this returns the unescaped text. For an object or an array it
                // returns the raw JSON text, which UnwrapNestedData then parses again.
                return value.ToString();
            }
        }
        catch (JsonException)
        {
            // Ignore invalid JSON and fall through to return the default value.
        }

        // Reached when the field is missing or the text was not valid JSON.
        return defaultValue;
    }

    /// <summary>
    /// Unwraps nested data from Web Job execution mock data format.
    /// Handles both flattened format (Property = value) and nested format (data = { data = { Property = value } }).
    /// </summary>
    /// <param name="jsonData">The JSON string containing the data wrapper.</param>
    /// <returns>The unwrapped JSON data string containing the actual Web Job properties.</returns>
    public static string UnwrapNestedData(string jsonData)
    {
        // For {"data":{"data":{"Name":"x"}}} the first level is {"data":{"Name":"x"}} and the
        // second is {"Name":"x"}. The flattened {"data":{"Name":"x"}} has no second level, so the
        // first is returned. Input with no "data" field returns an empty string.
        var firstLevel = AgentHelper.ParseDataField(jsonData, "data", "");
        var secondLevel = AgentHelper.ParseDataField(firstLevel, "data", "");

        if (!string.IsNullOrWhiteSpace(secondLevel))
        {
            return secondLevel;
        }

        return firstLevel;
    }

    /// <summary>
    /// Attempts to parse a string as a UTC <see cref="DateTime"/>.
    /// </summary>
    /// <param name="value">The string to parse, or <c>null</c>.</param>
    /// <returns>
    /// The parsed <see cref="DateTime"/> in UTC if successful; otherwise <c>null</c>
    /// when <paramref name="value"/> is <c>null</c>, empty, or cannot be parsed.
    /// </returns>
    public static DateTime? ParseUtcDateTime(string? value)
    {
        // AssumeUniversal reads text without an offset as UTC, and AdjustToUniversal converts text
        // with an offset, so "+02:00" is shifted back two hours. The result is always of UTC kind.
        if (!string.IsNullOrWhiteSpace(value) && DateTime.TryParse(value,
            CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
            out var other))
        {
            return other;
        }

        return null;
    }

    /// <summary>
    /// Creates the Storage Action Result expected by the platform API.
    /// </summary>
    /// <param name="result">The configured storage write action result.</param>
    /// <returns>An anonymous object that matches the platform action result contract.</returns>
    public static object CreateStorageActionResult(StorageActionResult result)
    {
        // The anonymous property names become the serialized field names, so renaming one changes
        // the contract. IsSuccess and StatusOk both copy Success, IsError is its opposite, and
        // Details is never null.
        return new
        {
            IsSuccess = result.Success,
            IsError = !result.Success,
            StatusOk = result.Success,
            Message = result.Message,
            Details = result.ErrorMessage ?? string.Empty,
            StorageAccountName = result.StorageAccountName,
            QueueName = result.QueueName,
            Timestamp = result.Timestamp
        };
    }

    /// <summary>
    /// Normalizes a legacy protected value from an older settings schema.
    /// </summary>
    /// <param name="element">The JSON element to normalize, or <c>null</c>.</param>
    /// <returns>A <see cref="ProtectedString"/> instance with an empty <c>Protected</c> value when no data is available.</returns>
    public static ProtectedString NormalizeProtectedString(JsonElement? element)
    {
        // An absent element gives an empty value instead of null, so callers never see a null
        // Protected.
        if (!element.HasValue)
        {
            return new ProtectedString { Protected = string.Empty };
        }

        var value = element.Value;

        // Older settings may store the value as a bare JSON string, and whitespace-only text is
        // stored as empty.
        if (value.ValueKind == JsonValueKind.String)
        {
            var text = value.GetString();
            return new ProtectedString
            {
                Protected = string.IsNullOrWhiteSpace(text) ? string.Empty : text
            };
        }

        // Older settings may also store an object whose "Protected" member holds the text. That
        // member must be a JSON string to be used.
        if (value.ValueKind == JsonValueKind.Object && value.TryGetProperty("Protected", out var propertyValue) && propertyValue.ValueKind == JsonValueKind.String)
        {
            var text = propertyValue.GetString();
            return new ProtectedString
            {
                Protected = string.IsNullOrWhiteSpace(text) ? string.Empty : text
            };
        }

        // Numbers, nulls, arrays and objects without a string "Protected" member all end here as
        // empty.
        return new ProtectedString { Protected = string.Empty };
    }

    /// <summary>
    /// Decrypts a legacy protected value and returns the clear text.
    /// </summary>
    /// <param name="protectedValue">The JSON element containing the protected value.</param>
    /// <returns>The decrypted text or an empty string when decryption fails.</returns>
    public static string ConvertLegacyProtectedString(JsonElement protectedValue)
    {
        // The JsonElement converts implicitly to a nullable one that always has a value, so the
        // "no data" branch is not taken here. The ?? makes the result non-null.
        var wrapper = NormalizeProtectedString(protectedValue);
        return UpdateSettingsSchema.DecryptOldString(wrapper.Protected) ?? string.Empty;
    }
}
