/*
 * Adds display fields to a receive location, including a schedule flag and icon worked out from
 * inherited settings.
 */
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels;

public class ReceiveLocationViewModel : BizTalkReceiveLocation
{

      public string ActionDisableDisabled { get; set; }
      public string ActionEnableDisabled { get; set; }
      public string ActiveTabReceiveLocation { get; set; }
      public string ActiveTabTracking { get; set; }
      /// <summary>
      /// True when a service window or either schedule start or stop is enabled; ScheduleIcon tests
      /// the same three flags, so the two always agree.
      /// </summary>
      public bool AnyScheduleEnabled { get => EnableServiceWindow || ScheduleStartEnabled || ScheduleStopEnabled; }
      public string EndPointsHref { get; set; }
      public string EndPointsHrefQuery { get; set; }
      public string GroupName { get; set; }
      public string PortDescription { get; set; }

      /// <summary>
      /// Any of the three schedule flags switches the icon from fa-calendar-day to
      /// fa-calendar-check.
      /// </summary>
      public string ScheduleIcon { get => EnableServiceWindow || ScheduleStartEnabled || ScheduleStopEnabled ? "fa-calendar-check" : "fa-calendar-day"; }
      public bool RouteFailedMessage { get; set; }
}
