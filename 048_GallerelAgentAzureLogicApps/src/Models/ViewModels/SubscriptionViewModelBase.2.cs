/*
 * Subscription fields shared by subscription view models; none has an initializer, so unset
 * strings stay null.
 */
using Gallerel.Agent.AzureLogicApps.Models.Settings;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

public class SubscriptionViewModelBase
{
    public string SubscriptionName { get; set; }

    public string DisplayName { get; set; }

    public string LinkToAzurePortal { get; set; }

    public string State { get; set; }

    public string TenantId { get; set; }

    public string SubscriptionId { get; set; }

    public SubscriptionPoliciesViewModel SubscriptionPolicies { get; set; }

    public string AuthorizationSource { get; set; }
}
