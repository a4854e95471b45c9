namespace Gallerel.Libraries.Agent.Settings;

/// <summary>
/// The top-level "Version" value (settings schema version) of the agent's settings file.
/// </summary>
public class VersionSettingsModel
{
    public string Version { get; set; }
}
