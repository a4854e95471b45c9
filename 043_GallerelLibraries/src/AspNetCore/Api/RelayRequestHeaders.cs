/*
 * Builds the two headers an outbound Relay request carries: a Service Bus shared-access token
 * signed from the relay connection string, and that string's API key. CreateAsync parses the
 * connection string, allowing any extra host suffixes given, and signs a one-hour token for the
 * parsed audience URI. It returns an immutable record, and ApplyTo then writes both values onto a
 * request's headers, replacing any earlier ones. Nothing is cached, so each CreateAsync call signs
 * a new token.
 */
using Microsoft.Azure.Relay;
using System.Net.Http.Headers;

namespace Gallerel.Libraries.AspNetCore.Api;
/// <summary>
/// The two outbound headers an Azure Relay request requires: the freshly signed
/// ServiceBusAuthorization token and the customer's shared API key.
/// </summary>
/// <param name="ServiceBusAuthorization">A short-lived Service Bus SAS token targeting the cluster's Relay hub,
/// signed during this request and never persisted.</param>
/// <param name="ApiKey">The customer's shared API key, passed through from the relay connection string.</param>
/// <remarks>All call sites to the on-premise installation must send exactly these two headers.</remarks>
public sealed record RelayRequestHeaders(string ServiceBusAuthorization, string ApiKey)
{
    // Short validity keeps the attack window short; re-signing per request costs nothing.
    private static readonly TimeSpan TokenValidity = TimeSpan.FromHours(1);

    /// <summary>
    /// Signs a Service Bus shared-access token and builds the two headers for one Relay request,
    /// using the cluster-fixed built-in host suffix allow-list.
    /// </summary>
    /// <param name="relayConnectionString">The same relay connection string consumed by relay mode
    /// (Endpoint, SharedAccessKeyName, SharedAccessKey, ApiKey); the token is targeted at its Endpoint.</param>
    public static Task<RelayRequestHeaders> CreateAsync(string relayConnectionString)
        => CreateAsync(relayConnectionString, extraHostSuffixes: null);

    /// <summary>
    /// Signs a Service Bus shared-access token and builds the two headers for one Relay request.
    /// </summary>
    /// <param name="relayConnectionString">The same relay connection string consumed by relay mode
    /// (Endpoint, SharedAccessKeyName, SharedAccessKey, ApiKey); the token is targeted at its Endpoint.</param>
    /// <param name="extraHostSuffixes">The effective allow-list: the built-ins plus the System Parameter additions.
    /// Null when the connection-scoped path is bypassed.</param>
    public static async Task<RelayRequestHeaders> CreateAsync(string relayConnectionString, IEnumerable<string>? extraHostSuffixes)
    {
        // RelayConnectionParameters.TryExtractRelayConnectionParameters hard-codes TLD *.windows.net,
        // so products parse Gallerel's own connection string.
        var validationErrors = string.Empty;
        // Starts null and is filled through the ref argument; the null-forgiving access below
        // holds only because a false return throws first.
        RelayConnectionParameters? parameters = null;

        // A false return throws with the parser's collected validation messages, so a malformed or
        // disallowed connection string stops the caller before any header is built.
        if (!RelayConnectionString.TryExtractRelayConnectionParameters(relayConnectionString, ref parameters, ref validationErrors, extraHostSuffixes: extraHostSuffixes))
            throw new InvalidOperationException(validationErrors);

        // The provider signs with the key name and key from the connection string; only the
        // resulting signature travels in the header, never the key.
        var provider = TokenProvider.CreateSharedAccessSignatureTokenProvider(parameters!.SharedAccessKeyName, parameters.SharedAccessKey);
        // The token's audience is the absolute URI of the parsed endpoint, and it expires one hour
        // after signing.
        var token = await provider.GetTokenAsync(parameters.AudienceUri.AbsoluteUri, TokenValidity);

        return new RelayRequestHeaders(token.TokenString, parameters.ApiKey);
    }

    /// <summary>
    /// Sets <see cref="ServiceBusAuthorization"/> and <see cref="ApiKey"/> on the given request headers.
    /// </summary>
    public void ApplyTo(HttpRequestHeaders headers)
    {
        // The headers are removed before they are added because Add appends rather than replaces;
        // without the removals, a request sent through the handler twice would carry two values
        // for each header.
        headers.Remove("ServiceBusAuthorization");
        headers.Remove("X-ApiKey");
        headers.Add("ServiceBusAuthorization", ServiceBusAuthorization);
        headers.Add("X-ApiKey", ApiKey);
    }
}
