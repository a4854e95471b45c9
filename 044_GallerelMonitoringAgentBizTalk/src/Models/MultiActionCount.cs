/*
 * Tallies how many items of a batch action failed and how many succeeded.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class MultiActionCount.
	/// </summary>
	public class MultiActionCount
	{
		public int FailCount { get; set; }

		public int SucceedCount { get; set; }
	}
}
