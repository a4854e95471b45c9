/*
 * Holds optional host-port pins as an immutable record. Four ports come from the positional
 * constructor and five from init-only properties, and Named pairs each one with its settings key
 * so a caller can walk them uniformly. A null value means the port is left unpinned.
 */
using System.Collections.Generic;

namespace Aspire.Hosting;

/// <summary>Immutable host-port pins. Null ⇒ leave the port unpinned.</summary>
internal sealed record GallerelHostPorts(
    int? SqlServer,
    int? KeycloakHttp,
    int? KeycloakManagement,
    int? WebClient)
{
    /// <summary>Host port for the Web API app, or null.</summary>
    public int? WebApi { get; init; }

    /// <summary>Host port for the Log API app, or null.</summary>
    public int? LogApi { get; init; }

    /// <summary>Host port for the Logging Service app, or null.</summary>
    public int? LoggingService { get; init; }

    /// <summary>Host port for the Monitoring Service app, or null.</summary>
    public int? MonitoringService { get; init; }

    /// <summary>Host port for the MCP server, or null.</summary>
    public int? McpServer { get; init; }

    /// <summary>Pinned (name, HostPort) tuples.</summary>
    /// <returns>SqlServerHostPort, KeycloakHttpPort, KeycloakManagementPort, WebClientHostPort, WebApiHostPort, LogApiHostPort, LoggingServiceHostPort, MonitoringServiceHostPort, McpServerHostPort.</returns>
    public IEnumerable<(string Name, int? HostPort)> Named()
    {
        // Each name equals the matching GallerelResourceOptions property name. All nine entries
        // are returned in a fixed order with nulls included, so a caller must skip unpinned ports
        // itself.
        return
        [
            ("SqlServerHostPort", SqlServer),
            ("KeycloakHttpPort", KeycloakHttp),
            ("KeycloakManagementPort", KeycloakManagement),
            ("WebClientHostPort", WebClient),
            ("WebApiHostPort", WebApi),
            ("LogApiHostPort", LogApi),
            ("LoggingServiceHostPort", LoggingService),
            ("MonitoringServiceHostPort", MonitoringService),
            ("McpServerHostPort", McpServer),
        ];
    }
}
