namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// The list of filter options for <see cref="CustomMetaDataType"/>.
/// </summary>
public enum CustomMetaDataFilterOptions
{
    /// <summary>
    /// Nothing is applied.
    /// </summary>
    None = 0x0,

    /// <summary>
    /// Invert filter.
    /// </summary>
    Invert = 0x1,

    /// <summary>
    /// Exists filter.
    /// </summary>
    Exists = 0x2,

    /// <summary>
    /// Exact filter.
    /// </summary>
    Exact = 0x4,
    NotInUse = 8
}
