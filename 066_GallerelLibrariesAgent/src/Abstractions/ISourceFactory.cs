using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Represents a ISourceFactory
/// </summary>
public interface ISourceFactory
{
    /// <summary>
    /// Creates this instance.
    /// </summary>
    /// <returns></returns>
    Task<SourceDto> CreateAsync();
}
