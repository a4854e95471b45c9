/*
 * Base for view models, carrying a display name, Azure location fields such as resource group,
 * subscription and tenant, and a portal link. It also holds a pagination model, which the
 * constructor creates.
 */
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.Agent.MessageQueue.ViewModels.Base;

public abstract class BaseViewModel
{
    public BaseViewModel()
    {
        Pagination = new PaginationViewModel();
    }

    public string? DisplayName { get; set; }

    public string? ResourceGroupName { get; set; }

    public string? SubscriptionName { get; set; }

    public string? SubscriptionId { get; set; }
    public string? TenantId { get; set; }
    public string? LinkToAzurePortal { get; set; }

    public PaginationViewModel Pagination { get; set; }
}
