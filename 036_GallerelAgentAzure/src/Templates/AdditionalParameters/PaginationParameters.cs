/*
 * Query-string parameter classes, each labelled with an AdditionalParameters name for a history,
 * list, details or logs route, and each deriving from the empty PaginationParametersBase. Every
 * class has a Page property that is 1 when the query omits it. Some add nullable integers such as
 * LookBackInterval or RunStatus, which stay null when absent, or string filters, which are null
 * unless given.
 */
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core;

namespace Gallerel.Agent.Azure.Templates.AdditionalParameters
{
	#region Use the same name as you prefer in Operational Data in Tab Gallerel / Agent / Api Routes

	[AdditionalParameters("Function_History")]
	public class FHPaginationParameters : PaginationParametersBase
	{
		[FromQuery]
		public int? LookBackInterval { get; set; }
		
		[FromQuery]
		public int Page { get; set; } = 1;
	}

	[AdditionalParameters("Data Factory Pipeline_History")]
	public class DFPaginationParameters : PaginationParametersBase
	{
		/// <summary>
		/// Nullable, so a request without RunStatus can be told apart from one that passes 0.
		/// </summary>
		[FromQuery]
		public int? RunStatus { get; set; }

		/// <summary>
		/// LogText and GroupId have no initializer, so both stay null when the query leaves them
		/// out.
		/// </summary>
		[FromQuery]
		public string LogText { get; set; }

		[FromQuery]
		public string GroupId { get; set; }

		[FromQuery]
		public int? LookBackInterval { get; set; }

		[FromQuery]
		public int Page { get; set; } = 1;
	}

	[AdditionalParameters("Storage - Queue_List")]
	public class StorageQueuePaginationParameters : PaginationParametersBase
	{
		[FromQuery]
		public int Page { get; set; } = 1;
	}

	[AdditionalParameters("Storage - File Share_List")]
	public class StorageFileSharePaginationParameters : PaginationParametersBase
	{
		[FromQuery]
		public int Page { get; set; } = 1;
	}

	[AdditionalParameters("Cosmos DB - Container_Details")]
	public class CosmosContainerDetailsPaginationParameters : PaginationParametersBase
	{
		[FromQuery]
		public int Page { get; set; } = 1;
	}

	[AdditionalParameters("Web Job - Triggered_History")]
	public class WJTPaginationParameters : PaginationParametersBase
	{
		[FromQuery]
		public int Page { get; set; } = 1;
	}

	[AdditionalParameters("Web Job - Continuous_History")]
	public class WJCPaginationParameters : PaginationParametersBase
	{
		[FromQuery]
		public int Page { get; set; } = 1;
	}

	[AdditionalParameters("Container App_Logs")]
	public class ContainerAppLogsPaginationParameters : PaginationParametersBase
	{
		/// <summary>
		/// Null when the query has no Filter, unlike the settings classes, which default their
		/// strings to empty.
		/// </summary>
		[FromQuery]
		public string Filter { get; set; }

		[FromQuery]
		public int Page { get; set; } = 1;
	}

	#endregion
}
