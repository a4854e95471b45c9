/*
 * Correlation block of a run or trigger, read for its clientTrackingId.
 */
namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	public class LogicAppOperationCorrelation
	{
		public string clientTrackingId { get; set; }
	}
}
