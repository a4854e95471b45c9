namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// UnionTypeBase is a base class for union types.
/// </summary>
/// <typeparam name="SOURCETYPE"></typeparam>
public class UnionTypeBase<SOURCETYPE>
    where SOURCETYPE: System.Enum
{
    /// <summary>
    /// Gets or sets the <see cref="SOURCETYPE"/> for the operation.
    /// </summary>
    public SOURCETYPE Type { get; set; }

    /// <summary>
    /// Gets or sets the configuration identifier.
    /// </summary>
    public System.Guid SourceConfigId { get; set; }

    /// <summary>
    /// Gets or sets the size.
    /// </summary>
    public long Size { get; set; }
}
