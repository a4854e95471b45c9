namespace Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Represents the result of retrieving function keys.
/// </summary>
public class FunctionKeysResult
{
    /// <summary>
    /// Gets or sets whether the operation was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets or sets the function name.
    /// </summary>
    public required string FunctionName { get; set; }

    /// <summary>
    /// Gets or sets the function app name.
    /// </summary>
    public required string FunctionAppName { get; set; }

    /// <summary>
    /// Gets or sets the list of function keys.
    /// </summary>
    public List<FunctionKeyInfo> Keys { get; set; } = [];

    /// <summary>
    /// Gets or sets the error message if the operation failed.
    /// </summary>
    public string? ErrorMessage { get; set; }
}

/// <summary>
/// Represents a single function key.
/// </summary>
public class FunctionKeyInfo
{
    /// <summary>
    /// Gets or sets the index (position) of the key.
    /// </summary>
    public int Index { get; set; }

    /// <summary>
    /// Gets or sets the name of the key.
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the value of the key.
    /// </summary>
    public required string Value { get; set; }

    /// <summary>
    /// Gets or sets the key type (Admin, Anonymous, Function, SystemKey).
    /// </summary>
    public string? KeyType { get; set; }

    /// <summary>
    /// Gets or sets whether this is the default key.
    /// </summary>
    public bool IsDefault { get; set; }
}
