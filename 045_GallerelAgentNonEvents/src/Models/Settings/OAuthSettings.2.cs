using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// Configuration settings for OAuth integration.
/// </summary>
public class OAuthSettings
{
  /// <summary>
  /// Gets or sets the token URL for the OAuth provider.
  /// </summary>
  public string TokenUrl { get; set; }

  /// <summary>
  /// Gets or sets the client ID for the OAuth provider.
  /// </summary>
  public string ClientId { get; set; }

  /// <summary>
  /// Gets or sets the client secret for the OAuth provider.
  /// </summary>
  [Protect]
  public string ClientSecret { get; set; }

  /// <summary>
  /// Gets or sets the scope of the access for the new entry or modified entry.
  /// </summary>
  public string Scope { get; set; }
}
