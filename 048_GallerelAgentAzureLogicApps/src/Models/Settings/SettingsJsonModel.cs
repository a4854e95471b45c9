/*
 * The shape of Settings.json as the configuration route writes it back: the agent's settings under
 * "AgentSettings" and the log level of the agent's own "Gallerel" log categories under
 * "Logging:LogLevel".
 */
namespace Gallerel.Agent.AzureLogicApps.Models.Settings;

public class SettingsJsonModel
{
    public required SettingsModel AgentSettings { get; set; }

    public Logging Logging { get; set; } = new();
}

public class Logging
{
    public GallerelLogLevel LogLevel { get; set; } = new();
}

public class GallerelLogLevel
{
    public string Gallerel { get; set; } = "Information";
}
