/*
 * Adds an icon name and a two-way display string to BizTalkReceivePort.
 */
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.ViewModels;

public class ReceivePortViewModel : BizTalkReceivePort
{
      public string Icon { get; set; }
      public string TwoWay { get; set; }
}
