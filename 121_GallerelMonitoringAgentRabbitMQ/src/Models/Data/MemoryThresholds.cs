using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.RabbitMQ.Models.Data
{
	/// <summary>
	/// Key part of the Tag collection.
	///		["Quota", 50]
	///		["ErrorQuota", 60]
	/// </summary>
	public class MemoryThresholds
	{
		/// <summary>
		/// Description of the resource
		/// Shared description value for easy support monitoring. Must be unique to work.
		/// Used in Monitoring Control Panel
		/// </summary>
		[JsonProperty("description")]
		public string Description { get; set; }

		/// <summary>
		/// Support calculation for fixed (MB) and percent (%)
		/// How the exceeding value control val limits
		/// </summary>
		[JsonProperty("evaluationType")]
		public Settings.EvaluationType EvaluationType { get; set; }

		/// <summary>
		/// Warning quota value
		/// Fixed value: computer memory - limit => WL = WarningQuota
		/// Percent value: ((computer memory - limit) / computer memory) * 100 + WarningQuota, if result negative => computer memory * WarningQuota / 100
		/// </summary>
		/// <value>
		/// The warning quota.
		/// </value>
		[JsonProperty("warningQuota")]
		public int WarningQuota { get; set; }

		/// <summary>
		/// Error quota value
		/// Fixed value: computer memory - limit => EL = ErrorQuota
		/// Percent value: ((computer memory - limit) / computer memory) * 100 + ErrorQuota, if result negative => computer memory * ErrorQuota / 100
		/// </summary>
		/// <value>
		/// The error quota.
		/// </value>
		[JsonProperty("errorQuota")]
		public int ErrorQuota { get; set; }

		/// <summary>
		/// Warning limit, using the other values to calculate the exact value
		/// Fixed value: WL = WarningQuota
		/// Percent value: WL = 100 - ((DiskUsage / DiskLimit) * 100) + WarningQuota, if result negative => DiskLimit * WarningQuota / 100
		/// </summary>
		/// <value>
		/// The warning limit.
		/// </value>
		[JsonProperty("warningLimit")]
		public int WarningLimit { get; set; }

		/// <summary>
		/// Error limit, using the ouger values to calculate the exact value
		/// Fixed value: EL = ErrorQuota
		/// Percent value: EL = 100 - ((DiskUsage / DiskLimit) * 100) + ErrorQuota, if result negative => DiskLimit * ErrorQuota / 100
		/// </summary>
		/// <value>
		/// The error limit.
		/// </value>
		[JsonProperty("errorLimit")]
		public int ErrorLimit { get; set; }
	}
}
