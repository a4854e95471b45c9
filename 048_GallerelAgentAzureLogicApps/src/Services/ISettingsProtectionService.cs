namespace Gallerel.Agent.AzureLogicApps.Services;

/// <summary>
/// Represents Published Service
/// </summary>
public interface ISettingsProtectionService<SETTINGS>
{

    /// <summary>
    /// Protect Sensitive Settings
    /// </summary>
    /// <param name="settings"></param>
    SETTINGS Protect(SETTINGS settings);

    /// <summary>
    /// Unprotect Sensitive Settings
    /// </summary>
    /// <param name="settings"></param>
    /// <returns></returns>
    SETTINGS Unprotect(SETTINGS settings);
}
