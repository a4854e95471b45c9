namespace Gallerel.Libraries.Agent.Settings;

/// <summary>
/// The top-level "Environment" value of the agent's settings file.
/// </summary>
public class EnvironmentSettingsModel
{
    public string Environment { get; set; }
}
