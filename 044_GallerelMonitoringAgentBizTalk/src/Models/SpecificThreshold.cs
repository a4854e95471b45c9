/*
 * Parallels InstancesThreshold for the same five states, with each value being the matching key
 * prefixed by Specific.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	public static class SpecificThreshold
	{
		/// <summary>
		/// Being const, these values are compiled into any referencing assembly.
		/// </summary>
		public const string Specific_Scheduled = "SpecificScheduledInstancesThreshold";
		public const string Specific_Retrying = "SpecificRetryingInstancesThreshold";
		public const string Specific_ReadyToRun = "SpecificReadyToRunInstancesThreshold";
		public const string Specific_Dehydrated = "SpecificDehydratedInstancesThreshold";
		public const string Specific_Active = "SpecificActiveInstancesThreshold";
	}
}
