/*
 * Optional sign-in identity; Password carries the Protect attribute from the settings protection
 * library.
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.NonEvents.Models.Settings
{
  public class Impersonation
  {
    public bool Enabled { get; set; }
    public string DomainUser { get; set; }
    [Protect]
    public string Password { get; set; }
  }
}
