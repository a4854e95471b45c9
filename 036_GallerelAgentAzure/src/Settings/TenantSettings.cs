using Gallerel.Agent.Azure.Settings.AppRegistration;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Azure.Settings;

/// <summary>
/// An Azure AD tenant (Settings.Monitoring.Tenants): its App Registration credentials, which the
/// subscriptions naming it take, and the App Registration monitoring of the tenant.
/// </summary>
public class TenantSettings
{
	public bool Enabled { get; set; } = true;
	public string DisplayName { get; set; } = string.Empty;
	public string TenantId { get; set; } = string.Empty;
	public string ClientId { get; set; } = string.Empty;

	[Protect]
	public string ClientSecret { get; set; } = string.Empty;

	public AppRegistrationConfiguration AppRegistration { get; set; }
}
