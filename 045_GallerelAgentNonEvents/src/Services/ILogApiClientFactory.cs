using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Produces the HttpClient for a Log API call under the authentication mode configured on the view.
///
/// <para>Selecting the mode chooses which identity the Log API sees as reading the Log View; the
/// agent's own service account is used only when it is the mode in use.</para>
/// </summary>
public interface ILogApiClientFactory
{
    /// <summary>
    /// Returns the client for one fetch.
    /// </summary>
    /// <param name="additionalUri">
    /// A further URI the same client serves requests for. Under Windows Impersonation the credential is
    /// offered for this URI as well as for the view's own.
    /// </param>
    /// <exception cref="FlowSearchRequestException">
    /// The view selects a mode whose credentials are incomplete, so no request is issued at all.
    /// </exception>
    Task<HttpClient> CreateClientAsync(IBaseView view, string? additionalUri = null, CancellationToken cancellationToken = default);
}
