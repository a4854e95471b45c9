/*
 * One titled view of monthly suspended instance tabs; DatesExists and NoSuspended are set
 * separately, not derived from Dates.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels;

public class SuspendedInstancesByMonthViewModel
{
      public string CategoryName { get; set; }
      public List<SuspendedInstancesDateViewModel> Dates { get; set; }
      public bool DatesExists { get; set; }
      public string GroupName { get; set; }
      public string Name { get; set; }
      public bool NoSuspended { get; set; }
      public string Title { get; set; }
}
