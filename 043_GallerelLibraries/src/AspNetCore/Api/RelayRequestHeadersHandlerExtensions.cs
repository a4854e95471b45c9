/*
 * Attaches the relay header handler to an HttpClient registration and tags that client's default
 * headers with a marker, so RequireHandler can later confirm the wiring.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Gallerel.Libraries.AspNetCore.Api;
/// <summary>
/// Registration helper that wires <see cref="RelayRequestHeadersHandler"/> in via
/// <c>AddHttpMessageHandler</c>, so the two Relay auth headers are applied automatically.
/// </summary>
public static class RelayRequestHeadersHandlerExtensions
{
    /// <summary>
    /// Registers <see cref="RelayRequestHeadersHandler"/> and adds it as an outbound message handler.
    /// It is a no-op for requests without a relay connection string, so it is always safe to add.
    /// </summary>
    /// <param name="builder">The HttpClient builder to attach the handler to (e.g. from <c>AddHttpClient</c>).</param>
    public static IHttpClientBuilder AddRelayRequestHeadersHandler(this IHttpClientBuilder builder)
    {
        // TryAdd keeps repeated calls from registering the handler twice; the HttpClient factory
        // expects handlers to be transient.
        builder.Services.TryAddTransient<RelayRequestHeadersHandler>();

        // Each client the factory builds gets the marker value "1" in its default headers, and
        // TryAddWithoutValidation skips format checks. The handler strips the marker from every
        // request, so it is never sent.
        return builder
            .AddHttpMessageHandler<RelayRequestHeadersHandler>()
            .ConfigureHttpClient(client => client.DefaultRequestHeaders.TryAddWithoutValidation(RelayRequestOptions.HandlerMarkerHeader, "1"));
    }
}
