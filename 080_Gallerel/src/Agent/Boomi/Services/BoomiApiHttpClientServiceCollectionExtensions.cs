using Microsoft.Extensions.DependencyInjection;

using Gallerel.Agent.Boomi.Settings;

namespace Gallerel.Agent.Boomi.Services;

/// <summary>
/// Registers the Boomi HTTP client with a fixed timeout and without any resilience handlers.
/// </summary>
public static class BoomiApiHttpClientServiceCollectionExtensions
{
    public static IHttpClientBuilder AddBoomiApiHttpClient(this IServiceCollection services)
    {
        // Consumers must request this exact client name.
        var builder = services.AddHttpClient("BoomiApi", client =>
        {
            client.Timeout = BoomiHttpClientDefaults.BoomiApiTimeout;
        });

        // Removes handlers added via ConfigureHttpClientDefaults, leaving only Timeout to bound
        // requests.
        return builder.RemoveAllResilienceHandlers();
    }
}
