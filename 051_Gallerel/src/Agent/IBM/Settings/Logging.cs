using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.IBM.Settings;

/// <summary>
/// Configures logging settings within the agent configuration.
/// </summary>
/// <remarks>The Logging class defines the polling interval and the list of log sources to monitor for
/// incoming log messages. This configuration is typically used by the agent to determine how frequently log messages
/// should be checked and which sources to read new logs from.</remarks>
public class Logging
{
    /// <summary>
    /// Null until configuration binds it; reading it from unbound settings gives null despite the
    /// non-nullable type.
    /// </summary>
    public LogPipelinesConfiguration LogPipelinesConfiguration { get; set; } = default!;
    /// <summary>
    /// Polling period for log sources; 60 seconds unless configuration sets it.
    /// </summary>
    public int IntervalInSeconds { get; set; } = 60;
    public List<Models.Settings.LogSource> LogSources { get; set; } = [];
    public LogApiConfig LogApi { get; set; } = new();
}
