/*
 * Plain holder for a policy's name, version, state, status text and status icon.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class BizTalkPolicy.
	/// </summary>
	public class BizTalkPolicy
	{
		public string Name { get; set; }
		public string State { get; set; }
		public string Status { get; set; }
		public string StatusIcon { get; set; }
		public string Version { get; set; }
	}
}
