using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.FileFolder.Abstractions.Logging;

/// <summary>
/// A logger whose rendered messages pass through LogSanitizer (see SanitizedLogger).
/// </summary>
public interface ISanitizedLogger<out T> : ILogger<T>
{
}
