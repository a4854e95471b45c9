namespace Gallerel.Agent.AzureLogicApps.Services.Abstraction;

/// <summary>
/// Represents Published Service
/// </summary>
public interface IRemoteConfigJsonService
{
    /// <summary>
    /// Gets Json Schema for RemoteConfiguration
    /// </summary>
    /// <returns>Json Schema</returns>
    string GetSchema();
}
