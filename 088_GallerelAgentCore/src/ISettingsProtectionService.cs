namespace Gallerel.Agent.Core;

/// <summary>
/// Protect and Unprotect return a settings object rather than changing the input in place.
/// </summary>
public interface ISettingsProtectionService<SETTINGS>
{
    /// <summary>
    /// Protect settings
    /// </summary>
    public SETTINGS Protect(SETTINGS settings);

    /// <summary>
    /// Unprotect settings
    /// </summary>
    public SETTINGS Unprotect(SETTINGS settings);

}
