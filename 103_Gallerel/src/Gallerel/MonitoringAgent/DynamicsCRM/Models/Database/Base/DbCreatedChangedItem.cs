using System;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Database.Base.Interfaces;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Database.Base
{
	/// <summary>
	/// Model with information about created and changed infomration.
    /// </summary>
	public abstract class DbCreatedChangedItem : IDbCreatedChangedItem
	{
		/// <summary>
		/// Base for stored rows, recording who created and last changed each and when.
		/// </summary>
		public string CreatedBy { get; set; }
		public DateTimeOffset Created { get; set; }
		public string ChangedBy { get; set; }
		public DateTimeOffset Changed { get; set; }
	}
}
