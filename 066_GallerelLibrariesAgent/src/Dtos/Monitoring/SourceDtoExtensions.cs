namespace Gallerel.Libraries.Agent.Dtos.Monitoring;

/// <summary>
/// Specifies optional extensions for a source DTO, allowing additional capabilities to be enabled or
/// described.
/// </summary>
[Flags]
public enum SourceDtoExtensions
{
    /// <summary>
    /// None extensions
    /// </summary>
    None = 0,

    /// <summary>
    /// Indicates whether metrics are supported.
    /// </summary>
    Metrics = 1 << 0,

    /// <summary>
    /// Indicates whether controls are supported for metrics.
    /// </summary>
    DynamicValues = 1 << 1
}
