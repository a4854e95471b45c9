/*
 * One month's tab of suspended instances: the total, the application and service with the most,
 * the oldest instance as local and UTC text, and a per-application breakdown. Month and Year can
 * only be set inside this assembly, and nothing checks that Total matches the sum of the
 * applications.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels;

public class SuspendedInstancesDateViewModel
{
      public string Active { get; set; }
      public List<SuspendedInformationByApplication> Applications { get; set; }
      public string MaxSuspendedInstancesApplication { get; set; }
      public int MaxSuspendedInstancesCount { get; set; }
      public string MaxSuspendedInstancesName { get; set; }

      public int Month { get; internal set; }
      public string Oldest { get; set; }
      public string OldestUTC { get; set; }
      public string OldestApplication { get; set; }
      public string TabName { get; set; }
      public string Title { get; set; }
      public int Total { get; set; }

      public int Year { get; internal set; }
}
