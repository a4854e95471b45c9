/*
 * Groups suspended instance summaries under one application name.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels;

public class SuspendedInformationByApplication
{
      public string Name { get; set; }
      public List<SuspendedInstancesInformation> SuspendedInformation { get; set; }
}
