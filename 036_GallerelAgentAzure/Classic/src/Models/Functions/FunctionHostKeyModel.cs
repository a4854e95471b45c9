namespace Gallerel.Agent.Azure.Models.Functions;

/// <summary>
/// Represents a host key in an Azure Function App.
/// </summary>
/// <remarks>
/// <para>
/// Host keys are used to secure HTTP triggers. Function apps have:
/// - Master key (_master) - Admin access to all functions
/// - Host keys - Custom keys with configurable names
/// - System keys - Special keys for specific operations
/// </para>
/// <para>
/// Keys are sensitive information and should be monitored for rotation and expiration.
/// </para>
/// </remarks>
public class FunctionHostKeyModel
{
    /// <summary>
    /// Gets or sets the key name/identifier.
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the key value.
    /// </summary>
    public required string Value { get; set; }

    /// <summary>
    /// Gets or sets the name of the Function App that owns this key.
    /// </summary>
    public required string FunctionAppName { get; set; }

    /// <summary>
    /// Gets or sets the Azure resource group name.
    /// </summary>
    public string? ResourceGroupName { get; set; }

    /// <summary>
    /// Gets or sets the Azure subscription ID.
    /// </summary>
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets the key type.
    /// </summary>
    /// <remarks>
    /// Valid values: host, master, system.
    /// </remarks>
    public string? KeyType { get; set; }

    /// <summary>
    /// Gets or sets whether this is the default key.
    /// </summary>
    public bool IsDefault { get; set; }

    /// <summary>
    /// Gets or sets when the key was created.
    /// </summary>
    public DateTimeOffset? CreatedOn { get; set; }

    /// <summary>
    /// Gets or sets when the key was last updated.
    /// </summary>
    public DateTimeOffset? UpdatedOn { get; set; }

    /// <summary>
    /// Gets or sets the expiration timestamp.
    /// </summary>
    /// <remarks>
    /// Keys may have expiration dates for time-limited access.
    /// </remarks>
    public DateTimeOffset? ExpiresOn { get; set; }

    /// <summary>
    /// Gets or sets the key scope (e.g., function-level, app-level).
    /// </summary>
    public string? Scope { get; set; }

    /// <summary>
    /// Gets whether this key is a master key.
    /// </summary>
    public bool IsMasterKey => string.Equals(KeyType, "master", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(Name, "_master", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this key is a host key.
    /// </summary>
    public bool IsHostKey => string.Equals(KeyType, "host", StringComparison.OrdinalIgnoreCase) ||
                              (!IsMasterKey && !IsSystemKey);

    /// <summary>
    /// Gets whether this key is a system key.
    /// </summary>
    public bool IsSystemKey => string.Equals(KeyType, "system", StringComparison.OrdinalIgnoreCase) ||
                                (Name?.StartsWith("_", StringComparison.Ordinal) == true && !IsMasterKey);

    /// <summary>
    /// Gets whether this key is expired.
    /// </summary>
    public bool IsExpired => ExpiresOn.HasValue && ExpiresOn.Value < DateTimeOffset.UtcNow;

    /// <summary>
    /// Gets whether this key is currently valid (not expired and active).
    /// </summary>
    public bool IsValid => IsActive && !IsExpired;

    /// <summary>
    /// Gets the number of days until the key expires (if expiration is set).
    /// </summary>
    public int? DaysUntilExpiration => ExpiresOn.HasValue
        ? (int)(ExpiresOn.Value - DateTimeOffset.UtcNow).TotalDays
        : null;

    /// <summary>
    /// Gets whether this key will expire soon (within the specified days).
    /// </summary>
    /// <param name="daysThreshold">Number of days to consider as "soon".</param>
    /// <returns>True if key expires within the threshold.</returns>
    public bool IsExpiringSoon(int daysThreshold = 30)
    {
        // The window is half-open: a key whose expiry is exactly now plus the threshold is not
        // counted, and an already expired key never is. With the default of 30, a key expiring in
        // 29.9 days qualifies while one expiring in exactly 30 days does not. A zero or negative
        // threshold always yields false, because the upper bound then falls at or before now.
        return ExpiresOn.HasValue && !IsExpired && ExpiresOn.Value < DateTimeOffset.UtcNow.AddDays(daysThreshold);
    }

    /// <summary>
    /// Gets the age of the key (time since creation).
    /// </summary>
    public TimeSpan? KeyAge => CreatedOn.HasValue
        ? DateTimeOffset.UtcNow - CreatedOn.Value
        : null;

    /// <summary>
    /// Determines whether this key value appears to be masked (e.g., contains *** or is otherwise hidden).
    /// </summary>
    public bool IsMasked
    {
        // The result is a heuristic on the stored string only. An empty or whitespace value is
        // reported as not masked, so callers that need to tell a missing key from a hidden one
        // must check Value themselves.
        get
        {
            // This check runs first so the length test below cannot flag an empty value as masked.
            if (string.IsNullOrWhiteSpace(Value))
                return false;

            // Common masking patterns
            return Value.Contains("***", StringComparison.Ordinal) ||
                   Value.Length < 10; // Very short keys are likely masked
        }
    }

    /// <summary>
    /// Gets a masked representation of the key value for display purposes.
    /// </summary>
    /// <remarks>
    /// Shows first 4 characters and masks the rest.
    /// </remarks>
    public string MaskedValue
    {
        // Values shorter than 8 characters, or blank, get a fixed mask so that a short key is
        // never partly revealed. Longer values keep their first four characters followed by a
        // fixed-length tail, so the output length never reveals the real key length. For example,
        // a 40-character key and a 9-character key both display as four characters plus 24
        // asterisks.
        get
        {
            if (string.IsNullOrWhiteSpace(Value) || Value.Length < 8)
                return "********";

            // The range 0..4 is safe here because the guard above ensures at least 8 characters.
            return Value[0..4] + "************************";
        }
    }

    /// <summary>
    /// Gets or sets whether this key is currently active.
    /// </summary>
    /// <remarks>
    /// Default is true. Set to false if the key has been disabled or detected as inactive.
    /// This helps identify keys that exist but aren't actively used.
    /// </remarks>
    public bool IsActive { get; set; } = true;
}
