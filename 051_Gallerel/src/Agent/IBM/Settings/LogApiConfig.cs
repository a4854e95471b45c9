/*
 * Holds settings for a log API: on/off switch, URL and timeout.
 */
namespace Gallerel.Agent.IBM.Settings;

public class LogApiConfig
{
    public bool Enabled { get; set; } = true;
    public string LogApiUrl { get; set; } = string.Empty;
    public int TimeoutSeconds { get; set; } = 60;
}
