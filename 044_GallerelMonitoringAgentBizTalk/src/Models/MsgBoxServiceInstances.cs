using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class MsgBoxServiceInstances.
	/// </summary>
	public class MsgBoxServiceInstances
	{
		/// <summary>
		/// Gets or sets the count.
		/// </summary>
		/// <value>The count.</value>
		public int Count { get; set; }

        /// <summary>
        /// Gets or sets the instance status.
        /// </summary>
        /// <value>The instance status.</value>
        public int InstanceStatus { get; set; }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the service identifier.
		/// </summary>
		/// <value>The service identifier.</value>
		public Guid ServiceID { get; set; }
	}
}
