/*
 * Sums up suspended instances for one service: its type and icon, total, error code and oldest
 * time as text; ErrorCode has an internal setter, so only code in this assembly can assign it.
 */
namespace Gallerel.MonitoringAgent.BizTalk.ViewModels;

public class SuspendedInstancesInformation
{
      public string ErrorCode { get; internal set; }
      public string Oldest { get; set; }
      public string OldestUTC { get; set; }

      public string ServiceName { get; set; }
      public string ServiceType { get; set; }
      public string ServiceTypeIcon { get; set; }
      // ReSharper disable once UnusedMember.Global
      public string Title { get; set; }
      public int Total { get; set; }
}
