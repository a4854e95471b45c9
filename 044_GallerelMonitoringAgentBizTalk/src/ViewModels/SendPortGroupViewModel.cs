/*
 * Extends BizTalkSendPortGroup with tab markers, disabled strings for enlist, start, stop and
 * unenlist, filter properties and property rows; every value is set from outside.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels;

public class SendPortGroupViewModel : BizTalkSendPortGroup
{
      public string ActiveTabSendPortGroup { get; set; }
      public string ActiveTabTracking { get; set; }
      public string ActionEnlistDisabled { get; set; }
      public string ActionStartDisabled { get; set; }
      public string ActionStopDisabled { get; set; }
      public string ActionUnenlistDisabled { get; set; }
      public List<Models.BizTalk.FilterProperty> Filters { get; set; }
      public string GroupName { get; set; }
      public List<PropertyObject> Properties { get; set; }
}
