/*
 * Builds SQL text for searching log databases: a table reference that is either local or prefixed
 * with the log server, and a WHERE fragment generated from a tree of filter groups. The
 * constructor records the configuration server taken from the connection string and loads the
 * mathematical operators once. AddWhereClauseFilters starts FiltersRecursive, which walks the
 * groups depth-first, writes into one shared StringBuilder, and hands each filter and the caller's
 * parameter list to CreateSQLFromFilter. Parameterize adds values to that list and returns @valueN
 * placeholders, where N is the entry's 1-based position. RecursiveContains searches the same tree
 * breadth-first for a filter that matches a predicate.
 */
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Sql;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.Search;
using Gallerel.Libraries.Models.Generic.Base.SQL;
using Newtonsoft.Json;
using System.Text;

namespace Gallerel.Libraries.DAL.Log.Helpers;

public partial class BaseLogDatabaseHelper
{
    internal ServerInstance gallerelConfigDatabaseServer;
    internal string _connectionString;
    internal MathematicalOperators _mathematicalOperatorsContext;
    internal List<MathematicalOperator> _mathematicalOperators;

    internal BaseLogDatabaseHelper(string connectionString, string currentUser)
    {
        var builder = new SqlConnectionStringBuilder(connectionString);
        // DataSource is the server part of the connection string, for example "db01\SALES". It is
        // kept so that log server names can be compared with it later.
        this.gallerelConfigDatabaseServer = builder.DataSource;

        _mathematicalOperatorsContext = new MathematicalOperators(connectionString, currentUser);
        // The operator list is read once here and cached for the lifetime of this helper.
        _mathematicalOperators = _mathematicalOperatorsContext.SelectAll();

        _connectionString = connectionString;
    }

    internal string FormatLogDatabaseString(LogDatabase logDatabase, string tableAs)
    {
        ServerInstance logServer = logDatabase.Server;

        // Check for Always On Availability Group configuration
        var managerSettingsStore = new MicrosoftSqlServerManager(_connectionString);
        var availabilityGroup = managerSettingsStore.GetAvailabilityGroup();
        bool shouldUseCurrentDatabase = false;

        // The server-name comparison only happens when an availability group is reported;
        // otherwise shouldUseCurrentDatabase stays false.
        if (availabilityGroup != null)
        {
            // If log database server matches the configuration database server, use current connection's database
            // This handles cases where the log database was configured with a server name that resolves to the same AG
            shouldUseCurrentDatabase = Strings.Compare(this.gallerelConfigDatabaseServer.ToStringWithoutPortConfig(), logServer, true);
        }

        // The three-part local form is chosen when the availability-group match succeeds, when the
        // log server is plain "localhost" with no instance, or when it is "localhost\X" and X is
        // the configuration server's instance. For example, config "db01\SALES" and log
        // "localhost\SALES" select the local form.
        if (shouldUseCurrentDatabase || (!logServer.HasInstance() && Strings.Compare(logServer.GetHost(), "localhost", true)) ||
            (logServer.HasInstance() && this.gallerelConfigDatabaseServer.HasInstance() && Strings.Compare(logServer, $@"localhost\{this.gallerelConfigDatabaseServer.GetInstance()}", true)))
        {
            // Each "]" is doubled so the database name stays inside its brackets. tableAs is
            // appended unchanged, so the caller supplies the table name and any alias. NOLOCK
            // reads without taking shared locks.
            return $@"[{logDatabase.Database?.Replace("]", "]]")}].[dbo].{tableAs} WITH (NOLOCK)";
        }

        // The server name becomes the first part of a four-part name, so the query runs through
        // that server rather than the current database.
        return $@"[{logDatabase.Server?.Replace("]", "]]")}].[{logDatabase.Database?.Replace("]", "]]")}].[dbo].{tableAs} WITH (NOLOCK)";

    }

    internal string AddWhereClauseFilters(SearchParameters searchParameters, LogDatabase logDatabase, List<string> parameters)
    {
        string result = this.FiltersRecursive(searchParameters.FilterGroups, logDatabase, parameters);

        if (!String.IsNullOrWhiteSpace(result))
        {
            // The leading AND lets the fragment follow an existing WHERE condition. Nothing is
            // returned when no group has filters.
            return String.Format("\r\nAND ({0})", result);
        }
        else
        {
            return String.Empty;
        }
    }

    /// <summary>
    /// The top-level call passes no builder and gets the text back. Nested calls write into the
    /// parent's builder and return an empty string.
    /// </summary>
    internal string FiltersRecursive(List<FilterGroup> filterGroups, LogDatabase logDatabase, List<string> parameters, StringBuilder result = null)
    {
        if (filterGroups == null || filterGroups.Count == 0)
        {
            return string.Empty;
        }

        var isRoot = false;
        if (result == null)
        {
            result = new StringBuilder();
            isRoot = true;
        }

        bool isFirstGroup = true;
        foreach (var filterGroup in filterGroups)
        {
            bool hasFilters = (filterGroup.Filters != null && filterGroup.Filters.Count > 0);
            // GroupHasContent skips nested groups that are empty at every depth, so they emit no
            // "()" and no stray operator.
            bool hasFilterGroups = (filterGroup.FilterGroups != null && filterGroup.FilterGroups.Any(GroupHasContent));
            bool hasConditions = hasFilters || hasFilterGroups;

            // Ensure operator appears *before* the group, except the first
            if (hasConditions)
            {
                if (!isFirstGroup)
                {
                    // AppendLogicalOperator writes AND for operator id 1 and OR for any other id.
                    AppendLogicalOperator(filterGroup.LogicalOperatorId);
                }
                isFirstGroup = false;
            }

            if (hasFilters)
            {
                result.Append("(");
                bool firstInGroup = true;

                foreach (var filter in filterGroup.Filters)
                {
                    if (!firstInGroup)
                    {
                        AppendLogicalOperator(filter.LogicalOperatorId);
                    }
                    firstInGroup = false;

                    result.Append(this.CreateSQLFromFilter(filter, logDatabase, parameters));
                }

                result.Append(")");
            }

            if (hasFilterGroups)
            {
                if (hasFilters)
                {
                    // The first subgroup's operator joins the group's own filters to its
                    // subgroups. Example: filters A and B (B with id 1) plus one subgroup with id
                    // 2 holding C give "(A AND B) OR ((C))".
                    AppendLogicalOperator(filterGroup.FilterGroups.First().LogicalOperatorId);
                }

                result.Append("(");
                this.FiltersRecursive(filterGroup.FilterGroups, logDatabase, parameters, result);
                result.Append(")");
            }
        }

        if (isRoot)
        {
            return result.ToString();
        }
        else
        {
            return string.Empty;
        }

        // Helper to append logical operators
        void AppendLogicalOperator(int logicalOperatorId)
        {
            if (logicalOperatorId == 1)
            {
                result.Append(" AND ");
            }
            else
            {
                result.Append(" OR ");
            }
        }

    }

    /// <summary>
    /// True when the group holds a filter, directly or in any nested subgroup.
    /// </summary>
    private static bool GroupHasContent(FilterGroup fg)
    {
        return (fg.Filters != null && fg.Filters.Count > 0)
               || (fg.FilterGroups != null && fg.FilterGroups.Any(GroupHasContent));
    }

    protected internal string Parameterize(Filter f, MathematicalOperator op, List<string> parameters)
    {
        // Handle "IN (...)" case separately to prevent incorrect quotes
        if (op.Operator.IndexOf(" IN (") > -1)
        {
            // f.Value must be a JSON array of strings. With two parameters already in the list,
            // ["a","b"] becomes "@value3,@value4".
            var valuesToParameterize = JsonConvert.DeserializeObject<List<string>>(f.Value);

            for (var i = 0; i < valuesToParameterize.Count(); i++)
            {
                parameters.Add(valuesToParameterize[i]);
                valuesToParameterize[i] = $"@value{parameters.Count}";
            }

            return String.Join(",", valuesToParameterize); // No extra quotes
        }

        return Parameterize(f.Value, parameters);
    }

    protected internal string Parameterize(string value, List<string> parameters)
    {
        parameters.Add(value);
        // The placeholder number is the list count after the add, so the first value in an empty
        // list becomes "@value1".
        return $"@value{parameters.Count}";
    }

    internal bool RecursiveContains(List<FilterGroup> filterGroup, Func<Filter, bool> containsFunc)
    {
        if (filterGroup == null || filterGroup.Count == 0)
        {
            return false;
        }

        // The copy lets nested groups be appended without changing the caller's list. The loop
        // re-reads the count, so the growing list is scanned breadth-first.
        List<FilterGroup> group = filterGroup.ToList();

        for (var i = 0; i < group.Count(); i++)
        {
            var currentGroup = group[i];

            // Subgroups are queued only when a group's own filters are null or none of them match;
            // the first match returns true at once.
            if (currentGroup.Filters != null && currentGroup.Filters.Any(containsFunc)) { return true; }
            else if (currentGroup.FilterGroups != null) { group.AddRange(currentGroup.FilterGroups); }
        }

        return false;
    }

}
