using System;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.RabbitMQ.Models.Data
{
	/// <summary>
	/// Key part of the Tag collection.
	///		["Quota", 50]
	///		["ErrorQuota", 60]
	/// </summary>
	public class QueueThresholds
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
		/// If current memory is above warn limit => Status = Warning
		/// Fixed value: current queue quota - WarningQuota
		/// Percent value: 100 - ((disk usage / disk limit) * 100) + WarningQuota, if result negative => DiskLimit * WarningQuota / 100
		/// </summary>
		/// <value>
		/// The warning quota.
		/// </value>
		[JsonProperty("warningQuota")]
		public int WarningQuota { get; set; }

		/// <summary>
		/// Error quota value
		/// If current memory is above error limit => Status = Error
		/// Fixed value: current queue quota - ErrorQuota
		/// Percent value: 100 - ((disk usage / disk limit) * 100) + ErrorQuota, if result negative => DiskLimit * ErrorQuota / 100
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

        /// <summary>
        /// Warning limit TimeSpan, using the other values to calculate the exact value
        /// If something is handled in xx ago, then we may have a problem
        /// </summary>
        [JsonProperty("warningTimeSpan")]
        public string WarningTimeSpan { get; set; }

        /// <summary>
        /// Error Limit TimeSpan, using the ouger values to calculate the exact value
        /// Something is handled in xx ago, then we may have a big problem
        /// </summary>
        [JsonProperty("errorTimeSpan")]
        public string ErrorTimeSpan { get; set; }
    }
}
