namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Represents a IAutoFieldRemoteConfigJson
/// </summary>
public interface IRemoteConfigJsonService
{
    /// <summary>
    /// Gets the remote config JSON as a string.
    /// </summary>
    /// <returns></returns>
    string GetSchema();
}
