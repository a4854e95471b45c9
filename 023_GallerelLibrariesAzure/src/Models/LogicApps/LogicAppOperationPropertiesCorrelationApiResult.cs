/*
 * Action correlation; the mapper reads only actionTrackingId.
 */
namespace Gallerel.Libraries.Azure.Models.LogicApps
{
	public class LogicAppOperationPropertiesCorrelationApiResult
	{
		public string actionTrackingId { get; set; }
		public string clientTrackingId { get; set; }
	}
}
