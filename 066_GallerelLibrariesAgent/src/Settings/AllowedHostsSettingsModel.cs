namespace Gallerel.Libraries.Agent.Settings;

/// <summary>
/// The top-level "AllowedHosts" value of the agent's settings file.
/// </summary>
public class AllowedHostsSettingsModel
{
    public string? AllowedHosts { get; set; }
}
