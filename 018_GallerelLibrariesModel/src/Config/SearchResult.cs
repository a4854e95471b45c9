using Gallerel.Libraries.Model.Log;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
	/// <summary>
	/// Search Result for each event.
	/// </summary>
	[Serializable]
	public class SearchResult
	{
		/// <summary>
		/// Event
		/// </summary>
		public Event Event { get; set; }

		/// <summary>
		/// Message Type
		/// </summary>
		public MessageType MessageType { get; set; }
		/// <summary>
		/// End Point
		/// </summary>
		public EndPoint EndPoint { get; set; }
		/// <summary>
		/// MessageDataPart
		/// </summary>
		public MessageDataPart MessageDataPart { get; set; }
		/// <summary>
		/// Integrations
		/// </summary>
		public IList<Integration> Integrations { get; set; }
		/// <summary>
		/// Services
		/// </summary>
		public IList<Service> Services { get; set; }
		/// <summary>
		/// Systems
		/// </summary>
		public IList<System> Systems { get; set; }
		/// <summary>
		/// Contracts
		/// </summary>
		public IList<Contract> Contracts { get; set; }
		/// <summary>
		/// Transport Contracts
		/// </summary>
		public IList<TransportContract> TransportContracts { get; set; }
		/// <summary>
		/// LogAgent
		/// </summary>
		public LogAgent LogAgent { get; set; }
		/// <summary>
		/// LogDatabaseId
		/// </summary>
		public int LogDatabaseId { get; set; }
		/// <summary>
		/// Search Field Values
		/// </summary>
		public IList<SearchFieldValue> SearchFieldValues { get; set; }
		/// <summary>
		/// SearchFieldValue
		/// </summary>
		public SearchFieldValue SearchFieldValue { get; set; }
		/// <summary>
		/// GroupingValueToAddBefore when using grouping.
		/// </summary>
		public string GroupingValueToAddBefore { get; set; }
		/// <summary>
		/// Returns Events, Messages, Context with hightlighted search marks for relative propertyies.
		/// </summary>
		public IDictionary<string, string> Context { get; set; }
	}
}
