/*
 * Builds the SQL pieces that log searches need. Each log table is named either with its database
 * alone or with its server too, for a linked-server hop, depending on whether that database is on
 * the config instance or is being queried from its own server. Nested filter groups become a
 * parenthesized WHERE fragment. Their values are collected in a shared list as positional
 * placeholders @value1, @value2 and so on. NamedOnTheirOwnServer scopes which databases count as
 * local while a builder delegate runs. Whether a server/database pair is on the config instance is
 * resolved once and then cached.
 */
using System.Text;

using Newtonsoft.Json;

using Gallerel.Libraries.Common.Data;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Sql;

using Gallerel.Libraries.DAL.Config;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.MessageProcessing;
using Gallerel.Libraries.Model.Log.Search;

using Gallerel.Libraries.Models.Generic.Base.SQL;

namespace Gallerel.Libraries.DAL.Log.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class BaseLogDatabaseHelper
    {
        #region EndPoints

        /// <summary>
        /// Takes the config server from the connection string's data source and loads all
        /// mathematical operators once, so building filters needs no more queries for them.
        /// </summary>
        internal BaseLogDatabaseHelper(string connectionString, string currentUser)
        {
            var builder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(connectionString);
            this.gallerelConfigDatabaseServer = (ServerInstance)builder.DataSource;
            this._mathematicalOperatorsContext = new MathematicalOperators(connectionString, currentUser);
            this._mathematicalOperators = this._mathematicalOperatorsContext.SelectAll();
            this._connectionString = connectionString;
        }

        #endregion

        #region Cross server execution (Branch search)

        /// <summary>
        /// Allowed only when NeverOnItsOwnServer is false, the database is not on the config
        /// instance, searches may run on log database servers, and that server accepts remote calls
        /// of the given form.
        /// </summary>
        internal bool CanRunOnItsOwnServer(LogDatabase logDatabase, RemoteSearchForm form = RemoteSearchForm.Branch)
        {
            return !this.NeverOnItsOwnServer 
                && !this.IsOnConfigInstance(logDatabase) 
                && LogDatabaseLocation.SearchesMayRunOnLogDatabaseServers(this._connectionString) 
                && LogDatabaseLocation.AcceptsRemoteCalls(this._connectionString, logDatabase.Server, form);
        }

        /// <summary>
        /// When true, CanRunOnItsOwnServer always returns false.
        /// </summary>
        internal bool NeverOnItsOwnServer { get; set; }

        internal bool IsReadOnConfigInstance(LogDatabase logDatabase)
        {
            return this.IsOnConfigInstance(logDatabase) || LogDatabaseLocation.IsOwnServerName(this._connectionString, logDatabase.Server);
        }

        internal T NamedOnItsOwnServer<T>(LogDatabase logDatabase, Func<T> build)
        {
            return this.NamedOnTheirOwnServer(new[] { logDatabase }, build);
        }

        /// <summary>
        /// Swaps in the given databases as the locally named set while build runs, then restores
        /// the previous set in finally, even when build throws, so nested calls unwind correctly.
        /// </summary>
        internal T NamedOnTheirOwnServer<T>(IReadOnlyCollection<LogDatabase> logDatabases, Func<T> build)
        {
            var previous = this._namedOnTheirOwnServer;
            this._namedOnTheirOwnServer = logDatabases;
            try
            {
                return build();
            }
            finally
            {
                this._namedOnTheirOwnServer = previous;
            }
        }

        /// <summary>
        /// True only while a NamedOn call is running with a non-empty collection.
        /// </summary>
        internal bool IsBuildingForAnotherServer => this._namedOnTheirOwnServer.Count > 0;

        /// <summary>
        /// Matching uses ReferenceEquals, so only the same instance passed to NamedOnTheirOwnServer
        /// counts, and an equal copy still gets the server prefix. Example: Server S1, Database
        /// Logs and tableAs "[Events] e" off the config instance give [S1].[Logs].[dbo].[Events] e
        /// WITH (NOLOCK). On the config instance they give [Logs].[dbo].[Events] e WITH (NOLOCK).
        /// </summary>
        internal string FormatLogDatabaseString(LogDatabase logDatabase, string tableAs)
        {
            return this._namedOnTheirOwnServer.Any(
                    named => ReferenceEquals(
                        named,
                        logDatabase))
                || this.IsOnConfigInstance(logDatabase)
                ? $"[{EscapeIdentifier(logDatabase.Database)}].[dbo].{tableAs} WITH (NOLOCK)"
                : $"[{EscapeIdentifier(logDatabase.Server)}].[{EscapeIdentifier(logDatabase.Database)}].[dbo].{tableAs} WITH (NOLOCK)";
        }

        /// <summary>
        /// Doubles each closing bracket so the name stays inside its brackets, e.g. a]b becomes
        /// a]]b. A null value stays null.
        /// </summary>
        private static string EscapeIdentifier(string value)
        {
            return value?.Replace("]", "]]");
        }

        private bool IsOnConfigInstance(LogDatabase logDatabase)
        {
            // The server and database are joined with a newline and compared ignoring case, so
            // each pair is resolved once per helper and later calls reuse the cached answer,
            // including false.
            var key = $"{logDatabase.Server}\n{logDatabase.Database}";
            if (!this._isOnConfigInstance.TryGetValue(key, out var result))
            {
                result = this.IsNamedAsConfigServer(logDatabase)
                         || LogDatabaseLocation.IsOnConfigInstance(this._connectionString, logDatabase.Server, logDatabase.Database);
                this._isOnConfigInstance[key] = result;
            }

            return result;
        }

        private bool IsNamedAsConfigServer(LogDatabase logDatabase)
        {
            ServerInstance server = (ServerInstance)logDatabase.Server;
            // Matches when the server is a bare localhost with no instance, when it is localhost
            // with the config server's instance name, or when the config server is in an
            // availability group and its name without the port equals this server.
            return (!server.HasInstance() && Strings.Compare(server.GetHost(), "localhost", true))
                   || (server.HasInstance()
                       && this.gallerelConfigDatabaseServer.HasInstance()
                       && Strings.Compare((string)server, $"localhost\\{this.gallerelConfigDatabaseServer.GetInstance()}", true))
                   || (new MicrosoftSqlServerManager(this._connectionString).GetAvailabilityGroup() != null
                       && Strings.Compare(this.gallerelConfigDatabaseServer.ToStringWithoutPortConfig(), (string)server, true));
        }

        private readonly Dictionary<string, bool> _isOnConfigInstance = new(StringComparer.OrdinalIgnoreCase);

        internal string _connectionString;

        internal ServerInstance gallerelConfigDatabaseServer;

        private IReadOnlyCollection<LogDatabase> _namedOnTheirOwnServer = Array.Empty<LogDatabase>();

        #endregion

        #region CRUD

        /// <summary>
        /// Returns an empty string when the filters produce no SQL. Otherwise it returns the
        /// fragment prefixed by a line break and AND, ready to follow an existing condition.
        /// </summary>
        internal string AddWhereClauseFilters(SearchParameters searchParameters, LogDatabase logDatabase, List<string> parameters) 
        {
            string filtersSQLString =
                this.FiltersRecursive(searchParameters.FilterGroups, logDatabase, parameters, null);

            return string.IsNullOrWhiteSpace(filtersSQLString)
                ? string.Empty
                : $"\r\nAND ({filtersSQLString})";
        }

        /// <summary>
        /// The top-level call, where result is null, owns the builder and returns the SQL;
        /// recursive calls write into the caller's builder and return an empty string. Groups with
        /// neither filters nor subgroups are skipped and add no connector. Operator id 1 gives AND
        /// and any other id gives OR. Example: group G1 holds f1 and f2 (f2 has id 2), and G2 has
        /// id 1 and holds f3; the result is (f1 OR f2) AND (f3).
        /// </summary>
        internal string FiltersRecursive(List<FilterGroup> filterGroups, LogDatabase logDatabase, List<string> parameters, StringBuilder result = null)
        {
            void AppendLogicalOperator(int logicalOperatorId)
            {
                result.Append(logicalOperatorId == 1 ? " AND " : " OR ");
            }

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

            var isFirstInGroup = true;
            foreach (FilterGroup fg in filterGroups)
            {
                bool hasFilters = fg.Filters != null && fg.Filters.Count > 0;
                bool hasFilterGroups = fg.FilterGroups != null && fg.FilterGroups.Any(GroupHasContent);
                // The first group with content gets no leading operator. Each later group supplies
                // its own operator id.
                if (hasFilters || hasFilterGroups)
                {
                    if (!isFirstInGroup)
                    {
                        AppendLogicalOperator(fg.LogicalOperatorId);
                    }

                    isFirstInGroup = false;
                }

                if (hasFilters)
                {
                    result.Append("(");
                    var isFirstFilter = true;
                    foreach (Filter f in fg.Filters)
                    {
                        if (!isFirstFilter)
                        {
                            AppendLogicalOperator(f.LogicalOperatorId);
                        }

                        isFirstFilter = false;
                        result.Append(this.CreateSQLFromFilter(f, logDatabase, parameters));
                    }

                    result.Append(")");
                }

                if (hasFilterGroups)
                {
                    // Joins the filter block to the nested block using the first subgroup's
                    // operator. That subgroup is first inside the recursive call, so its operator
                    // is not written a second time.
                    if (hasFilters)
                    {
                        AppendLogicalOperator(fg.FilterGroups.First().LogicalOperatorId);
                    }

                    result.Append("(");
                    this.FiltersRecursive(fg.FilterGroups, logDatabase, parameters, result);
                    result.Append(")");
                }
            }

            return isRoot ? result.ToString() : string.Empty;
        }

        /// <summary>
        /// Turns one filter into SQL; each search with filters overrides it.
        /// </summary>
        protected internal virtual string CreateSQLFromFilter(Filter filter, LogDatabase logDatabase, List<string> parameters)
            => throw new NotSupportedException($"{this.GetType().Name} does not filter on {filter.FilterType}.");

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
            // Is IN (@value1, @value2, @value2)?
            if (op.Operator.IndexOf(" IN (") > -1)
            {
                // The value is read as a JSON array of strings, and each element becomes its own
                // placeholder. With two values already collected, ["a","b"] adds a and b and
                // returns @value3,@value4.
                List<string> deserializeObject = JsonConvert.DeserializeObject<List<string>>(f.Value);

                for (var i = 0; i < deserializeObject.Count(); i++)
                {
                    // Adding Every Value into @parameters with Parameterize - this assigns a number i.e. @value1 - @value25
                    // So we need to keep track of what value number the values has in the list that becomes part of e.g @value45
                    parameters.Add(deserializeObject[i]);
                    // The placeholder number is the list count just after adding, i.e. the value's
                    // 1-based position, so values must be bound in list order.
                    deserializeObject[i] = $"@value{parameters.Count}";
                }

                return string.Join(",", deserializeObject);
            }

            return this.Parameterize(f.Value, parameters);
        }

        protected internal string Parameterize(string value, List<string> parameters)
        {
            parameters.Add(value);
            // An empty list yields @value1.
            return $"@value{parameters.Count}";
        }

        internal bool RecursiveContains(List<FilterGroup> filterGroup, Func<Filter, bool> containsFunc)
        {
            if (filterGroup == null || filterGroup.Count == 0)
            {
                return false;
            }

            // Walks the groups breadth-first, with no recursion, by appending subgroups to a copy
            // of the list, so the caller's list is left unchanged. The walk stops at the first
            // filter that matches.
            var flattenedFilterGroups = filterGroup.ToList();

            for (var i = 0; i < flattenedFilterGroups.Count(); i++)
            {
                FilterGroup fg = flattenedFilterGroups[i];
                if (fg.Filters != null && fg.Filters.Any(containsFunc))
                {
                    return true;
                }

                if (fg.FilterGroups != null)
                {
                    flattenedFilterGroups.AddRange(fg.FilterGroups);
                }
            }

            return false;
        }

        internal MathematicalOperators _mathematicalOperatorsContext;

        /// <summary>
        /// Filled once in the constructor from SelectAll and not refreshed anywhere in this class.
        /// </summary>
        internal List<MathematicalOperator> _mathematicalOperators;

        #endregion
    }
}
