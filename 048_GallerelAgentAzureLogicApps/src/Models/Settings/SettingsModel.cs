using Gallerel.Agent.AzureLogicApps.Models.Settings.Interfaces;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings;

using Gallerel.Agent.Core;
using Gallerel.Agent.Core.Abstractions;

/// <summary>
/// Secret members marked [Protect] are the ones the protection service encrypts in the settings
/// file.
/// </summary>
[AgentSettings]
public class SettingsModel : SettingsModelBase, IAgentDatabaseSettings
{
    /// <summary>
    /// Protection walks this list without a null check, so it must not be null.
    /// </summary>
    public List<SubscriptionSettings> Subscriptions { get; set; } = [];  // Empty list by default, no subscriptions defined

    /// <summary>
    /// Connection string to the Gallerel database table [dbo].[Message], [dbo].[MessageData] and [dbo].[MessageAttachment]
    /// </summary>
    [Protect]
    public string MonitorAgentConnectionString { get; set; } = string.Empty;

    /// <summary>
    /// The value is in days; 30 keeps runs for about a month.
    /// </summary>
    public int DaysToKeepWorkflowRuns { get; set; } = 30;  // 1 month
    /// <summary>
    /// Successful runs have their own, shorter retention of 7 days.
    /// </summary>
    public int DaysToKeepSuccessfulWorkflowRuns { get; set; } = 7;  // 1 week

    /// <summary>
    /// The Azure Resource Manager address AzureApiService calls.
    /// </summary>
    public string AzureManagementEndpoint { get; set; } = "https://management.azure.com/";

    /// <summary>
    /// The Microsoft Entra ID address TokenService signs in at, the tenant id after it.
    /// </summary>
    public string AuthorityHost { get; set; } = "https://login.microsoftonline.com/";
}
