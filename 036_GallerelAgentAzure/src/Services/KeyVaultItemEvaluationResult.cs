using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Structured evaluation result for an Azure Key Vault item (secret or certificate).
/// Pure domain object — no dependency on Gallerel WebApis models.
/// </summary>
public class KeyVaultItemEvaluationResult
{
    /// <summary>
    /// The computed status code.
    /// 0 = OK, 1 = Warning, 2 = Error.
    /// </summary>
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Short singular explanation of the evaluation result. E.g. "Secret 'mySecret' expires in 15 days".
    /// </summary>
    public string StatusReason { get; set; } = string.Empty;

    /// <summary>The name of the Key Vault item (secret or certificate).</summary>
    public string ItemName { get; set; }

    /// <summary>Whether this item is a secret or certificate.</summary>
    public string ItemType { get; set; }

    /// <summary>The expiration date of the item, if set.</summary>
    public DateTimeOffset? ExpirationDate { get; set; }

    /// <summary>Days until expiry at evaluation time. Negative values mean the item has expired. Null when no expiry is set.</summary>
    public int? DaysUntilExpiry { get; set; }

    /// <summary>True if the item has already expired.</summary>
    public bool IsExpired { get; set; }

    /// <summary>True when the expiry threshold for the status level was breached.</summary>
    public bool ExpiryThresholdTriggered { get; set; }

    /// <summary>True when no expiry date is set on the item (captures infinite-TTL items).</summary>
    public bool NoExpirySet { get; set; }

    // -----------------------------------------------------------------------
    // Factory methods — keep evaluation code concise at the call site.
    // -----------------------------------------------------------------------

    public static KeyVaultItemEvaluationResult Ok(string itemName, string itemType, DateTimeOffset? expirationDate, int? daysUntilExpiry, bool noExpirySet = false) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.OK,
            StatusReason = noExpirySet ? $"{itemType} has no expiry set" : $"{itemType} evaluation passed",
            ItemName = itemName,
            ItemType = itemType,
            ExpirationDate = expirationDate,
            DaysUntilExpiry = daysUntilExpiry,
            IsExpired = false,
            ExpiryThresholdTriggered = false,
            NoExpirySet = noExpirySet
        };

    /// <summary>
    /// Returns a WARNING result with the supplied reason and expiry data. IsExpired and NoExpirySet
    /// are always false here, so an item that has expired or has no expiry date cannot be reported
    /// through this method. Only Ok sets NoExpirySet. The reason text is stored as given and never
    /// built from itemType.
    /// </summary>
    public static KeyVaultItemEvaluationResult Warning(string reason, string itemName, string itemType, DateTimeOffset? expirationDate, int? daysUntilExpiry, bool expiryThresholdTriggered = false) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.WARNING,
            StatusReason = reason,
            ItemName = itemName,
            ItemType = itemType,
            ExpirationDate = expirationDate,
            DaysUntilExpiry = daysUntilExpiry,
            IsExpired = false,
            ExpiryThresholdTriggered = expiryThresholdTriggered,
            NoExpirySet = false
        };

    /// <summary>
    /// Returns an ERROR result with the supplied reason and expiry data. IsExpired comes only from
    /// the isExpired argument and is never derived from daysUntilExpiry. A call with
    /// daysUntilExpiry = -3 still yields IsExpired = false unless isExpired: true is also passed.
    /// NoExpirySet is always false.
    /// </summary>
    public static KeyVaultItemEvaluationResult Error(string reason, string itemName, string itemType, DateTimeOffset? expirationDate, int? daysUntilExpiry, bool isExpired = false, bool expiryThresholdTriggered = false) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.ERROR,
            StatusReason = reason,
            ItemName = itemName,
            ItemType = itemType,
            ExpirationDate = expirationDate,
            DaysUntilExpiry = daysUntilExpiry,
            IsExpired = isExpired,
            ExpiryThresholdTriggered = expiryThresholdTriggered,
            NoExpirySet = false
        };
}
