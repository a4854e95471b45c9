/*
 * Runs at send time in the HttpClient pipeline. It first strips the configuration-time marker
 * header. If the request carries a relay connection string in its options, it signs fresh Relay
 * headers, allowing the built-in host suffixes plus any extras from a system parameter, and then
 * forwards the request to the inner handler. Requests without that option go through unchanged
 * apart from losing the marker. The extra-suffix setting is looked up on every relay send.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using SystemParameters = Gallerel.Libraries.Model.Config.SystemParameters;
using System.Net.Http.Headers;

namespace Gallerel.Libraries.AspNetCore.Api;
/// <summary>
/// Outbound delegating handler that adds the two Relay auth headers — the freshly signed
/// ServiceBusAuthorization and the customer's ApiKey from the relay connection string — at send time,
/// so downstream callers get them transparently and the token is never sent stale.
/// </summary>
/// <remarks>
/// The token is targeted at the account's Relay hub (see
/// <see cref="RelayRequestHeaders.CreateAsync(string, IEnumerable{string})"/>).
/// A request without a relay connection string (default mode) passes through unchanged.
/// </remarks>
public sealed class RelayRequestHeadersHandler(SystemParameterManager systemParameters, ILogger<RelayRequestHeadersHandler> logger) : DelegatingHandler
{
    /// <inheritdoc />
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The marker header only serves RequireHandler and is not sent on the wire.
        request.Headers.Remove(RelayRequestOptions.HandlerMarkerHeader);

        // Presence of the per-request option decides: a request carrying a relay connection string is
        // relay mode, so its auth headers are applied here; any other request passes through unchanged.
        if (request.Options.TryGetValue(RelayRequestOptions.ConnectionString, out var relayConnectionString))
        {
            // An unparsable connection string makes CreateAsync throw InvalidOperationException,
            // which leaves SendAsync before anything reaches the network.
            var headers = await RelayRequestHeaders.CreateAsync(relayConnectionString, extraHostSuffixes: ReadExtraHostSuffixes());
            headers.ApplyTo(request.Headers);
        }

        return await base.SendAsync(request, cancellationToken);
    }

    /// <summary>
    /// Reads the additive allow-list addition. A bad stored value is fail-closed: treated as empty
    /// (the built-ins still apply) with a logged warning naming the Setting.
    /// </summary>
    private IReadOnlyList<string> ReadExtraHostSuffixes()
    {
        // Returns null when the setting has never been stored.
        var parameter = systemParameters.GetByKey(SystemParameterKeys.ServiceBusRelayHostSuffixes);

        // With no setting, only the built-in suffixes apply.
        if (parameter is null)
            return [];

        try
        {
            // Only ArgumentException from Parse is caught; any other exception type propagates out
            // of SendAsync.
            return SystemParameters.ServiceBusRelayHostSuffixes.Parse(parameter.Value);
        }
        catch (ArgumentException exception)
        {
            // The log records the key name and the parser's message but not the stored value. The
            // empty list then leaves only the built-ins in force.
            logger.LogWarning("System Parameter {Key} has an invalid value and is treated as []: {Reason}", nameof(SystemParameterKeys.ServiceBusRelayHostSuffixes), exception.Message);
            return [];
        }
    }
}
