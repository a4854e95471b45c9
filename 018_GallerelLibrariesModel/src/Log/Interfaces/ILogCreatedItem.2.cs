using System;

namespace Gallerel.Libraries.Model.Log.Interfaces
{
	/// <summary>
	/// Every created item is also an ILogItem, so it must report its type and id.
	/// </summary>
	public interface ILogCreatedItem : ILogItem
	{
		/// <summary>
		/// Gets or sets the createdby.
		/// </summary>
		/// <value>The createdby.</value>
		string CreatedBy { get; set; }

		/// <summary>
		/// Gets or sets the created.
		/// </summary>
		DateTimeOffset Created { get; set; }

		/// <summary>
		/// Gets or sets the timestamp.
		/// </summary>
		/// <value>The timestamp.</value>
		byte[] Timestamp { get; set; }
	}
}
