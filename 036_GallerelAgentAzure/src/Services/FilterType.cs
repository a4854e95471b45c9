namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Specifies the kind of filter applied to resources.
/// </summary>
public enum FilterType
{
    /// <summary>
    /// Filter by name.
    /// </summary>
    Name = 0,

    /// <summary>
    /// Filter by type.
    /// </summary>
    Type = 1,

    /// <summary>
    /// Filter by tag.
    /// </summary>
    Tag = 2,

    /// <summary>
    /// Unknown filter.
    /// </summary>
    Unknown = 3,
}
