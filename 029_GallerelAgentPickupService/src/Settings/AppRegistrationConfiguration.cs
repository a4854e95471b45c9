using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.PickupService.Settings;

/// <summary>
/// App Registration configuration settings for Entra ID authentication.
/// </summary>
public class AppRegistrationConfiguration
{
    /// <summary>
    /// Gets or sets whether to use App Registration authentication.
    /// When true, uses client credentials flow with App Registration.
    /// When false, uses Managed Identity.
    /// </summary>
    public bool UseAppRegistration { get; set; } = false;

    /// <summary>
    /// Gets or sets the Entra ID tenant ID.
    /// </summary>
    public string TenantId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the App Registration client ID.
    /// </summary>
    public string ClientId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the App Registration client secret.
    /// This sensitive value is automatically encrypted.
    /// </summary>
    [Protect]
    public string ClientSecret { get; set; } = string.Empty;
}
