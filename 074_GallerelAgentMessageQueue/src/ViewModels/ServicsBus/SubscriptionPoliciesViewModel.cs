/*
 * Holds three string fields of a subscription's policies, with no logic.
 */
namespace Gallerel.Agent.MessageQueue.ViewModels.ServicsBus;

public class SubscriptionPoliciesViewModel
{
    public string LocationPlacementId { get; set; }
    public string QuotaId { get; set; }
    public string SpendingLimit { get; set; }
}
