using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gallerel.Libraries.Model.Log;

namespace Gallerel.Libraries.Model.Config
{
    [Serializable]
    public class SearchData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchData"/> class.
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
            this.NumberOfItems = -1;
            this.Page = -1;
            this.NumberOfItemsOffset = 0;
        }

        /// <summary>
        /// Gets or sets the maximum result rows.
        /// </summary>
        /// <value>
        /// The maximum result rows.
        /// </value>
        public int MaxResultRows { get; set; }

        /// <summary>
        /// Number Of Items to Returning in Search Result.
        /// 
        /// NOT used in File-Based AS Archive
        /// </summary>
        public long NumberOfItems { get; set; }

        /// <summary>
        /// Offset used on the record limit when fetching the results from the FileBased AS Archive (default is 0)
        /// </summary>
        public long NumberOfItemsOffset { get; set; }

        /// <summary>
        /// Returns the start for NumberOfItemsDisplayed.
        /// 
        /// NOT used in File-Based AS Archive
        /// </summary>
        public long NumberOfItemsStart => NumberOfItemsTotalToCollect * (Page - 1);

        /// <summary>
        /// Total number of items to be collected from the from server(s).
        /// 
        /// NOT used in File-Based AS Archive
        /// </summary>
        public long NumberOfItemsTotalToCollect { get; set; }

        /// <summary>
        /// Current Page returned from Search.
        /// 
        /// NOT used in File-Based AS Archive
        /// </summary>
        public long Page { get; set; }

        /// <summary>
        /// Total number of Pages available based on last Search.
        /// 
        /// NOT used in File-Based AS Archive
        /// 
        /// </summary>
        public long PageTotal { get; set; }

        /// <summary>
        /// Time Interval to search in.
        /// </summary>
        public TimeInterval TimeInterval { get; set; }

        /// <summary>
        /// Determines wether to Search By Dates.
        /// </summary>
        public bool SearchByDate { get; set; }

        /// <summary>
        /// From DateTime in local server time to search from.
        /// </summary>
        public DateTime FromDate { get; set; }

        /// <summary>
        /// To Datetime in local server time to search to.
        /// </summary>
        public DateTime ToDate { get; set; }

        /// <summary>
        /// List of Message Types to search for.
        /// </summary>
        public List<MessageType> MessageTypes { get; set; }

        /// <summary>
        /// List of Integrations to Search for.
        /// </summary>
        public List<Integration> Integrations { get; set; }

        /// <summary>
        /// Search data within LogText.
        /// </summary>
        public string LogText { get; set; }

        /// <summary>
        /// Direction to Search for.
        /// </summary>
        public List<Direction> Directions { get; set; }

        /// <summary>
        /// List of Systems to Search for.
        /// </summary>
        public List<System> Systems { get; set; }

        /// <summary>
        /// Services to Search for.
        /// </summary>
        public List<Service> Services { get; set; }

        /// <summary>
        /// List of Service Versions to Search for.
        /// </summary>
        public List<TransportContract> TransportContracts { get; set; }

        /// <summary>
        /// List of EndPoints to Search for.
        /// </summary>
        public List<EndPoint> EndPoints { get; set; }

        /// <summary>
        /// List of Log Agents to Search for.
        /// </summary>
        public List<LogAgent> LogAgents { get; set; }

        /// <summary>
        /// Configurable Search Fields
        /// </summary>
        public IList<SearchField> SearchFieldsToDisplay { get; set; }

        /// <summary>
        /// 21982 Filter Groups
        /// </summary>
        public IList<SearchFieldConfiguration> SearchFields { get; set; }

        /// <summary>
        /// User configured ODATA groupings
        /// </summary>
        public IList<SearchFieldConfiguration> GroupingFields { get; set; }

        /// <summary>
        /// Gets or sets the sequence no.for the record to fetch from the File-Based AS Archive
        /// </summary>
        /// <value>
        /// The sequence no.
        /// </value>
        public int? SequenceNo { get; set; }

        /// <summary>
        /// Gets or sets the processing state.
        /// </summary>
        /// <value>
        /// The processing state.
        /// </value>
        public ProcessingState? ProcessingState { get; set; }

        /// <summary>
        /// Gets or sets the log status code identifier.
        /// </summary>
        /// <value>
        /// The log status code identifier.
        /// </value>
        public long? LogStatusCodeId { get; set; }

        /// <summary>
        /// Gets or sets the log status code operator.
        /// </summary>
        /// <value>
        /// The log status code operator.
        /// </value>
        public string LogStatusCodeOperator { get; set; }

        /// <summary>
        /// To Datetime in local server time to search to.
        /// </summary>
        public string ToDateText
        {
            get => ToDate.ToString("yyyy-MM-dd HH:mm:ss");
            set => ToDate = DateTime.Parse(value);
        }

        /// <summary>
        /// From DateTime in local server time to search from.
        /// </summary>
        public string FromDateText
        {
            get => FromDate.ToString("yyyy-MM-dd HH:mm:ss");
            set => FromDate = DateTime.Parse(value);
        }

        /// <summary>
        /// Join definition For User defined groupings
        /// </summary>
        /// <value>
        /// The join part.
        /// </value>
        public string GroupingJoinPart(string serverName, string databaseName)
        {
            List<SearchFieldConfiguration> searchFields = this.GroupingFields.Except(SearchFields, new SearchFieldConfigurationComparer()).ToList();
            return FieldsFilterJoinPart(searchFields);
        }

        /// <summary>
        /// Where definition For User defined groupings
        /// </summary>
        /// <returns></returns>
        public string GroupingWherePart()
        {
            List<SearchFieldConfiguration> searchFields = this.GroupingFields.Except(SearchFields, new SearchFieldConfigurationComparer()).ToList();
            return FieldsFilterWhereUDFVSearchFieldId(searchFields);
        }

        /// <summary>
        /// Gets the group by part.
        /// </summary>
        public string GroupingByPart
        {
            get
            {
                string tempString = string.Empty;

                foreach (var item in GroupingFields)
                {
                    if (item.SearchField == null)
                    {
                        continue;
                    }

                    if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Integer") == 0)
                    {
                        tempString += $" MAX(CONVERT(INT, UDFV{item.SearchField.SearchFieldId}.[Value])) DESC ";
                    }
                    else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Long Integer") == 0)
                    {
                        tempString += $" MAX(CONVERT(BIGINT, UDFV{item.SearchField.SearchFieldId}.[Value])) DESC ";
                    }
                    else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0)
                    {
                        tempString += $" MAX(CONVERT(NUMERIC(18,2), UDFV{item.SearchField.SearchFieldId}.[Value])) DESC ";
                    }
                    else
                    {
                        tempString += $" MAX(UDFV{item.SearchField.SearchFieldId}.[Value]) DESC  ";
                    }
                }

                return tempString;
            }
        }

        /// <summary>
        /// Join definition for Artifact.
        /// </summary>
        /// <value>
        /// The join part.
        /// </value>
        public string FilterJoinPart => FieldsFilterJoinPart(SearchFields);

        public string FilterWherePartResult { get; set; }

        public string FilterWherePart => FieldsFilterWherePart(SearchFields);

        /// <summary>
        /// Creates JOIN for filter part.
        /// </summary>
        /// <param name="searchFields">Collection of search field configurations.</param>
        /// <returns>JOIN clause string.</returns>
        protected virtual string FieldsFilterJoinPart(IList<SearchFieldConfiguration> searchFields)
        {
            if (searchFields == null || searchFields.Count == 0)
            {
                return string.Empty;
            }

            List<SearchFieldConfiguration> distinctFields = searchFields.Distinct(new SearchFieldConfigurationComparer()).ToList();
            string returnValue = string.Empty;
            foreach (SearchFieldConfiguration item in distinctFields)
            {
                returnValue +=
                    $"LEFT JOIN @optimizedServerDatabaseName.[dbo].[SearchFieldValues] UDFV{item.SearchField.SearchFieldId} WITH (NOLOCK) ON E.[EventId] = UDFV{item.SearchField.SearchFieldId}.[EventId] ";
            }

            return returnValue;
        }

        /// <summary>
        /// Creates WHERE part filter for UDFV values.
        /// </summary>
        /// <param name="searchFields">Collection of search field configurations.</param>
        /// <returns>WHERE clause for UDFV filtering.</returns>
        private string FieldsFilterWhereUDFVSearchFieldId(IList<SearchFieldConfiguration> searchFields)
        {
            if (searchFields == null || searchFields.Count == 0)
            {
                return string.Empty;
            }

            List<SearchFieldConfiguration> distinctFields = searchFields.Distinct(new SearchFieldConfigurationComparer()).ToList();
            string returnValue = string.Empty;
            foreach (SearchFieldConfiguration item in distinctFields)
            {
                returnValue += $" AND UDFV{item.SearchField.SearchFieldId}.[SearchFieldId]={item.SearchField.SearchFieldId} ";
            }

            return returnValue;
        }

        protected virtual string FieldsFilterWherePart(IList<SearchFieldConfiguration> searchFields)
        {
            string returnValue = FieldsFilterWhereUDFVSearchFieldId(searchFields);

            // Exclude operators.
            var excludedGroups = searchFields.Where(u => u.IsRestriction != true).Select(v => v);
            if (excludedGroups.Count() > 0)
            {
                returnValue += " AND (";
            }

            returnValue += itemFilter(excludedGroups.ToList());

            if (excludedGroups.Count() > 0)
            {
                returnValue += ")";
            }

            // Include operators.
            var includedGroups = searchFields.Where(u => u.IsRestriction == true).Select(v => v);
            if (includedGroups.Count() > 0 && includedGroups.Count() <= searchFields.Count)
            {
                returnValue += " AND (";
            }

            returnValue += itemFilter(includedGroups.ToList());

            if (includedGroups.Count() > 0 && includedGroups.Count() <= searchFields.Count)
            {
                returnValue += ")";
            }

            return returnValue;
        }

        /// <summary>
        /// For Each SearchField create a where filter like "CONVERT(int, UDFV0.Value)>6"
        ///
        /// For multiple SearchFields with same Id and different logical operator, for instance OR: Add >5 OR <100:
        ///     CONVERT(int, UDFV0.Value)>5 OR CONVERT(int, UDFV0.Value)<100
        ///
        /// When Multiple SearchFields, for instance ATT=WCF, OpenAPI AND ATT=HTTP-Send cr
        /// </summary>
        /// <param name="searchFields"></param>
        /// <returns></returns>
        private string itemFilter(IList<SearchFieldConfiguration> searchFields)
        {
            if (searchFields == null)
            {
                return string.Empty;
            }

            int groupIterationIndex = 0;
            string groupWherePartWithOperator = string.Empty;
            var groups = searchFields.GroupBy(field => field.SearchField.SearchFieldId.Value);

            foreach (var groupedSearchFields in groups)
            {
                string whereClause = "";
                int searchFieldIterationIndex = 0;

                foreach (SearchFieldConfiguration item in groupedSearchFields)
                {
                    if (item.Operator.IndexOf("{FIELD}") > -1)
                    {
                        if (!item.Operator.StartsWith(" "))
                        {
                            whereClause += " ";
                        }

                        whereClause += string.Format(item.Operator.Replace("FIELD", "1"), MakeStringSafeForTSql(item.SearchValue ?? string.Empty), UdfvValueNullReplace(item));
                    }
                    else if (item.Operator.IndexOf("{0}") > -1)
                    {
                        int? convertInt = item.SearchField.SearchFieldId;
                        string searchValueSafe = MakeStringSafeForTSql(item.SearchValue);
                        string paramValue = string.Format(item.Operator, searchValueSafe);
                        whereClause += $" UDFV{convertInt.Value}.[Value]{paramValue}";
                    }
                    else
                    {
                        // Must validate search field type.
                        if (item.SearchField != null && item.SearchField.SearchFieldDataType != null)
                        {
                            if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Integer") == 0)
                            {
                                whereClause += $" CONVERT(INT, {UdfvValueNullReplace(item)}){item.Operator}{item.SearchValue}";
                            }
                            else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Long Integer") == 0)
                            {
                                whereClause += $" CONVERT(BIGINT, {UdfvValueNullReplace(item)}){item.Operator}{item.SearchValue}";
                            }
                            else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0)
                            {
                                whereClause += $" CONVERT(NUMERIC(18,2), {UdfvValueNullReplace(item)}){item.Operator}{double.Parse(item.SearchValue).ToString("R", CultureInfo.InvariantCulture)}";
                            }
                            else
                            {
                                whereClause += $" UDFV{item.SearchField.SearchFieldId}.[Value]{item.Operator}'{MakeStringSafeForTSql(item.SearchValue)}'";
                            }
                        }
                        else
                        {
                            whereClause += $" UDFV{item.SearchField.SearchFieldId}.[Value]{item.Operator}'{MakeStringSafeForTSql(item.SearchValue)}'";
                        }
                    }

                    if (searchFieldIterationIndex != groupedSearchFields.Count() - 1)
                    {
                        whereClause += item.GroupOperator;
                    }

                    searchFieldIterationIndex++;
                }

                groupWherePartWithOperator += whereClause;

                // Add last groupped SearchField GroupOperator to the end of WhereClause.
                if (groupIterationIndex != groups.Count() - 1)
                {
                    groupWherePartWithOperator += groupedSearchFields.Last().GroupOperator + " ";
                }

                groupIterationIndex++;
            }

            return groupWherePartWithOperator;
        }

        private string MakeStringSafeForTSql(string searchValue)
        {
            // Check for sql injection alert
            return searchValue.Replace("'", "''");
        }

        private string UdfvValueNullReplace(SearchFieldConfiguration item)
        {
            string defaultValue = "0";

            long stringExpressionModifier = 0;
            if (item.Operator.IndexOf(">=") > -1)
            {
                stringExpressionModifier = -1;
            }
            else if (item.Operator.IndexOf("<=") > -1)
            {
                stringExpressionModifier = 1;
            }
            else if (item.Operator.IndexOf("<>") > -1)
            {
                stringExpressionModifier = 0;
            }
            else if (item.Operator.IndexOf("=") > -1)
            {
                stringExpressionModifier = 1;
            }
            else if (item.Operator.IndexOf(">") > -1)
            {
                stringExpressionModifier = -1;
            }
            else if (item.Operator.IndexOf("<") > -1)
            {
                stringExpressionModifier = 1;
            }

            if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Integer") == 0)
            {
                if (int.TryParse(item.SearchValue, out int tempSearchValueNumber))
                {
                    defaultValue = (tempSearchValueNumber + stringExpressionModifier).ToString();
                }
            }
            else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Long Integer") == 0)
            {
                if (long.TryParse(item.SearchValue, out long tempSearchValueNumber))
                {
                    defaultValue = (tempSearchValueNumber + stringExpressionModifier).ToString();
                }
            }
            else if (string.Compare(item.SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0)
            {
                if (float.TryParse(item.SearchValue, out float tempSearchValueNumber))
                {
                    var result = (tempSearchValueNumber + stringExpressionModifier);
                    defaultValue = result.ToString(CultureInfo.InvariantCulture);
                }
            }

            return $"ISNULL(UDFV{item.SearchField.SearchFieldId.Value}.[Value], {defaultValue})";
        }

        /// <summary>
        /// Gets or sets the order by.
        /// </summary>
        /// <value>
        /// The order by.
        /// </value>
        public string OrderBy { get; set; }

        /// <summary>
        /// Gets whether the Search is incomplete.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is incomplete]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsIncomplete()
        {
            if (Integrations != null && Integrations.Count > 0)
                return false;
            if (Services != null && Services.Count > 0)
                return false;
            if (EndPoints != null && EndPoints.Count > 0)
                return false;
            if (MessageTypes != null && MessageTypes.Count > 0)
                return false;
            if (Systems != null && Systems.Count > 0)
                return false;
            if (LogAgents != null && LogAgents.Count > 0)
                return false;

            return true;
        }
    }

    /// <summary>
    /// Represents a SearchField Configuration item (from the configurable search fields column).
    /// </summary>
    [Serializable]
    public class SearchFieldConfiguration
    {
        private string _searchFieldValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchFieldConfiguration"/> class.
        /// </summary>
        public SearchFieldConfiguration()
        {
        }

        public SearchFieldConfiguration(SearchField searchField, bool isRestriction)
        {
            // Set defaults
            this.SearchField = searchField;
            this.IsRestriction = isRestriction;
            this.IsDeleted = searchField.IsDeleted;
        }

        public SearchFieldConfiguration(SearchField searchField, RestrictionType restrictionType)
        {
            this.SearchField = searchField;

            if (restrictionType == RestrictionType.Restricted)
            {
                this.IsRestriction = true;
            }
            else
            {
                this.IsRestriction = false;
            }

            this.IsDeleted = searchField.IsDeleted;
        }

        /// <summary>
        /// Gets or sets the search field.
        /// </summary>
        /// <value>
        /// The search field.
        /// </value>
        public SearchField SearchField { get; set; }

        /// <summary>
        /// Gets or sets the operator.
        /// </summary>
        /// <value>
        /// The operator.
        /// </value>
        public string Operator { get; set; }

        /// <summary>
        /// Gets or sets the operator identifier.
        /// </summary>
        /// <value>
        /// The operator identifier.
        /// </value>
        public int OperatorId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use left parenthesis.
        /// </summary>
        /// <value>
        ///   <c>true</c> if  use left parenthesis; otherwise, <c>false</c>.
        /// </value>
        public bool LeftParenthesis { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use right parenthesis.
        /// </summary>
        /// <value>
        ///   <c>true</c> if use right parenthesis; otherwise, <c>false</c>.
        /// </value>
        public bool RightParenthesis { get; set; }

        /// <summary>
        /// Gets or sets the group operator.
        /// </summary>
        /// <value>
        /// The operator.
        /// </value>
        public string GroupOperator { get; set; }

        /// <summary>
        /// Gets or sets the group operator identifier.
        /// </summary>
        /// <value>
        /// The operator identifier.
        /// </value>
        public int GroupOperatorId { get; set; }

        /// <summary>
        /// Gets or sets the search value.
        /// </summary>
        /// <value>
        /// The search value.
        /// </value>
        public string SearchValue
        {
            get
            {
                if (this.SearchField != null && this.SearchField.SearchFieldDataType != null)
                {
                    if (string.Compare(this.SearchField.SearchFieldDataType.Name, "Integer") == 0)
                    {
                        if (string.IsNullOrWhiteSpace(_searchFieldValue))
                        {
                            return null;
                        }
                        if (int.TryParse(_searchFieldValue, out int test))
                        {
                            return _searchFieldValue;
                        }

                        throw new ArithmeticException($"Search Field value is expected to be a integer but the value '{_searchFieldValue}' is not a integer");
                    }

                    if (string.Compare(this.SearchField.SearchFieldDataType.Name, "Long Integer") == 0)
                    {
                        if (string.IsNullOrWhiteSpace(_searchFieldValue))
                        {
                            return null;
                        }
                        if (long.TryParse(_searchFieldValue, out long test))
                        {
                            return _searchFieldValue;
                        }

                        throw new ArithmeticException($"Search Field value is expected to be a long integer but the value '{_searchFieldValue}' is not a long integer");
                    }

                    if (string.Compare(this.SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0)
                    {
                        if (string.IsNullOrWhiteSpace(_searchFieldValue))
                        {
                            return null;
                        }
                        if (float.TryParse(_searchFieldValue, out float test))
                        {
                            return _searchFieldValue;
                        }

                        throw new ArithmeticException($"Search Field value is expected to be a real number with 2 decimals but the value '{_searchFieldValue}' is not a real number with 2 decimals");
                    }
                    return _searchFieldValue ?? string.Empty;
                }

                return _searchFieldValue ?? string.Empty;
            }

            set => _searchFieldValue = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is restrictive.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is restrictive; otherwise, <c>false</c>.
        /// </value>
        public bool IsRestriction { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is deleted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is deleted; otherwise, <c>false</c>.
        /// </value>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name => this.SearchField.Name;

        /// <summary>
        /// Gets the artifact renaming.
        /// </summary>
        /// <value>
        /// The artifact renaming.
        /// </value>
        [global::System.ComponentModel.DataAnnotations.Display(Name = "Artifact Renaming")]
        [global::System.ComponentModel.DataAnnotations.StringLength(256)]
        public string ArtifactRenaming => this.SearchField.ArtifactRenaming;
    }
}
