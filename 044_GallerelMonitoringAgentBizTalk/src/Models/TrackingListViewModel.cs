/*
 * Carries the application and resource names, pagination, and the body and context visibility
 * flags for a tracking list view.
 */
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class TrackingListViewModel
{
    public string ApplicationName { get; set; }
    public PaginationViewModel Pagination { get; set; }
    public string ResourceName { get; set; }

    public bool VisibleBody { get; set; }

    public bool VisibleContext { get; set; }
}
