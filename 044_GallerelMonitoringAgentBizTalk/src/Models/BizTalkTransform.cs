/*
 * Plain holder for a map's name, description, assembly, and source and target schemas.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class BizTalkTransform.
	/// </summary>
	public class BizTalkTransform
	{
		public string Assembly { get; set; }

		public string Description { get; set; }

		public string Name { get; set; }

		public string SourceSchema { get; set; }

		public string TargetSchema { get; set; }
	}
}
