namespace Gallerel.Agent.Azure.Models.Functions;

/// <summary>
/// Represents an indexed function key for sensor naming.
/// </summary>
/// <remarks>
/// <para>
/// This model is used for sensor discovery, where each function key becomes a discoverable sensor.
/// The index ensures unique sensor IDs when multiple keys have similar names.
/// </para>
/// </remarks>
public class IndexedFunctionKey
{
    /// <summary>
    /// Gets or sets the index number for sensor naming.
    /// </summary>
    /// <remarks>
    /// Zero-based index used to create unique sensor IDs when key names are duplicated.
    /// </remarks>
    public int Index { get; set; }

    /// <summary>
    /// Gets or sets the key name.
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the key value.
    /// </summary>
    public required string Value { get; set; }

    /// <summary>
    /// Gets or sets the function name (null for host-level keys).
    /// </summary>
    public string? FunctionName { get; set; }

    /// <summary>
    /// Gets or sets the Function App name.
    /// </summary>
    public string? FunctionAppName { get; set; }

    /// <summary>
    /// Gets or sets the key type.
    /// </summary>
    /// <remarks>
    /// Valid values: function, host, master, system.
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
    /// Gets or sets the expiration timestamp.
    /// </summary>
    public DateTimeOffset? ExpiresOn { get; set; }

    /// <summary>
    /// Gets or sets whether this key is currently active (exists in Azure and not deleted).
    /// </summary>
    public bool IsActive { get; set; } = true;
}
