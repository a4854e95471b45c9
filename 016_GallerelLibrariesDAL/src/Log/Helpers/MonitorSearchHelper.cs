using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.MonitorSearch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Gallerel.Libraries.DAL.Log.Helpers;

internal class MonitorSearchHelper : BaseLogDatabaseHelper
{
    private readonly ResourceDetails _resourceDetailsContext;

    public MonitorSearchHelper(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
        _resourceDetailsContext = new ResourceDetails(connectionString, currentUser);
    }

    protected internal override string CreateSQLFromFilter(Filter filter, LogDatabase logDatabase, List<string> parameters)
    {
        string sqlFilter = string.Empty;

        if (filter.FilterType == FilterType.ResourceDetail)
        {
            ResourceDetail resourceDetail = _resourceDetailsContext.SelectById(filter.ResourceDetailId.Value);
            MathematicalOperator mathematicalOperator = _mathematicalOperators.Single(mo => mo.MathematicalOperatorId == filter.MathematicalOperatorId);
            string filterString = string.Empty;

            KnownSearchFieldDataTypes dataType = resourceDetail.GetKnownSearchFieldDataType();

            // Check the mathematical operator if we should enclose the FIELD in front of or after the operator.
            if (mathematicalOperator.Operator.IndexOf("BETWEEN") > -1)
            {
                // Get Between values.
                string[] arrayBetweenValues = filter.Value.Split([" - "], StringSplitOptions.None);

                if (!mathematicalOperator.Operator.StartsWith(" "))
                {
                    filterString += " ";
                }

                // Use "ISNULL(field, 'value')" in the SQL WHERE clause for correct comparisons of time.
                // Subtract 1 day to make the under part inclusive in the comparison.
                DateTimeOffset under = DateTimeOffset.Parse(arrayBetweenValues[0], System.Globalization.CultureInfo.InvariantCulture);
                filterString += string.Format(mathematicalOperator.Operator.Replace("FIELD", "2"), "'" + MakeStringSafeForTSql(arrayBetweenValues[0]) + "'", "'" + MakeStringSafeForTSql(arrayBetweenValues[1]) + "'", $"ISNULL({FormatEventField(resourceDetail)}, '{MakeStringSafeForTSql(under.AddDays(-1).ToString("o", System.Globalization.CultureInfo.InvariantCulture))}')");
            }
            else if (mathematicalOperator.Operator.IndexOf("{FIELD}") > -1)
            {
                // Check if the mathematicalOperator.Operator need to show every => RegEx {FIELD}\sIS\sNULL
                // Add a space in the operator to divide the field from the operator
                if (!mathematicalOperator.Operator.StartsWith(" "))
                {
                    filterString += " ";
                }

                if (mathematicalOperator.Operator.IndexOf("IS NULL") > -1 || mathematicalOperator.Operator.IndexOf("IS NOT NULL") > -1)
                {
                    filterString += string.Format(mathematicalOperator.Operator.Replace("FIELD", "0"), FormatEventField(resourceDetail));
                }
                else
                {
                    filterString += string.Format(mathematicalOperator.Operator.Replace("FIELD", "1"),
                        Parameterize(filter, mathematicalOperator, parameters),
                        FormatEventField(resourceDetail));
                }
            }
            else if (mathematicalOperator.Operator.IndexOf("{0}") > -1)
            {
                string _escape = string.Empty;

                // Parameterize() intentionally won't enclose in single quotes because a LIKE operator requires enclosing the entire string (not just the parameter) in quotes.
                string parameterString;

                if (dataType == KnownSearchFieldDataTypes.LongInteger || dataType == KnownSearchFieldDataTypes.Integer || dataType == KnownSearchFieldDataTypes.BitwiseInteger || dataType == KnownSearchFieldDataTypes.DateTimeWithOffset)
                {
                    parameterString = Parameterize(filter, mathematicalOperator, parameters);
                }
                else
                {
                    // Parameterize() intentionally won't enclose in single quotes because a LIKE operator requires enclosing the entire string (not just the parameter) in quotes.
                    parameterString = Parameterize(filter, mathematicalOperator, parameters);

                    // If the parameter contains wildcard characters, escape them and use the ESCAPE escape character.
                    if (parameterString.Contains("%") || parameterString.Contains("_"))
                    {
                        _escape = " ESCAPE '\\'";

                        // Replace any characters before the normal SQL replace operation.
                        parameterString = parameterString.Replace(@"\", @"\\").Replace("%", "\\%").Replace("_", "\\_").Replace("[", "\\[");
                    }
                }

                // We need to convert the string to a format operator.
                string formatString = string.Format(mathematicalOperator.Operator, parameterString);
                filterString += $" {FormatEventField(resourceDetail)}{formatString}{_escape}";
            }
            else
            {
                // Add a space in the operator to divide the field from the operator.
                filterString += $" {FormatEventField(resourceDetail)}{mathematicalOperator.Operator}{Parameterize(filter, mathematicalOperator, parameters)}";
            }

            sqlFilter = filterString;
        }

        return sqlFilter;
    }

    private object FormatEventField(ResourceDetail resourceDetail)
    {
        return resourceDetail.ResourceDetailId == 1 || resourceDetail.ResourceDetailId == 7
            ? "[ME].[" + resourceDetail.Name + "]"
            : "[R].[" + resourceDetail.Name + "]";
    }

    static internal string MakeStringSafeForTSql(string searchValue)
    {
        return searchValue.Replace("'", "''");
    }

    /// <summary>
    /// Specific filters are available for Log Search Functionality.
    /// First used functionality is the LogStatusCodeFilter.
    /// </summary>
    internal string AddWhereCauseFilters(SearchParameters searchParameters, LogDatabase logDatabase, List<string> parameters)
    {
        var whereClause = FiltersRecursive(searchParameters.FilterGroups, logDatabase, parameters);

        return !string.IsNullOrWhiteSpace(whereClause.Replace("()", string.Empty))
            ? $"\r\nAND ({whereClause})"
            : string.Empty;
    }

    internal string JoinResources(LogDatabase logDatabase, SearchParameters searchParameters)
    {
        var join = new StringBuilder();
        join.Append($"\r\n JOIN @resources AS [RT] ON [RT].[ResourceId] = [ME].[ResourceId]");
        return join.ToString();
    }

    internal string GetIMLogDatabase_MonitorEvents(LogDatabase logDatabase)
    {
        return FormatLogDatabaseString(logDatabase, "[MonitorEvents] AS [ME]");
    }

    /// <summary>
    /// Excludes the null values.
    /// </summary>
    /// <param name="groupBy">The group by.</param>
    /// <returns>System.String.</returns>
    /// <exception cref="Exception"></exception>
    internal String ExcludeNullValues(SearchGroupBy groupBy)
    {
        if (groupBy.Type == FilterType.ResourceDetail)
        {
            // EventField

            var resourceDetail = this._resourceDetailsContext.SelectById(groupBy.Id);
            return $" AND {FormatEventField(resourceDetail)} IS NOT NULL";
        }
        throw new Exception($"Bad groupBy type. Id: {groupBy.Id}");
    }
}
