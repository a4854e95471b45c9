/*
 * Plain settings holder: an on/off flag and a URL string that starts empty rather than null.
 */
namespace Gallerel.Agent.RabbitMQ.Settings;

public class LogApi
{
    public bool Enabled { get; set; }
    public string LogApiUrl { get; set; } = string.Empty;
}
