namespace Gallerel.Libraries.AspNetCore.Extensions;

using Gallerel.Libraries.AspNetCore.Services;
using Gallerel.Libraries.SecretManagement.Abstractions;

using Microsoft.Extensions.DependencyInjection.Extensions;

/// <summary>
/// Registers the built-in identity provider access token provider.
/// </summary>
public static class ApiAccessTokenExtensions
{
    /// <summary>
    /// Registers <see cref="ClientCredentialsAccessTokenProvider"/> as the Web API access token
    /// provider, unless one is registered already.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The service collection, for chaining.</returns>
    public static IServiceCollection AddClientCredentialsAccessTokenProvider(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        return AddProvider(services, null);
    }

    /// <summary>
    /// Like <see cref="AddClientCredentialsAccessTokenProvider(IServiceCollection)"/>, using the given
    /// <see cref="HttpClient"/> for discovery and token requests.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="httpClient">The HTTP client for discovery and token requests.</param>
    /// <returns>The service collection, for chaining.</returns>
    public static IServiceCollection AddClientCredentialsAccessTokenProvider(this IServiceCollection services, HttpClient httpClient)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(httpClient);

        return AddProvider(services, httpClient);
    }

    private static IServiceCollection AddProvider(IServiceCollection services, HttpClient? httpClient)
    {
        // TryAdd keeps a provider registered earlier, so a host can replace this one by
        // registering first; a second call here changes nothing, including its HTTP client.
        services.TryAddSingleton<IApiAccessTokenProvider>(serviceProvider =>
            new ClientCredentialsAccessTokenProvider(
                serviceProvider.GetRequiredService<IConfiguration>(),
                serviceProvider.GetRequiredService<ILogger<ClientCredentialsAccessTokenProvider>>(),
                httpClient));

        return services;
    }
}
