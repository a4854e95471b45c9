using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Gallerel.Libraries.SecretManagement;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Creates HTTP clients used by FlowSearch Web API calls.
/// </summary>
public interface ILogApiClientFactory
{
    /// <summary>
    /// Creates an HTTP client configured from the supplied view settings.
    /// </summary>
    /// <param name="view">The configured view settings.</param>
    /// <param name="additionalUri">Optional URI segment appended to the base URI.</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>A configured HTTP client.</returns>
    Task<HttpClient> CreateClientAsync(IBaseView view, string additionalUri = null, CancellationToken cancellationToken = default);
}
