using System;

namespace Gallerel.Libraries.Model.Log.Interfaces
{

	/// <summary>
	/// Adds change details to the creation details it inherits.
	/// </summary>
	public interface ILogCreatedChangedItem : ILogCreatedItem
	{
		/// <summary>
		/// Gets or sets the changedby.
		/// </summary>
		/// <value>The changedby.</value>
		string ChangedBy { get; set; }

		/// <summary>
		/// Gets or sets the changed.
		/// </summary>
		DateTimeOffset Changed { get; set; }
	}
}
