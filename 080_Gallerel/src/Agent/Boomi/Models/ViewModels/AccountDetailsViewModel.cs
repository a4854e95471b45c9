namespace Gallerel.Agent.Boomi.Models.ViewModels;

/// <summary>
/// View model for displaying account details with authentication configuration.
/// </summary>
public class AccountDetailsViewModel
{
    /// <summary>
    /// Gets or sets the display name for this account.
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Boomi account ID.
    /// </summary>
    public string AccountId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the username for authentication (typically an email address).
    /// </summary>
    public string UserName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets whether token-based authentication is used.
    /// </summary>
    public bool UseTokenAuthentication { get; set; }

    /// <summary>
    /// Gets the HTML checked attribute value for the token authentication checkbox.
    /// </summary>
    public string UseTokenAuthenticationChecked => UseTokenAuthentication ? "checked" : "";

    /// <summary>
    /// Gets or sets the list of Boomi environments.
    /// </summary>
    public List<EnvironmentViewModel> Environments { get; set; } = [];
}
