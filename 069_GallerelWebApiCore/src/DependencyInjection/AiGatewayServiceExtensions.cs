/*
 * Adds the AI gateway services to a host builder's container and returns the same builder, so
 * calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Gallerel.WebAPICore.Services.AiGateway;
using Gallerel.WebClientCore.Services.Mcp;

namespace Gallerel.WebAPICore.DependencyInjection;

/// <summary>
/// WebApiCore registration of the AI Gateway services:
/// ChatClientFactory, ModelHealthProbe and the scoped AiGatewaySettings,
/// together with the named HTTP clients they use.
/// </summary>
public static class AiGatewayServiceExtensions {
  public static IHostApplicationBuilder AddAiGatewayServices(
    this IHostApplicationBuilder builder) {
    ArgumentNullException.ThrowIfNull(builder);

    // Factory — singleton.
    builder.Services.AddSingleton<ChatClientFactory>();

    // Named HttpClient with ProviderStreamCancellationHandler.
    builder.Services.AddTransient<ProviderStreamCancellationHandler>();
    // The handler must be registered as transient, since the client factory resolves a new
    // instance for each handler chain it builds.
    builder.Services.AddHttpClient("OllamaClient")
      .AddHttpMessageHandler<ProviderStreamCancellationHandler>();

    // No HttpClient timeout and no resilience handlers: the probe makes one attempt with no time
    // limit, so any bound must come from the caller's cancellation token.
    builder.Services.AddHttpClient("ModelHealthProbeClient")
      .ConfigureHttpClient(client => client.Timeout = System.Threading.Timeout.InfiniteTimeSpan)
      .ConfigurePrimaryHttpMessageHandler(() => new System.Net.Http.SocketsHttpHandler {
        // Do not follow redirects or keep cookies in the probe client.
        AllowAutoRedirect = false,
        UseCookies = false
      })
      .RemoveAllResilienceHandlers();

    builder.Services.AddSingleton<ModelHealthProbe>();

    // AiGatewaySettings: Scoped.
    builder.Services.AddScoped<AiGatewaySettings>();

    return builder;
  }
}
