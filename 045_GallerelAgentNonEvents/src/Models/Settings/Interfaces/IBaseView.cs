namespace Gallerel.Agent.NonEvents.Models.Settings.Interfaces;

/// <summary>
/// Describes the origin of a event in Gallerel.
/// </summary>
public interface IBaseView
{
    /// <summary>
    /// Gets or sets the authentication type.
    /// </summary>
    AuthenticationType AuthenticationType { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    string Description { get; set; }

    /// <summary>
    /// Gets or sets the impersonation settings.
    /// </summary>
    Impersonation Impersonation { get; set; }

    /// <summary>
    /// Gets or sets the LogView ID.
    /// </summary>
    string LogViewId { get; set; }

    /// <summary>
    /// Gets or sets the name of the view.
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Gets or sets the URI of the service.
    /// </summary>
    string URI { get; set; }

    /// <summary>
    /// Gets or sets the OAuth2 client credentials settings. Null when the
    /// configuration does not use OAuth 2.0.
    /// </summary>
    OAuthSettings OAuthSettings { get; set; }
}
