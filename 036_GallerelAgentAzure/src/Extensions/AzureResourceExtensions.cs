using System.Text.RegularExpressions;

namespace Gallerel.Agent.Azure.Extensions;

/// <summary>
/// Extension methods for Azure Resource IDs to make working with them easier.
/// </summary>
public static partial class AzureResourceExtensions
{
    /// <summary>
    /// Regular expression for parsing Azure Resource IDs.
    /// </summary>
    /// <remarks>
    /// Azure Resource ID format:
    /// /subscriptions/{subscriptionId}/resourceGroups/{resourceGroup}/providers/{provider}/{resourceType}/{resourceName}
    /// Sub-resource format:
    /// /subscriptions/{subscriptionId}/resourceGroups/{resourceGroup}/providers/{provider}/{resourceType1}/{resource1}/{resourceType2}/{resource2}
    /// </remarks>
    [GeneratedRegex(@"^/subscriptions/(?<subscriptionId>[^/]+)/resourceGroups/(?<resourceGroup>[^/]+)/providers/(?<provider>[^/]+)/(?<resourceType>[^/]+)/(?<resourceName>.+)$", RegexOptions.IgnoreCase)]
    private static partial Regex AzureResourceIdRegex();

    /// <summary>
    /// Regular expression for subscription-level parsing.
    /// </summary>
    [GeneratedRegex(@"^/subscriptions/(?<subscriptionId>[^/]+)(?:/resourceGroups/(?<resourceGroup>[^/]+))?", RegexOptions.IgnoreCase)]
    private static partial Regex AzureResourceIdBaseRegex();

    /// <summary>
    /// Gets the subscription ID from an Azure resource ID.
    /// </summary>
    /// <param name="resourceId">The Azure resource ID.</param>
    /// <returns>The subscription ID, or null if not found.</returns>
    /// <example>
    /// string subscriptionId = resourceId.GetSubscriptionId();
    /// // Returns: "a1b2c3d4-e5f6-7890-abcd-ef1234567890"
    /// </example>
    public static string? GetSubscriptionId(this string resourceId)
    {
        if (string.IsNullOrWhiteSpace(resourceId))
        {
            return null;
        }

        // The base pattern is anchored only at the start and the resource group part is optional.
        // Subscription IDs ("/subscriptions/x") and resource group IDs therefore also yield a
        // subscription. Matching ignores case, so "/SUBSCRIPTIONS/x" works too.
        var match = AzureResourceIdBaseRegex().Match(resourceId);
        if (match.Success)
        {
            return match.Groups["subscriptionId"].Value;
        }

        return null;
    }

    /// <summary>
    /// Gets the resource group name from an Azure resource ID.
    /// </summary>
    /// <param name="resourceId">The Azure resource ID.</param>
    /// <returns>The resource group name, or null if not found.</returns>
    /// <example>
    /// string resourceGroup = resourceId.GetResourceGroupName();
    /// // Returns: "rg-production"
    /// </example>
    public static string? GetResourceGroupName(this string resourceId)
    {
        if (string.IsNullOrWhiteSpace(resourceId))
        {
            return null;
        }

        var match = AzureResourceIdBaseRegex().Match(resourceId);
        // The resourceGroup group is optional, so the match can succeed while the group is
        // unmatched, as with "/subscriptions/x". Checking the group's Success returns null there
        // instead of the empty Value of an unmatched group.
        if (match.Success && match.Groups["resourceGroup"].Success)
        {
            return match.Groups["resourceGroup"].Value;
        }

        return null;
    }

    /// <summary>
    /// Gets the resource provider from an Azure resource ID.
    /// </summary>
    /// <param name="resourceId">The Azure resource ID.</param>
    /// <returns>The resource provider (e.g., "Microsoft.Web", "Microsoft.Logic"), or null if not found.</returns>
    /// <example>
    /// string provider = resourceId.GetResourceProvider();
    /// // Returns: "Microsoft.Web"
    /// </example>
    public static string? GetResourceProvider(this string resourceId)
    {
        if (string.IsNullOrWhiteSpace(resourceId))
        {
            return null;
        }

        // The full pattern needs a providers segment plus at least a type and a name. A resource
        // group ID returns null here even though GetResourceGroupName succeeds on it.
        var match = AzureResourceIdRegex().Match(resourceId);
        if (match.Success)
        {
            return match.Groups["provider"].Value;
        }

        return null;
    }

    /// <summary>
    /// Gets the resource type from an Azure resource ID.
    /// </summary>
    /// <param name="resourceId">The Azure resource ID.</param>
    /// <returns>The resource type (e.g., "sites", "workflows"), or null if not found.</returns>
    /// <example>
    /// string resourceType = resourceId.GetResourceType();
    /// // Returns: "sites"
    /// </example>
    public static string? GetResourceType(this string resourceId)
    {
        if (string.IsNullOrWhiteSpace(resourceId))
        {
            return null;
        }

        var match = AzureResourceIdRegex().Match(resourceId);
        if (match.Success)
        {
            // For nested IDs this is the top-level type only.
            // "/subscriptions/s/resourceGroups/rg/providers/Microsoft.Sql/servers/srv1/databases/Orders"
            // gives "servers".
            return match.Groups["resourceType"].Value;
        }

        return null;
    }

    /// <summary>
    /// Gets the resource name from an Azure resource ID.
    /// </summary>
    /// <param name="resourceId">The Azure resource ID.</param>
    /// <returns>The resource name, or null if not found.</returns>
    /// <example>
    /// string resourceName = resourceId.GetResourceName();
    /// // Returns: "my-function-app" or "Orders"
    /// </example>
    public static string? GetResourceName(this string resourceId)
    {
        if (string.IsNullOrWhiteSpace(resourceId))
        {
            return null;
        }

        var match = AzureResourceIdRegex().Match(resourceId);
        if (match.Success)
        {
            // For sub-resources, extract just the last part (e.g., "Orders" from "sqldb-db01/Orders")
            var fullName = match.Groups["resourceName"].Value;
            // resourceName captures everything after the top-level type, such as
            // "srv1/databases/Orders", and only the last segment, "Orders", is returned. A
            // trailing slash, as in ".../sites/app/", leaves an empty string.
            var lastSlashIndex = fullName.LastIndexOf('/');

            return lastSlashIndex >= 0 ? fullName.Substring(lastSlashIndex + 1) : fullName;
        }

        return null;
    }

    /// <summary>
    /// Gets the full resource type including provider from an Azure resource ID.
    /// </summary>
    /// <param name="resourceId">The Azure resource ID.</param>
    /// <returns>The full resource type (e.g., "Microsoft.Web/sites"), or null if not found.</returns>
    /// <example>
    /// string fullType = resourceId.GetFullResourceType();
    /// // Returns: "Microsoft.Web/sites"
    /// </example>
    public static string? GetFullResourceType(this string resourceId)
    {
        if (string.IsNullOrWhiteSpace(resourceId))
        {
            return null;
        }

        var match = AzureResourceIdRegex().Match(resourceId);
        if (match.Success)
        {
            // Only the provider and the top-level type are joined, so the database ID above yields
            // "Microsoft.Sql/servers".
            var provider = match.Groups["provider"].Value;
            var resourceType = match.Groups["resourceType"].Value;
            return $"{provider}/{resourceType}";
        }

        return null;
    }

    /// <summary>
    /// Validates if a string is a valid Azure resource ID.
    /// </summary>
    /// <param name="resourceId">The string to validate.</param>
    /// <returns>True if valid Azure resource ID format, false otherwise.</returns>
    /// <example>
    /// if (resourceId.IsValidAzureResourceId())
    /// {
    ///     // Process valid resource ID
    /// }
    /// </example>
    public static bool IsValidAzureResourceId(this string resourceId)
    {
        if (string.IsNullOrWhiteSpace(resourceId))
        {
            return false;
        }

        // Only resource-level IDs pass. Subscription and resource group IDs return false.
        return AzureResourceIdRegex().IsMatch(resourceId);
    }

    /// <summary>
    /// Builds an Azure resource ID from its components.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroup">The resource group name.</param>
    /// <param name="provider">The resource provider (e.g., "Microsoft.Web").</param>
    /// <param name="resourceType">The resource type (e.g., "sites").</param>
    /// <param name="resourceName">The resource name.</param>
    /// <returns>The complete Azure resource ID.</returns>
    /// <example>
    /// string resourceId = AzureResourceExtensions.BuildResourceId(
    ///     "a1b2c3d4-e5f6-7890-abcd-ef1234567890",
    ///     "rg-production",
    ///     "Microsoft.Web",
    ///     "sites",
    ///     "my-function-app");
    /// // Returns: "/subscriptions/a1b2c3d4-.../resourceGroups/rg-production/providers/Microsoft.Web/sites/my-function-app"
    /// </example>
    public static string? BuildResourceId(string subscriptionId, string resourceGroup, string provider, string resourceType, string resourceName)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) ||
            string.IsNullOrWhiteSpace(resourceGroup) ||
            string.IsNullOrWhiteSpace(provider) ||
            string.IsNullOrWhiteSpace(resourceType) ||
            string.IsNullOrWhiteSpace(resourceName))
        {
            return null;
        }

        // Components are inserted verbatim without escaping. A "/" inside any of them adds path
        // segments and changes what the parsing methods read back.
        return $"/subscriptions/{subscriptionId}/resourceGroups/{resourceGroup}/providers/{provider}/{resourceType}/{resourceName}";
    }

    /// <summary>
    /// Builds an Azure subscription-level resource ID.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <returns>The subscription resource ID.</returns>
    public static string? BuildSubscriptionResourceId(string subscriptionId)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return null;
        }

        return $"/subscriptions/{subscriptionId}";
    }

    /// <summary>
    /// Builds an Azure resource group ID.
    /// </summary>
    /// <param name="subscriptionId">The subscription ID.</param>
    /// <param name="resourceGroup">The resource group name.</param>
    /// <returns>The resource group ID.</returns>
    public static string? BuildResourceGroupId(string subscriptionId, string resourceGroup)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId) || string.IsNullOrWhiteSpace(resourceGroup))
        {
            return null;
        }

        return $"/subscriptions/{subscriptionId}/resourceGroups/{resourceGroup}";
    }

    /// <summary>
    /// Extracts a display-friendly name from an Azure resource ID or resource name.
    /// </summary>
    /// <param name="resourceName">The resource name.</param>
    /// <returns>A formatted display name.</returns>
    /// <example>
    /// string displayName = "MyFunctionApp".ToDisplayName();
    /// // Returns: "My Function App"
    /// </example>
    public static string ToDisplayName(this string resourceName)
    {
        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return string.Empty;
        }

        // Split camelCase or PascalCase
        var displayName = DisplayNameRegex().Replace(resourceName, " $1");

        // Also removes whitespace the input already had at either end.
        return displayName.Trim();
    }

    /// <summary>
    /// Puts a space before every A–Z except at position 0, one letter at a time. "VMScaleSet"
    /// becomes "V M Scale Set". Digits, lowercase and non-ASCII letters never start a new word.
    /// </summary>
    [GeneratedRegex(@"(?<!^)([A-Z])")]
    private static partial Regex DisplayNameRegex();

    /// <summary>
    /// Extracts resource type and name as a shortened identifier.
    /// </summary>
    /// <param name="resourceId">The Azure resource ID.</param>
    /// <param name="maxLength">Maximum length of the result (default: 50).</param>
    /// <returns>A shortened resource identifier.</returns>
    /// <example>
    /// string shortId = resourceId.ToShortId();
    /// // Returns: "sites/my-function-app"
    /// </example>
    public static string ToShortId(this string resourceId, int maxLength = 50)
    {
        if (string.IsNullOrWhiteSpace(resourceId))
        {
            return string.Empty;
        }

        // When cut, the result is maxLength characters plus "...", so up to maxLength + 3 long.
        // With maxLength 10, "sites/my-function-app" (21 characters) becomes "sites/my-f..." (13).
        var match = AzureResourceIdRegex().Match(resourceId);
        if (!match.Success)
        {
            // Not a valid Azure resource ID, return truncated original
            return resourceId.Length <= maxLength
                ? resourceId
                : resourceId.Substring(0, maxLength) + "...";
        }

        var resourceType = match.Groups["resourceType"].Value;
        // Keeps the whole nested remainder, unlike GetResourceName, so a database ID gives
        // "servers/srv1/databases/Orders".
        var resourceName = match.Groups["resourceName"].Value;

        var shortId = $"{resourceType}/{resourceName}";

        return shortId.Length <= maxLength
            ? shortId
            : shortId.Substring(0, maxLength) + "...";
    }

    /// <summary>
    /// Checks if the resource ID belongs to a specific subscription.
    /// </summary>
    /// <param name="resourceId">The Azure resource ID.</param>
    /// <param name="subscriptionId">The subscription ID to check.</param>
    /// <returns>True if the resource belongs to the subscription, false otherwise.</returns>
    public static bool BelongsToSubscription(this string resourceId, string subscriptionId)
    {
        if (string.IsNullOrWhiteSpace(resourceId) || string.IsNullOrWhiteSpace(subscriptionId))
        {
            return false;
        }

        // Read with the start-anchored pattern, so subscription and resource group IDs can match
        // too. The comparison ignores case.
        var resourceSubscriptionId = resourceId.GetSubscriptionId();
        return string.Equals(resourceSubscriptionId, subscriptionId, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Checks if the resource ID belongs to a specific resource group.
    /// </summary>
    /// <param name="resourceId">The Azure resource ID.</param>
    /// <param name="resourceGroupName">The resource group name to check.</param>
    /// <returns>True if the resource belongs to the resource group, false otherwise.</returns>
    public static bool BelongsToResourceGroup(this string resourceId, string resourceGroupName)
    {
        if (string.IsNullOrWhiteSpace(resourceId) || string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return false;
        }

        // Null for IDs without a resource group, which never equals the non-blank name.
        var resourceGroup = resourceId.GetResourceGroupName();
        return string.Equals(resourceGroup, resourceGroupName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Converts an Azure resource ID to an Azure portal URL.
    /// </summary>
    /// <param name="resourceId">The Azure resource ID.</param>
    /// <returns>The Azure portal URL for the resource.</returns>
    /// <example>
    /// string portalUrl = resourceId.GetAzurePortalUrl();
    /// // Returns: "https://portal.azure.com/#@/resource{resourceId}"
    /// </example>
    public static string? GetAzurePortalUrl(this string resourceId)
    {
        if (string.IsNullOrWhiteSpace(resourceId))
        {
            return null;
        }

        // Subscription and resource group IDs get no link; only resource-level IDs do.
        if (!resourceId.IsValidAzureResourceId())
        {
            return null;
        }

        var encodedId = Uri.EscapeDataString(resourceId);
        return $"https://portal.azure.com/#@/resource{resourceId}";
    }

    /// <summary>
    /// Splits resource tags into an array of objects with Key and Value properties.
    /// </summary>
    /// <param name="tags">The tags dictionary to format.</param>
    /// <returns>An array of anonymous objects containing Key and Value properties.</returns>
    /// <example>
    /// var tags = resource.Data.Tags.GetFormattedTags();
    /// </example>
    public static object[] GetFormattedTags(this IDictionary<string, string> tags)
    {
        // Null or empty input gives an empty array, never null.
        if (tags == null || tags.Count == 0)
        {
            return [];
        }

        // Order follows the dictionary's enumeration. Callers can read Key and Value only through
        // reflection or a serializer, since the element type is anonymous.
        return [.. tags.Select(t => new { Key = t.Key, Value = t.Value })];
    }
}
