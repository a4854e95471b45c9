/*
 * Holds the names shared by relay clients and the handler. One is a per-request option key
 * carrying the connection string, which clients set on each HttpRequestMessage and the handler
 * reads at send time. The other is a marker header that shows a client was built with the handler,
 * checked by RequireHandler.
 */
namespace Gallerel.Libraries.AspNetCore.Api;
/// <summary>
/// The per-request options a Gallerel relay client sets to produce its two Relay auth headers.
/// </summary>
/// <remarks>
/// The options are per-request because each relay client (e.g. CoreParameter per SystemName /
/// ProxyUrl) carries its own connection string. <see cref="RelayRequestHeadersHandler"/> reads these per-request
/// options and adds the two relay headers at send time.
/// </remarks>
public static class RelayRequestOptions
{
    /// <summary>Marks traffic through <see cref="RelayRequestHeadersHandler"/> at configuration time
    /// (instance-lifetime), so <see cref="RequireHandler"/> can fail loudly when the handler is missing.</summary>
    public const string HandlerMarkerHeader = "X-Gallerel-Relay-Handler";

    /// <summary>The relay connection string, carried per request.</summary>
    public static readonly HttpRequestOptionsKey<string> ConnectionString = new("Gallerel.Relay.ConnectionString");

    /// <summary>
    /// Throws if the named client has not been configured with <see cref="RelayRequestHeadersHandlerExtensions.AddRelayRequestHeadersHandler"/>.
    /// Relay-mode adapters call this in their constructor, so missing-handler bugs surface at startup.
    /// </summary>
    public static void RequireHandler(HttpClient client, string clientName)
    {
        // This checks the client's DefaultRequestHeaders, not any single request, so it reflects
        // how the factory configured the client. A client built without
        // AddRelayRequestHeadersHandler, such as one created with new HttpClient(), lacks the
        // marker.
        if (!client.DefaultRequestHeaders.Contains(HandlerMarkerHeader))
        {
            // The message names both the client and the registration method to call.
            throw new InvalidOperationException(
                $"A relay request needs {nameof(RelayRequestHeadersHandler)} on HttpClient '{clientName}'; register it with {nameof(RelayRequestHeadersHandlerExtensions.AddRelayRequestHeadersHandler)}().");
        }
    }
}
