using Gallerel.Libraries.Model.Log;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;

namespace Gallerel.Libraries.Model.Config
{
	/// <summary>
	/// Searching data in event/message/context
	/// </summary>
	[Serializable]
	public class SearchData
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public SearchData()
		{
			Integrations = new List<Integration>();
			Services = new List<Service>();
			TransportContracts = new List<TransportContract>();
			MessageTypes = new List<MessageType>();
			EndPoints = new List<EndPoint>();
			Systems = new List<System>();
			LogAgents = new List<LogAgent>();
			SearchFields = new List<SearchFieldConfiguration>();
			GroupingFields = new List<SearchFieldConfiguration>();
			Directions = new List<Direction>();
			SearchFieldsToDisplay = new List<SearchField>();
			NumberOfItems = -1;
			Page = -1;
			NumberOfItemsOffset = 0;
		}
		/// <summary>
		/// Return max resultrows.
		/// </summary>
		public int MaxResultRows { get; set; }

		/// <summary>
		/// Returns number of items.
		/// </summary>
		public long NumberOfItems { get; set; }
		/// <summary>
		/// Returns offset number of items for paging.
		/// </summary>
		public long NumberOfItemsOffset { get; set; }

		/// <summary>
		/// Returns start number of items to collect for server side paging.
		/// </summary>
		public long NumberOfItemsStart
		{
			get
			{
				return this.NumberOfItemsTotalToCollect * (this.Page - 1);
			}
		}

		/// <summary>
		///  Returns total number of items to collect for server side paging.
		/// </summary>
		public long NumberOfItemsTotalToCollect { get; set; }
		/// <summary>
		/// Return requested page.
		/// </summary>
		public long Page { get; set; }
		/// <summary>
		/// Return total number of pages.
		/// </summary>
		public long PageTotal { get; set; }
		/// <summary>
		/// Time interval
		/// </summary>
		public TimeInterval TimeInterval { get; set; }
		/// <summary>
		/// Search by date interval
		/// </summary>
		public bool SearchByDate { get; set; }
		/// <summary>
		/// From date
		/// </summary>
		public DateTime FromDate { get; set; }
		/// <summary>
		/// To date
		/// </summary>
		public DateTime ToDate { get; set; }
		/// <summary>
		/// Message Types
		/// </summary>
		public List<MessageType> MessageTypes { get; set; }
		/// <summary>
		/// Integrations
		/// </summary>
		public List<Integration> Integrations { get; set; }
		/// <summary>
		/// Text to search for
		/// </summary>
		public string LogText { get; set; }
		/// <summary>
		/// Directions to display
		/// </summary>
		public List<Direction> Directions { get; set; }
		/// <summary>
		/// Systems
		/// </summary>
		public List<System> Systems { get; set; }
		/// <summary>
		/// Services
		/// </summary>
		public List<Service> Services { get; set; }
		/// <summary>
		/// Transport Contracts
		/// </summary>
		public List<TransportContract> TransportContracts { get; set; }
		/// <summary>
		/// End Points
		/// </summary>
		public List<EndPoint> EndPoints { get; set; }
		/// <summary>
		/// Log Agents
		/// </summary>
		public List<LogAgent> LogAgents { get; set; }
		/// <summary>
		/// Get and Set Search Fields to Display
		/// </summary>
		public IList<SearchField> SearchFieldsToDisplay { get; set; }
		/// <summary>
		/// Get and Set Search Fields
		/// </summary>
		public IList<SearchFieldConfiguration> SearchFields { get; set; }
		/// <summary>
		/// Get and Set Search Fields for Grouping
		/// </summary>
		public IList<SearchFieldConfiguration> GroupingFields { get; set; }
		/// <summary>
		/// Message SequenceNo
		/// </summary>
		public int? SequenceNo { get; set; }
		/// <summary>
		/// Message ProcessingState
		/// </summary>
		public ProcessingState? ProcessingState { get; set; }
		/// <summary>
		/// Get or Set - LogStatusCodeId 
		/// </summary>
		public long? LogStatusCodeId { get; set; }
		/// <summary>
		/// Get or Set - LogStatusCodeOperator .
		/// </summary>
		public string LogStatusCodeOperator { get; set; }
		
		/// <summary>
		/// Get or Set - To Date in Text format
		/// </summary>
		public string ToDateText
		{
			get { return ToDate.ToString("yyyy-MM-dd HH:mm:ss"); }
			set { ToDate = DateTime.Parse(value); }
		}
		/// <summary>
		/// Get or Set - From Date in Text format
		/// </summary>
		public string FromDateText
		{
			get { return FromDate.ToString("yyyy-MM-dd HH:mm:ss"); }
			set { FromDate = DateTime.Parse(value); }
		}
		/// <summary>
		/// Join all search fields that are in GroupingFields but not in SearchFields
		/// </summary>
		/// <param name="serverName">Server Name.</param>
		/// <param name="databaseName">Database Name.</param>
		public string GroupingJoinPart(string serverName, string databaseName)
		{
			var exceptedSearchFieldsUsedForGrouping = GroupingFields.Except(SearchFields, new SearchFieldConfigurationComparer()).ToList();
			return FieldsFilterJoinPart(exceptedSearchFieldsUsedForGrouping);
		}
		/// <summary>
		/// Where part for all search fields that are in GroupingFields but not in SearchFields
		/// </summary>
		public string GroupingWherePart()
		{
			var exceptedSearchFieldsUsedForGrouping = GroupingFields.Except(SearchFields, new SearchFieldConfigurationComparer()).ToList();
			return FieldsFilterWhereUDFVSearchFieldId(exceptedSearchFieldsUsedForGrouping);
		}
		/// <summary>
		/// Order by for grouping
		/// </summary>
		public string GroupingByPart
		{
			get
			{
				string search = string.Empty;
				foreach (SearchFieldConfiguration item in GroupingFields)
				{
					if (item.SearchField != null)
					{
						if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Integer") == 0)
						{
							search += $" MAX(CONVERT(INT, UDFV{item.SearchField.SearchFieldId}.[Value])) DESC ";
						}
						else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Long Integer") == 0)
						{
							search += $" MAX(CONVERT(BIGINT, UDFV{item.SearchField.SearchFieldId}.[Value])) DESC ";
						}
						else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0)
						{
							search += $" MAX(CONVERT(NUMERIC(18,2), UDFV{item.SearchField.SearchFieldId}.[Value])) DESC ";
						}
						else
						{
							search += $" MAX(UDFV{item.SearchField.SearchFieldId}.[Value]) DESC  ";
						}
					}
				}
				return search;
			}
		}
		/// <summary>
		/// Join part for all search fields specified in SearchFields.
		/// </summary>
		public string FilterJoinPart
		{
			get
			{
				return FieldsFilterJoinPart(SearchFields);
			}
		}
		/// <summary>
		/// Where part
		/// </summary>
		public string FilterWherePartResult { get; set; }
		/// <summary>
		/// Where part for all search fields specified in SearchFields.
		/// </summary>
		public string FilterWherePart
		{
			get
			{
				return FieldsFilterWherePart(SearchFields);
			}
		}
		/// <summary>
		/// Join part for fields.
		/// </summary>
		/// <param name="searchFields">All search fields with name, value and operator.</param>
		protected virtual string FieldsFilterJoinPart(IList<SearchFieldConfiguration> searchFields)
		{
			if (searchFields == null || searchFields.Count == 0)
				return string.Empty;

			var distinctSearchFields = searchFields.Distinct(new SearchFieldConfigurationComparer()).ToList();

			string search = string.Empty;
			foreach (SearchFieldConfiguration item in distinctSearchFields)
			{
				search += $"LEFT JOIN @optimizedServerDatabaseName.[dbo].[SearchFieldValues] UDFV{item.SearchField.SearchFieldId} WITH (NOLOCK) ON E.[EventId] = UDFV{item.SearchField.SearchFieldId}.[EventId] ";
			}
			return search;
		}
		private string FieldsFilterWhereUDFVSearchFieldId(IList<SearchFieldConfiguration> searchFields)
		{
			if (searchFields == null || searchFields.Count == 0)
				return string.Empty;

			var distinctSearchFields = searchFields.Distinct(new SearchFieldConfigurationComparer()).ToList();

			string search = string.Empty;
			foreach (SearchFieldConfiguration item in distinctSearchFields)
			{
				search += $" AND UDFV{item.SearchField.SearchFieldId}.[SearchFieldId]={item.SearchField.SearchFieldId} ";
			}
			return search;
		}
		/// <summary>
		/// Where part for fields.
		/// </summary>
		/// <param name="searchFields">All search fields with name, value and operator.</param>
		protected virtual string FieldsFilterWherePart(IList<SearchFieldConfiguration> searchFields)
		{
			string search = FieldsFilterWhereUDFVSearchFieldId(searchFields);

			IList<SearchFieldConfiguration> testFields = searchFields.Where(u => !u.IsRestriction).Select(v => v).ToList();

			if (testFields.Count > 0)
				search += " AND (";

			search += itemFilter(testFields);

			if (testFields.Count > 0)
				search += ")";


			IList<SearchFieldConfiguration> testFields2 = searchFields.Where(u => u.IsRestriction).Select(v => v).ToList();


			if (testFields2.Count > 0 && testFields2.Count <= searchFields.Count)
				search += " AND (";

			search += itemFilter(testFields2);

			if (testFields2.Count > 0 && testFields2.Count <= searchFields.Count)
				search += ")";

			return search;
		}

		private string itemFilter(IList<SearchFieldConfiguration> searchFields)
		{
			if (searchFields == null)
				return string.Empty;


			int groupsCounter = 0;
			string search = string.Empty;

			var groups = searchFields.GroupBy(@field => @field.SearchField.SearchFieldId.Value);

			foreach (var group in groups)
			{
				string searchString = string.Empty;
				int counter = 0;
				foreach (SearchFieldConfiguration item in group)
				{

					if (item.Operator.IndexOf("{FIELD}") > -1)
					{
						if (!item.Operator.StartsWith(" "))
						{
							searchString += " ";
						}
						searchString += string.Format(item.Operator.Replace("FIELD", "1"), MakeStringSafeForTSql(item.SearchValue), UdfvValueNullReplace(item));
					}
					else if (item.Operator.IndexOf("{0}") > -1)
					{
						int searchFieldId = item.SearchField.SearchFieldId.Value;
						string searchValue = MakeStringSafeForTSql(item.SearchValue);
						string udfvOperator = string.Format(item.Operator, searchValue);
						searchString += $" UDFV{searchFieldId}.[Value]" + udfvOperator;
					}
					else if (item.SearchField != null && item.SearchField.SearchFieldDataType != null)
					{
						if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Integer") == 0)
						{
							searchString += $" CONVERT(INT, {UdfvValueNullReplace(item)}){item.Operator}{item.SearchValue}";
						}
						else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Long Integer") == 0)
						{
							searchString += $" CONVERT(BIGINT, {UdfvValueNullReplace(item)}){item.Operator}{item.SearchValue}";
						}
						else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0)
						{
							searchString += $" CONVERT(NUMERIC(18,2), {UdfvValueNullReplace(item)}){item.Operator}{double.Parse(item.SearchValue).ToString("R", CultureInfo.InvariantCulture)}";
						}
						else
						{
							searchString += $" UDFV{item.SearchField.SearchFieldId}.[Value]{item.Operator}'{MakeStringSafeForTSql(item.SearchValue)}'";
						}
					}
					else
					{
						searchString += $" UDFV{item.SearchField.SearchFieldId}.[Value]{item.Operator}'{MakeStringSafeForTSql(item.SearchValue)}'";
					}

					if (counter != group.Count() - 1)
					{
						searchString += item.GroupOperator;
					}
					counter++;
				}

				search += searchString;
				if (groupsCounter != groups.Count() - 1)
				{
					search += group.Last().GroupOperator + " ";
				}
				groupsCounter++;
			}
			return search;
		}
		private string MakeStringSafeForTSql(string searchValue)
		{
			return searchValue?.Replace("'", @"''");
		}

		private string UdfvValueNullReplace(SearchFieldConfiguration item)
		{
			string replacer = "0";
			long addorsub = 0;
			if (item.Operator.IndexOf(">=") > -1)
			{
				addorsub = -1;
			}
			else if (item.Operator.IndexOf("<=") > -1)
			{
				addorsub = 1;
			}
			else if (item.Operator.IndexOf("<>") > -1)
			{
				addorsub = 0;
			}
			else if (item.Operator.IndexOf("=") > -1)
			{
				addorsub = 1;
			}
			else if (item.Operator.IndexOf(">") > -1)
			{
				addorsub = -1;
			}
			else if (item.Operator.IndexOf("<") > -1)
			{
				addorsub = 1;
			}

			int intTest;
			if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Integer") == 0 &&
				int.TryParse(item.SearchValue, out intTest))
			{
				replacer = (intTest + addorsub).ToString();
			}
			else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Long Integer") == 0)
			{
				long longTest;
				if (long.TryParse(item.SearchValue, out longTest))
				{
					replacer = (longTest + addorsub).ToString();
				}
			}
			else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0)
			{
				float floatTest;
				if (float.TryParse(item.SearchValue, out floatTest))
				{
					replacer = (floatTest + addorsub).ToString(CultureInfo.InvariantCulture);
				}
			}

			return $"ISNULL(UDFV{item.SearchField.SearchFieldId.Value}.[Value], {replacer})";
		}
		/// <summary>
		/// Message Column to order by
		/// </summary>
		public string OrderBy { get; set; }
		/// <summary>
		/// Define if searchData contain incomplete data.
		/// </summary>
		public bool IsIncomplete()
		{
			if ((Integrations != null && Integrations.Count() > 0) ||
				(Services != null && Services.Count() > 0) ||
				(EndPoints != null && EndPoints.Count() > 0) ||
				(MessageTypes != null && MessageTypes.Count() > 0) ||
				(Systems != null && Systems.Count() > 0) ||
				(LogAgents != null && LogAgents.Count() > 0))
			{
				return false;
			}
			else
			{
				return true;
			}
		}
	}
}
