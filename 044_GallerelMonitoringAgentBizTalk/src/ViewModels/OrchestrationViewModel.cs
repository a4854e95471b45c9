/*
 * Extends BizTalkOrchestration with what a page shows for one orchestration: a bool and a disabled
 * string for each of enlist, start, stop and unenlist, active tab markers, host and host instance
 * data, inbound and outbound logical ports, and property rows. Nothing is computed here, so each
 * Enabled flag and its matching Disabled string must be set together by the caller.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels;

public class OrchestrationViewModel : BizTalkOrchestration
{
      public string ActionEnlistDisabled { get; set; }
      public bool ActionEnlistEnabled { get; set; }
      public string ActionStartDisabled { get; set; }
      public bool ActionStartEnabled { get; set; }
      public string ActionStopDisabled { get; set; }
      public bool ActionStopEnabled { get; set; }
      public string ActionUnenlistDisabled { get; set; }
      public bool ActionUnenlistEnabled { get; set; }
      public string ActiveTabDetails { get; set; }
      public string ActiveTabTracking { get; set; }
      public string ApplicationName { get; set; }
      public string CategoryName { get; set; }
      public string GroupName { get; set; }
      public HostViewModel Host { get; set; }
      public List<HostViewModel> HostInstances { get; set; }
      public List<object> InboundLogicalPorts { get; set; }
      public int Index { get; set; }
      public bool LogicalPortsExist { get; set; }
      public string LogicalPortsMessage { get; set; }
      public List<object> OutboundLogicalPorts { get; set; }

      public List<PropertyObject> Properties { get; set; }

      public string StatusIcon { get; set; }
      public string StatusString { get; set; }
}
