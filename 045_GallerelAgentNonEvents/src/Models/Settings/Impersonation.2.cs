using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// Impersonate as another user when monitoring the configured broker events.
/// </summary>
public class Impersonation
{
  /// <summary>
  /// Enables Impersonation.
  /// </summary>
  public bool Enabled { get; set; }

  /// <summary>
  /// The FQDN of the User account to impersonate when monitoring the configured broker events.
  /// </summary>
  public string DomainUser { get; set; } = default!;

  /// <summary>
  /// The Password of the User account to impersonate when monitoring the configured broker events.
  /// </summary>
  [Protect]
  public string Password { get; set; } = default!;
}
