using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.RepositoryParameters;

	/// <summary>
	/// Class - AutomappingOperation
	/// </summary>
	public class AutomappingOperation
	{
		/// <summary>
		/// Gets or sets the create.
		/// </summary>
		/// <value>
		/// The create.
		/// </value>
		public bool Create { get; set; }

		/// <summary>
		/// Gets or sets the update.
		/// </summary>
		/// <value>
		/// The update.
		/// </value>
		public bool Update { get; set; }
	}

	/// <summary>
	/// Class - RepositoryTypesOrder
	/// </summary>
	public class RepositoryTypesOrder
	{
		/// <summary>
		/// Gets or sets the order.
		/// </summary>
		/// <value>
		/// The order.
		/// </value>
		public SortedList<int, RepositoryTypes> Order { get; set; }
	}
