/*
 * Groups five string constants, one per instance state, where each value is the state name
 * followed by InstancesThreshold.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	public static class InstancesThreshold
	{
		public const string Scheduled = "ScheduledInstancesThreshold";
		public const string Retrying = "RetryingInstancesThreshold";
		public const string ReadyToRun = "ReadyToRunInstancesThreshold";
		public const string Dehydrated = "DehydratedInstancesThreshold";
		public const string Active = "ActiveInstancesThreshold";
	}
}
