/*
 * Builds T-SQL fragments for searching monitor events in a log database. CreateSQLFromFilter turns
 * one event-field filter into a condition. It looks up the field's resource detail and operator
 * template, then picks an SQL shape from the placeholders in that template. AddWhereCauseFilters
 * wraps the combined filter text from FiltersRecursive in an AND clause. JoinResources and
 * GetIMLogDatabase_MonitorEvents supply the [RT] join and the [ME] table reference that the
 * conditions refer to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.MonitorSearch;

namespace Gallerel.Libraries.DAL.Log.Helpers
{


    /// <summary>
    /// Class MonitorSearchHelper.
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.DAL.Log.Helpers.BaseLogDatabaseHelper" />
    internal class MonitorSearchHelper : BaseLogDatabaseHelper
    {
        private readonly ResourceDetails _resourceDetailsContext;



        public MonitorSearchHelper(String connectionString, String currentUser) : base(connectionString, currentUser)
        {
            // Uses the same connection and user as the base helper; every EventField filter
            // triggers one SelectById lookup through this context.
            _resourceDetailsContext = new ResourceDetails(connectionString: connectionString, currentUser: currentUser);
        }


        /// <summary>
        /// Creates the SQL from filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="logDatabase">The log database.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>System.String.</returns>
        protected internal override String CreateSQLFromFilter(Filter filter, LogDatabase logDatabase, List<String> parameters)
        {
            String filterSQL = String.Empty;

            // Only EventField filters produce SQL; payload and any other filter types return an
            // empty string.
            switch (filter.FilterType)
            {
                case FilterType.Payload:
                case FilterType.PayloadEncoded:
                    break;
                case FilterType.EventField:

                    // Throws if the filter has no ResourceDetailId.
                    var resourceDetail = this._resourceDetailsContext.SelectById(filter.ResourceDetailId.Value);
                    // Single throws unless exactly one loaded operator has the filter's id.
                    var mathematicalOperatorDBEntity = _mathematicalOperators.Single(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);
                    var retVal = String.Empty;

                    var resourceDetailType = resourceDetail.GetKnownSearchFieldDataType();

                    if (mathematicalOperatorDBEntity.Operator.IndexOf("BETWEEN") > -1)
                    {
                        // The separator must include the spaces, so "A - B" yields two parts while
                        // "A-B" yields one and throws below.
                        var splittedValueArray = filter.Value.Split(new string[] { " - " }, StringSplitOptions.None); // Mind the blanks!

                        // Adds a space so the condition does not run into the preceding SQL text.
                        if (!mathematicalOperatorDBEntity.Operator.StartsWith(" "))
                        {
                            retVal += " ";
                        }

                        if (splittedValueArray.Length < 2)
                        {
                            throw new Exception($"Bad BETWEEN value. Id: {filter.ResourceDetailId}");
                        }

                        // Throws if the first part is not a date; the parsed start is used only to
                        // build the fallback value for a null field.
                        var startDate = DateTimeOffset.Parse(splittedValueArray[0], CultureInfo.InvariantCulture);

                        // Example: BETWEEN {0} AND {1} ({FIELD} IS NOT NULL OR [ME].[HandleAfterDateTime] >= {2})
                        retVal += String.Format(mathematicalOperatorDBEntity.Operator.Replace("FIELD", "2"), $"'{MakeStringSafeForTSql(splittedValueArray[0])}'", $"'{MakeStringSafeForTSql(splittedValueArray[1])}'", $"ISNULL({FormatEventField(resourceDetail)}, '{MakeStringSafeForTSql(startDate.AddDays(-1).ToString("o", CultureInfo.InvariantCulture))}')");
                    }
                    // Check if operator are using {FIELD} modifier.
                    else if (mathematicalOperatorDBEntity.Operator.IndexOf("{FIELD}") > -1)
                    {
                        if (!mathematicalOperatorDBEntity.Operator.StartsWith(" "))
                        {
                            retVal += " ";
                        }

                        if (mathematicalOperatorDBEntity.Operator.IndexOf("IS NULL") > -1 || mathematicalOperatorDBEntity.Operator.IndexOf("IS NOT NULL") > -1)
                        {
                            // Example: {FIELD} IS NOT NULL
                            retVal += String.Format(mathematicalOperatorDBEntity.Operator.Replace("FIELD", "0"), FormatEventField(resourceDetail));
                        }
                        else
                        {
                            // Example: [ME].[EventField] bla bla bla {FIELD}
                            retVal += String.Format(mathematicalOperatorDBEntity.Operator.Replace("FIELD", "1"), Parameterize(filter: filter, comparitor: mathematicalOperatorDBEntity, parameters: parameters), FormatEventField(resourceDetail));
                        }
                    }
                    // Check if operator are using {0} modifier.
                    else if (mathematicalOperatorDBEntity.Operator.IndexOf("{0}") > -1)
                    {
                        var escapeClause = String.Empty;
                        String filterValue;

                        // Numeric and date fields skip the LIKE escaping below.
                        if (resourceDetailType == KnownSearchFieldDataTypes.Long || resourceDetailType == KnownSearchFieldDataTypes.Int || resourceDetailType == KnownSearchFieldDataTypes.Decimal || resourceDetailType == KnownSearchFieldDataTypes.DateTimeOffset)
                        {
                            filterValue = Parameterize(filter: filter, comparitor: mathematicalOperatorDBEntity, parameters: parameters);
                        }
                        else
                        {
                            // This is a 'String' search.
                            // Example: bla bla bla {0}

                            filterValue = Parameterize(filter: filter, comparitor: mathematicalOperatorDBEntity, parameters: parameters);

                            // Check if filterValue contains an '%' or '_' and if it does, an "ESCAPE" must be added. 
                            if (filterValue.Contains("%") || filterValue.Contains("_"))
                            {
                                // Double escape value.
                                escapeClause = " ESCAPE '\\'";
                                // Backslashes are doubled first so the escapes added next are not
                                // doubled again, e.g. "a_b\c" becomes "a\_b\\c".
                                filterValue = filterValue.Replace(@"\", @"\\");
                                filterValue = filterValue.Replace("%", @"\%");
                                filterValue = filterValue.Replace("_", @"\_");
                                filterValue = filterValue.Replace("[", @"\[");
                            }
                        }

                        var filterFromOperator = String.Format(mathematicalOperatorDBEntity.Operator, filterValue);

                        // The column goes before the operator text, e.g. " LIKE {0}" gives "
                        // [R].[Name] LIKE value ESCAPE '\'" when escaping applied.
                        retVal += $" {FormatEventField(resourceDetail)}{filterFromOperator}{escapeClause}";
                    }
                    else
                    {
                        // An operator with no placeholder is used as plain infix text between the
                        // column and the parameterized value.
                        retVal += $" {FormatEventField(resourceDetail)}{mathematicalOperatorDBEntity.Operator}{Parameterize(filter: filter, comparitor: mathematicalOperatorDBEntity, parameters: parameters)}";
                    }

                    filterSQL = retVal;
                    break;
                default:
                    break;
            }

            return filterSQL;
        }



        private Object FormatEventField(ResourceDetail resourceDetail)
        {
            // Ids 1 and 7 map to columns of the monitor events alias [ME]; all other fields are
            // read from the [R] alias.
            if (resourceDetail.ResourceDetailId == 1 || resourceDetail.ResourceDetailId == 7) // Message and Version.
                return @"[ME].[" + resourceDetail.Name + "]";

            return @"[R].[" +
                    resourceDetail.Name +
                    "]";
        }


        /// <summary>
        /// Takes a string and doubles all the '''s, so when used in TSQL
        /// they don't terminate the string
        /// </summary>
        /// <param name="searchValue"></param>
        /// <returns></returns>
        internal static String MakeStringSafeForTSql(String searchValue)
        {
            // Example: "it's" becomes "it''s"; a null input throws.
            return searchValue.Replace("'", "''");
        }


        internal String AddWhereCauseFilters(SearchParameters searchParameters, LogDatabase logDatabase, List<String> parameters)
        {
            String whereClause = FiltersRecursive(searchParameters.FilterGroups, logDatabase, parameters, null);

            // Text made only of "()" pairs, such as "()()", counts as no filter, so no AND clause
            // is added.
            if (!String.IsNullOrWhiteSpace(whereClause.Replace("()", String.Empty)))
            {
                StringBuilder sb = new StringBuilder();

                // Starts with AND, so it must follow an existing WHERE condition in the calling
                // query.
                sb.AppendFormat("\r\nAND ({0})", whereClause);
                return sb.ToString();
            }

            return String.Empty;
        }




        internal String JoinResources(LogDatabase logDatabase, SearchParameters searchParameters)
        {
            StringBuilder sb = new StringBuilder();

            // Both arguments are ignored; the join to the @resources table variable is always
            // emitted, keyed on [ME].[ResourceId].
            sb.Append("\r\n JOIN @resources AS [RT] ON [RT].[ResourceId] = [ME].[ResourceId]");

            return sb.ToString();
        }

        internal String GetIMLogDatabase_MonitorEvents(LogDatabase logDatabase)
        {
            // Supplies the FROM target with the [ME] alias that the event-field columns and the
            // resource join rely on.
            return FormatLogDatabaseString(logDatabase, "[MonitorEvents] AS [ME]");
        }
    }
}
