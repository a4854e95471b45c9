/*
 * Plain holder linking a role name to an orchestration, its assembly, an association and a link
 * type.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Need to handle Orchestration Assembly/Type | Message/Port linking 
	/// </summary>
	public class BizTalkRole
	{
		public string Assembly { get; set; }

		public string Association { get; set; }
		public string LinkType { get; set; }

		public string Name { get; set; }

		public string Orchestration { get; set; }
	}
}
