namespace Gallerel.Libraries.SecretManagement.Abstractions;

/// <summary>
/// Gives the access token a service sends to the Web API, or null when calls go out anonymously.
/// </summary>
public interface IApiAccessTokenProvider
{
    ValueTask<string?> GetAccessTokenAsync(CancellationToken cancellationToken = default);
}
