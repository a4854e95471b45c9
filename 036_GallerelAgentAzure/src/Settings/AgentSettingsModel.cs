namespace Gallerel.Agent.Azure.Settings;

using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

using global::Gallerel.Agent.Azure.Settings.ApiManagement;
using global::Gallerel.Agent.Azure.Settings.AppRegistration;
using global::Gallerel.Agent.Azure.Settings.AppServices;
using global::Gallerel.Agent.Azure.Settings.Certificates;
using global::Gallerel.Agent.Azure.Settings.ContainerApp;
using global::Gallerel.Agent.Azure.Settings.SqlManagedInstance;
using global::Gallerel.Agent.Azure.Settings.CosmosDB;
using global::Gallerel.Agent.Azure.Settings.DataFactory;
using global::Gallerel.Agent.Azure.Settings.EventGrid;
using global::Gallerel.Agent.Azure.Settings.EventHub;
using global::Gallerel.Agent.Azure.Settings.Functions;
using global::Gallerel.Agent.Azure.Settings.KeyVault;
using global::Gallerel.Agent.Azure.Settings.Storage;
using global::Gallerel.Libraries.Agent;
using global::Gallerel.Libraries.Agent.Settings;
using global::Gallerel.Libraries.SettingsProtection;

[SettingsSection("Settings", Order = 11)]
public class AgentSettingsModel
{
	#region Properties

	/// <summary>
	/// Created up front so Monitoring and Logging are not null when the file omits the section.
	/// </summary>
	public Monitoring Monitoring { get; set; } = new Monitoring();

	public LogSettings Logging { get; set; } = new LogSettings();

	#endregion
}

public class Monitoring
{
	/// <summary>
	/// No default, so this reads as 0 when the file omits it.
	/// </summary>
	public int IntervalInSeconds { get; set; }
	public string Proxy { get; set; } = string.Empty;
	/// <summary>
	/// The Azure Resource Manager and Azure AD sign-in addresses; blank means public Azure.
	/// </summary>
	public string ManagementEndpoint { get; set; } = string.Empty;
	public string AuthorityHost { get; set; } = string.Empty;

	public MonitorPipelinesConfiguration MonitorPipelinesConfiguration { get; set; } = new MonitorPipelinesConfiguration();

	public List<SubscriptionSettings> Subscriptions { get; set; } = new List<SubscriptionSettings>();

	/// <summary>
	/// The tenants a subscription can take its credentials from (by TenantName).
	/// </summary>
	public List<TenantSettings> Tenants { get; set; } = [];
}

public class LogSettings
{
	public int LogAgentId { get; set; }
	public LogApi LogApi { get; set; } = new LogApi();
}

public class LogApi
{
	public bool Enabled { get; set; }
	public string LogApiUrl { get; set; } = string.Empty;
}

public class SubscriptionSettings
{
	/// <summary>
	/// Defaults to true, so a subscription without the flag reads as enabled.
	/// </summary>
	public bool Enabled { get; set; } = true;
	public string DisplayName { get; set; } = string.Empty;
	public string TenantId { get; set; } = string.Empty;
	/// <summary>
	/// The DisplayName of the tenant entry whose TenantId, ClientId and ClientSecret this subscription uses; blank keeps its own.
	/// </summary>
	public string TenantName { get; set; } = string.Empty;
	public string SubscriptionId { get; set; } = string.Empty;
	public List<ResourceGroupSettings> ResourceGroups { get; set; } = [];
	public string ClientId { get; set; } = string.Empty;

	/// <summary>
	/// Per-subscription Azure AD client secret. When the agent runs <c>protect()</c>, 
	/// this property will be replaced with an encrypted value in the stored settings.
	/// </summary>
	[Protect]
	public string ClientSecret { get; set; } = string.Empty;

	/// <summary>
	/// The service sections from here on have no initializer and stay null when the file omits
	/// them, while CosmosDBs and Storages start empty.
	/// </summary>
	public string Description { get; set; }
	public APIManagementServiceConfiguration APIManagements { get; set; }
	public ApplicationInsightsConfiguration ApplicationInsightsConfiguration { get; set; }
	public AppRegistrationConfiguration AppRegistration { get; set; }
	public CertificateConfiguration Certificates { get; set; }
	public ContainerAppConfiguration ContainerApps { get; set; }
	public DataFactoryConfiguration DataFactories { get; set; }
	public EventGridTopicConfiguration EventGridTopics { get; set; }
	public EventHubConfiguration EventHub { get; set; }
	public FunctionConfiguration Functions { get; set; }
	public KeyVaultConfiguration KeyVault { get; set; }
	public SqlManagedInstanceConfiguration SqlManagedInstances { get; set; }
	public List<CosmosDBConfiguration> CosmosDBs { get; set; } = [];
	public List<StorageAccountConfiguration> Storages { get; set; } = [];
	public WebJobsContinuousSettings WebJobsContinuous { get; set; }
	public WebJobsTriggeredSettings WebJobsTriggered { get; set; }

	/// <summary>
	/// Gets the set of enabled resource group names.
	/// </summary>
	/// <returns>HashSet of enabled resource group names.</returns>
	public HashSet<string> GetEnabledResourceGroupNames()
	{
		// Disabled entries and blank names are dropped, and names compare ignoring case, so
		// "RG-Prod" and "rg-prod" become one entry.
		return ResourceGroups
			.Where(rg => rg.Enabled && !string.IsNullOrWhiteSpace(rg.Name))
			.Select(rg => rg.Name)
			.ToHashSet(System.StringComparer.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Checks if a resource group is enabled for monitoring.
	/// </summary>
	/// <param name="resourceGroupName">The resource group name to check.</param>
	/// <returns>True if the resource group is enabled, false otherwise.</returns>
	public bool IsResourceGroupEnabled(string resourceGroupName)
	{
		// An empty ResourceGroups list means no filtering, so every group counts as enabled. A
		// list whose entries are all disabled enables none.
		if (ResourceGroups.Count == 0) return true;
		// The set is rebuilt on every call.
		var enabledNames = GetEnabledResourceGroupNames();
		return enabledNames.Contains(resourceGroupName);
	}
}

public class ResourceGroupSettings
{
	public string Name { get; set; } = string.Empty;
	/// <summary>
	/// Defaults to true, so a group listed without the flag counts as enabled.
	/// </summary>
	public bool Enabled { get; set; } = true;
	public string Description { get; set; } = string.Empty;
}
