/*
 * Groups a send port group's identity, status and enabled action flags with its member send ports.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class BizTalkSendPortGroup.
	/// </summary>
	public class BizTalkSendPortGroup
	{
		public bool ActionEnlistEnabled { get; set; }
		public bool ActionStartEnabled { get; set; }
		public bool ActionStopEnabled { get; set; }
		public bool ActionUnenlistEnabled { get; set; }
		public string ApplicationName { get; set; }

		public string CategoryName { get; set; }
		public string Description { get; set; }
		public int Index { get; set; }
		public string Name { get; set; }
		public int PortStatus { get; set; }
		/// <summary>
		/// SendPorts is not created here and stays null until assigned.
		/// </summary>
		public List<BizTalkSendPort> SendPorts { get; set; }
		public string Status { get; set; }
		public string StatusIcon { get; set; }
	}
}
