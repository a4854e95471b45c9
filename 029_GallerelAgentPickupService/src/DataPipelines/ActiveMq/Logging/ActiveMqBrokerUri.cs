using System.Linq;

namespace Gallerel.Agent.PickupService.DataPipelines.ActiveMq.Logging;

/// <summary>
/// Adds a default TCP receive buffer size to ActiveMQ broker URIs, both for
/// plain tcp/ssl addresses and for failover groups made only of such addresses.
/// </summary>
public static class ActiveMqBrokerUri
{
    public const int DefaultReceiveBufferSize = 65536;

    private const string ReceiveBufferOption = "transport.receiveBufferSize";
    private const string ActiveMqPrefix = "activemq:";
    private const string FailoverPrefix = "failover:";

    /// <summary>
    /// Returns the connection string unchanged if it already sets a receive
    /// buffer, uses a shape this method does not rewrite, or is not set at all.
    /// A caller's explicit receiveBufferSize always wins.
    /// </summary>
    public static string WithReceiveBufferDefault(string connectionString)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
            return connectionString;

        // This is a substring match anywhere in the string, so a receiveBufferSize inside one
        // nested broker's query also leaves the whole string untouched.
        if (connectionString.Contains("receiveBufferSize", System.StringComparison.OrdinalIgnoreCase))
            return connectionString;

        var uri = connectionString.Trim();
        var address = uri;

        if (address.StartsWith(ActiveMqPrefix, System.StringComparison.OrdinalIgnoreCase))
            address = address[ActiveMqPrefix.Length..];

        if (IsTcpAddress(address))
            return Append(uri, queryFrom: 0, ReceiveBufferOption);

        if (!address.StartsWith(FailoverPrefix, System.StringComparison.OrdinalIgnoreCase))
            return connectionString;

        var nested = address[FailoverPrefix.Length..];
        var groupStart = nested.IndexOf('(');

        // failover:tcp://host:61616 — the one-argument form.
        if (groupStart < 0)
        {
            if (!IsTcpAddress(nested) || nested.Contains(','))
                return connectionString;

            return Append(uri, queryFrom: 0, ReceiveBufferOption);
        }

        var groupEnd = nested.LastIndexOf(')');

        if (groupEnd < groupStart || nested[..groupStart].Trim('/').Length > 0)
            return connectionString;

        // Every broker inside the group must be a tcp/ssl address; the option is
        // then appended after the group with the nested. prefix.
        var brokers = nested[(groupStart + 1)..groupEnd];

        if (!brokers.Split(',').All(broker => IsTcpAddress(broker.Trim())))
            return connectionString;

        return Append(uri, uri.LastIndexOf(')') + 1, "nested." + ReceiveBufferOption);
    }

    private static bool IsTcpAddress(string address) =>
        address.StartsWith("tcp://", System.StringComparison.OrdinalIgnoreCase) ||
        address.StartsWith("ssl://", System.StringComparison.OrdinalIgnoreCase);

    private static string Append(string connectionString, int queryFrom, string option)
    {
        var separator = connectionString.IndexOf('?', queryFrom) < 0 ? '?' : '&';
        return $"{connectionString}{separator}{option}={DefaultReceiveBufferSize}";
    }
}
