/*
 * Carries what a paged suspended-instance view needs: the instances, application and reason
 * choices with JSON copies of those lists, the active filter values, pagination, threshold and
 * visibility flags. The constructor fills only SuspendedInstances and Group; Applications,
 * FilterApplicationNames, FilterReasonIds and Reasons stay null until set. Title and
 * VisibleMessages are derived on each read.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.BizTalk.Models.BizTalk;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;

namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class SuspendedInstancesPagingListViewModel
{
    public SuspendedInstancesPagingListViewModel()
    {
        SuspendedInstances = new List<ServiceInstance>();
        Group = new GroupData
        {
            IsGroupSearch = false
        };
    }

    public List<App> Applications { get; set; }
    public string ApplicationsJSON { get; set; }
    public string ApplicationName { get; set; }

    public string CategoryName { get; set; }
    /// <summary>
    /// Only code in this assembly can assign it, and the same holds for
    /// SuspendedInstancesThreshold.
    /// </summary>
    public string CultureInfo { get; internal set; }

    public string FilterActivityIdentity { get; set; }
    public List<App> FilterApplicationNames { get; set; }

    public string FilterApplicationNamesJSON { get; set; }

    public string FilterDateTimeFrom { get; set; }

    public string FilterDateTimeTo { get; set; }

    public string FilterErrorDesc { get; set; }
    public List<int> FilterReasonIds { get; set; }
    public GroupData Group { get; set; }
    public string GroupName { get; set; }
    public bool HasBlockingMessage { get; set; }
    public PaginationViewModel Pagination { get; set; }

    /// <summary>
    /// Holds CompletedReason entries such as the lists ReasonHelper builds.
    /// </summary>
    public List<CompletedReason> Reasons { get; set; }
    public bool Resumable { get; set; }
    public string ResourceName { get; set; }

    public string ReasonsJSON { get; set; }

    public List<ServiceInstance> SuspendedInstances { get; set; }
    public CountAndTimeSpanThreshold SuspendedInstancesThreshold { get; internal set; }
    /// <summary>
    /// Resumable false gives the "not resumable" heading, and true gives the "resumable" one.
    /// </summary>
    public string Title => !Resumable ? "Manage suspended instances (not resumable)" : "Manage suspended instances (resumable)";
    public bool UseMonitorAgentDatabase { get; set; }
    /// <summary>
    /// True when either body or context display is switched on.
    /// </summary>
    public bool VisibleMessages => VisibleBody || VisibleContext;
    public bool VisibleBody { get; set; }
    public bool VisibleContext { get; set; }

    public class GroupData
    {
        public bool IsGroupSearch { get; set; }
    }
}
