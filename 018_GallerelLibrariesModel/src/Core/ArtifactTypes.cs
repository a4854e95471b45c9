namespace Gallerel.Libraries.Model.Core;

/// <summary>
/// Contain type on artifact type.
/// </summary>
public static class ArtifactTypes
{
    /// <summary>
    /// Gets the web client token type.
    /// </summary>
    /// <value>
    /// The web client.
    /// </value>
    public static readonly string WebClient = "WebClient";

    /// <summary>
    /// Gets the web API token type.
    /// </summary>
    /// <value>
    /// The web API.
    /// </value>
    public static readonly string WebAPI = "WebAPI";

    /// <summary>
    /// Gets the 'LOG API' token type.
    /// </summary>
    /// <value>
    /// The log API.
    /// </value>
    public static readonly string LogAPI = "LogAPI";

    /// <summary>
    /// Gets the logging service token type.
    /// </summary>
    /// <value>
    /// The logging service.
    /// </value>
    public static readonly string LoggingService = "LoggingService";

    /// <summary>
    /// Gets the monitoring service token type.
    /// </summary>
    /// <value>
    /// The monitoring service.
    /// </value>
    public static readonly string MonitoringService = "MonitoringService";
}
