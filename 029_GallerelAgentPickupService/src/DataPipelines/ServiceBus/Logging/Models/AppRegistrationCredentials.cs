/*
 * Holds the tenant, Service Bus host, client ID and secret of an app registration, as a kind of
 * log source configuration.
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging.Models;

public class AppRegistrationCredentials : Agent.PickupService.Settings.LogSourceConfig
{
  public string TenantId { get; set; } = string.Empty;
  /// <summary>Full Service Bus namespace host, e.g. <c>mynamespace.servicebus.windows.net</c>.</summary>
  public string HostName { get; set; } = string.Empty;
  public string ClientId { get; set; } = string.Empty;
  /// <summary>
  /// Only the secret carries the Protect attribute; like the other values, it defaults to an empty
  /// string rather than null.
  /// </summary>
  [Protect]
  public string ClientSecret { get; set; } = string.Empty;
}
