/*
 * Extends BizTalkSendPort with tab markers, action disabled strings, endpoint links and pipeline
 * data configuration lists. Only the inherited EnableServiceWindow counts as a schedule here,
 * while the receive location view model also checks the start and stop schedules.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels;

public class SendPortViewModel : BizTalkSendPort
{
      public string ActiveTabSendPort { get; set; }
      public string ActiveTabTracking { get; set; }
      public string ActionEnlistDisabled { get; set; }
      public string ActionStartDisabled { get; set; }
      public string ActionStopDisabled { get; set; }
      public string ActionUnenlistDisabled { get; set; }
      public bool AnyScheduleEnabled { get => EnableServiceWindow; }
      public string EndPointsHref { get; set; }
      public string EndPointsHrefQuery { get; set; }
      public string GroupName { get; internal set; }


      public bool RouteFailedMessage { get; internal set; }

      /// <summary>
      /// EnableServiceWindow alone switches the icon from fa-calendar-day to fa-calendar-check,
      /// matching AnyScheduleEnabled.
      /// </summary>
      public string ScheduleIcon { get => this.EnableServiceWindow ? "fa-calendar-check" : "fa-calendar-day"; }
      /// <summary>
      /// Each configuration list has its own Available flag, set separately, and nothing ties the
      /// flag to whether the list has items.
      /// </summary>
      public List<PropertyObject> SendPortReceivePipelineDataConfig { get; set; }

      public bool SendPortReceivePipelineDataConfigAvailable { get; set; }
      public List<PropertyObject> SendPortSendPipelineDataConfig { get; set; }

      public bool SendPortSendPipelineDataConfigAvailable { get; set; }
}
