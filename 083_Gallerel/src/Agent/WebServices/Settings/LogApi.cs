namespace Gallerel.Agent.WebServices.Settings;

/// <summary>
/// Settings for sending to the Logging API
/// </summary>
public class LogApi
{
    /// <summary>
    /// Enable?
    /// </summary>
    public bool Enabled { get; set; } = false;

    /// <summary>
    /// Log API url for the rest service
    /// </summary>
    public string LogApiUrl { get; set; } = string.Empty;
}
