namespace Gallerel.Agent.WebServices.Settings.OldSettingsModelSchemaBeforeDevKit;

/// <summary>
/// A secret of a pre-2.0 settings file; Protected is the DPAPI-encrypted value.
/// </summary>
public sealed class ProtectedString
{
    public string Protected { get; set; } = string.Empty;
}
