using Dapper;

using Microsoft.Data.SqlClient;

using Gallerel.Libraries.Model.Config.Interfaces;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Gallerel.Libraries.Model.Config;
using System.Data;
using System.Data.Common;
using System.Transactions;
using static Dapper.SqlMapper;

namespace Gallerel.Libraries.DAL.Base
{
    /// <summary>
    /// Base class for data access components.
    /// DataAccess is the abstract base class for DAL components. The class enables
    /// access to stored procedures and tables in the Gallerel DB. Open connection, access data
    /// and then close the connection when finished.
    /// </summary>
    public abstract class DataAccess
    {
        // Default timeout for ADO.NET commands (seconds). 0 = unlimited.
        protected const int DefaultCommandTimeoutSeconds = 300; // 5 minutes

        protected SqlDataReader? SqlDataReader;

        protected string? DatabaseServerName;
        protected string? DatabaseName;

        protected readonly string connectionString;
        protected readonly string currentUser;

        /// <summary>
        /// A flag to check if we are on a cloud server.
        /// </summary>
        protected bool isCloudServer;

        /// <summary>
        /// Initialise the object with a connection string.
        /// </summary>
        /// <param name="connectionString">The DB connection string.</param>
        protected DataAccess(string connectionString)
        {
            this.connectionString = connectionString;
            this.isCloudServer = IsAzureCloudServer(this.connectionString);
        }

        /// <summary>
        /// Initialise the object with a connection string and user.
        /// </summary>
        /// <param name="connectionString">The DB connection string.</param>
        /// <param name="currentUser"></param>
        protected DataAccess(string connectionString, string currentUser)
        {
            this.connectionString = connectionString;
            this.currentUser = currentUser;
            this.isCloudServer = IsAzureCloudServer(this.connectionString);
        }

        /// <summary>
        /// Executes a stored procedure (Synchronous).
        /// </summary>
        /// <param name="dynamicParameters">The parameters.</param>
        /// <param name="procedureName">The name of the stored procedure</param>
        /// <exception cref="System.Exception"></exception>
        protected void ExecuteWithLongTimeout(DynamicParameters dynamicParameters, string procedureName)
        {
            // Store procedures with longer timeout
            using (var scope = new TransactionScope(TransactionScopeOption.Suppress))
            {
                using (DbConnection connection = this.CreateConnection())
                {
                    // 180 minutes gives 10800 seconds for the command timeout.
                    _ = connection.Execute(procedureName, dynamicParameters, null, (int)TimeSpan.FromMinutes(180).TotalSeconds, CommandType.StoredProcedure);
                }
                scope.Complete();
            }
        }

        /// <summary>
        /// Execute and count the affected rows in the database. Extra long timeout.
        /// </summary>
        /// <param name="dynamicParameters"></param>
        /// <param name="procedureName"></param>
        /// <returns></returns>
        protected int CountWithLongTimeout(DynamicParameters dynamicParameters, string procedureName)
        {
            int CountOfRows = 0;
            // Store procedures with longer timeout
            using (DbConnection connection = this.CreateConnection())
            {
                // The procedure must return at least one row whose first column is an int; First
                // throws on an empty result. With buffered false, only the first row is read
                // before the connection is disposed.
                CountOfRows = connection.Query<int>(procedureName, dynamicParameters, null, buffered: false, commandTimeout: (int)TimeSpan.FromMinutes(180).TotalSeconds, commandType: CommandType.StoredProcedure).First();
            }
            return CountOfRows;
        }

        /// <summary>
        /// Count using stored procedure
        /// </summary>
        /// <param name="dynamicParameters"></param>
        /// <param name="procedureName"></param>
        /// <returns></returns>
        protected int Count(DynamicParameters dynamicParameters, string procedureName)
        {
            int CountOfRows = 0;
            using (DbConnection connection = this.CreateConnection())
            {
                // Same contract as CountWithLongTimeout, limited to the default 300 second
                // timeout.
                CountOfRows = connection.Query<int>(procedureName, dynamicParameters, null, buffered: false, commandTimeout: DefaultCommandTimeoutSeconds, commandType: CommandType.StoredProcedure).First();
            }
            return CountOfRows;
        }

        /// <summary>
        /// Executes a stored procedure and opens and closes the connection when done (Synchronous).
        /// </summary>
        /// <param name="dynamicParameters">The parameters.</param>
        /// <param name="procedureName">The name of the stored procedure</param>
        /// <exception cref="System.Exception"></exception>
        protected void Execute(DynamicParameters dynamicParameters, string procedureName)
        {
            using (DbConnection connection = this.CreateConnection())
            {
                _ = connection.Execute(procedureName, dynamicParameters, null, commandTimeout: DefaultCommandTimeoutSeconds, commandType: CommandType.StoredProcedure);
            }
        }


        /// <summary>
        /// Executes a stored procedure with return value
        /// </summary>
        /// <param name="dynamicParameters"></param>
        /// <param name="procedureName"></param>
        /// <returns></returns>
        protected int ExecuteAndCount(DynamicParameters dynamicParameters, string procedureName)
        {
            using DbConnection connection = this.CreateConnection();
            // Passing null as the timeout leaves the provider default in force, not
            // DefaultCommandTimeoutSeconds. The value returned is the affected row count reported
            // by the server, which is -1 when the procedure sets NOCOUNT ON.
            return connection.Execute(procedureName, dynamicParameters, null, null, CommandType.StoredProcedure);
        }

        /// <summary>
        /// Executes a stored procedure and returns a List of type T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dynamicParameters">The parameters.</param>
        /// <param name="procedureName">The name of the stored procedure</param>
        /// <returns>A list of type T object.</returns>
        protected async Task<List<T>> QueryAsync<T>(DynamicParameters dynamicParameters, string procedureName)
        {
            using DbConnection connection = this.CreateConnection();
            // Must be awaited inside this method; returning the task directly would dispose the
            // connection before the query runs.
            return await this.QueryAsync<T>(
                dynamicParameters,
                procedureName,
                connection)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Executes a stored procedure and returns a List of type T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dynamicParameters">The parameters.</param>
        /// <param name="procedureName">The name of the stored procedure</param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <returns>A list of type T object.</returns>
        protected async Task<List<T>> QueryAsync<T>(
            DynamicParameters dynamicParameters,
            string procedureName,
            DbConnection connection,
            DbTransaction? transaction = null)
        {
            IEnumerable<T> rows = await connection.QueryAsync<T>(
                    procedureName,
                    dynamicParameters,
                    transaction,
                    commandTimeout: DefaultCommandTimeoutSeconds,
                    commandType: CommandType.StoredProcedure)
                  .ConfigureAwait(false);

            // Materialises the rows so the list stays usable after the caller disposes the
            // connection.
            return rows.ToList();
        }


        /// <summary>
        /// Executes a stored procedure using <see cref="SqlMapper.QueryFirstOrDefaultAsync{T}"/> 
        /// and returns the first result or <c>null</c> if no rows are returned.
        /// </summary>
        /// <typeparam name="T">The type to map each row to.</typeparam>
        /// <param name="dynamicParameters">The parameters to pass to the stored procedure.</param>
        /// <param name="procedureName">The name of the stored procedure to execute.</param>
        /// <returns>
        /// A task representing the asynchronous operation, with the first matching record of type <typeparamref name="T"/>, or <c>null</c>.
        /// </returns>
        protected async Task<T?> QueryFirstOrDefaultAsync<T>(DynamicParameters dynamicParameters, string procedureName)
        {
            using DbConnection connection = this.CreateConnection();
            return await this.QueryFirstOrDefaultAsync<T>(dynamicParameters, procedureName, connection).ConfigureAwait(false);
        }

        /// <summary>
        /// Executes a stored procedure using <see cref="SqlMapper.QueryFirstOrDefaultAsync{T}"/> 
        /// and returns the first result or <c>null</c> if no rows are returned.
        /// </summary>
        /// <typeparam name="T">The type to map each row to.</typeparam>
        /// <param name="dynamicParameters">The parameters to pass to the stored procedure.</param>
        /// <param name="procedureName">The name of the stored procedure to execute.</param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <returns>
        /// A task representing the asynchronous operation, with the first matching record of type <typeparamref name="T"/>, or <c>null</c>.
        /// </returns>
        protected async Task<T?> QueryFirstOrDefaultAsync<T>(
            DynamicParameters dynamicParameters,
            string procedureName,
            DbConnection connection,
            DbTransaction? transaction = null)
        {
            return await connection.QueryFirstOrDefaultAsync<T>(
                    procedureName,
                    dynamicParameters,
                    transaction,
                    commandTimeout: DefaultCommandTimeoutSeconds,
                    commandType: CommandType.StoredProcedure)
                  .ConfigureAwait(false);
        }

        /// <summary>
        /// Executes a stored procedure using <see cref="SqlMapper.QuerySingleAsync{T}"/> 
        /// and returns the single expected result. Throws if no records or more than one record are found.
        /// </summary>
        /// <typeparam name="T">The type to map the result to.</typeparam>
        /// <param name="dynamicParameters">The parameters to pass to the stored procedure.</param>
        /// <param name="procedureName">The name of the stored procedure to execute.</param>
        /// <returns>
        /// A task representing the asynchronous operation, with a single result of type <typeparamref name="T"/>.
        /// </returns>
        protected async Task<T> QuerySingleAsync<T>(DynamicParameters dynamicParameters, string procedureName)
        {
            using DbConnection connection = this.CreateConnection();
            return await this.QuerySingleAsync<T>(dynamicParameters, procedureName, connection).ConfigureAwait(false);
        }


        /// <summary>
        /// Executes a stored procedure using <see cref="SqlMapper.QuerySingleAsync{T}"/> 
        /// and returns the single expected result. Throws if no records or more than one record are found.
        /// </summary>
        /// <typeparam name="T">The type to map the result to.</typeparam>
        /// <param name="dynamicParameters">The parameters to pass to the stored procedure.</param>
        /// <param name="procedureName">The name of the stored procedure to execute.</param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <returns>
        /// A task representing the asynchronous operation, with a single result of type <typeparamref name="T"/>.
        /// </returns>
        protected async Task<T> QuerySingleAsync<T>(
            DynamicParameters dynamicParameters,
            string procedureName,
            DbConnection connection,
            DbTransaction? transaction = null)
        {
            return await connection.QuerySingleAsync<T>(
                    procedureName,
                    dynamicParameters,
                    transaction,
                    commandTimeout: DefaultCommandTimeoutSeconds,
                    commandType: CommandType.StoredProcedure)
                  .ConfigureAwait(false);
        }



        /// <summary>
        /// Executes a stored procedure using <see cref="SqlMapper.ExecuteScalarAsync{T}"/> 
        /// and returns a single scalar value (such as a count or first column of the first row).
        /// </summary>
        /// <typeparam name="T">The scalar value type to return (e.g., int, string).</typeparam>
        /// <param name="dynamicParameters">The parameters to pass to the stored procedure.</param>
        /// <param name="procedureName">The name of the stored procedure to execute.</param>
        /// <returns>
        /// A task representing the asynchronous operation, with the scalar result as type <typeparamref name="T"/>.
        /// </returns>
        protected async Task<T> ExecuteScalarAsync<T>(DynamicParameters dynamicParameters, string procedureName)
        {
            using DbConnection connection = this.CreateConnection();
            return await this.ExecuteScalarAsync<T>(dynamicParameters, procedureName, connection).ConfigureAwait(false);
        }

        /// <summary>
        /// Executes a stored procedure using <see cref="SqlMapper.ExecuteScalarAsync{T}"/> 
        /// and returns a single scalar value (such as a count or first column of the first row).
        /// </summary>
        /// <typeparam name="T">The scalar value type to return (e.g., int, string).</typeparam>
        /// <param name="dynamicParameters">The parameters to pass to the stored procedure.</param>
        /// <param name="procedureName">The name of the stored procedure to execute.</param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <returns>
        /// A task representing the asynchronous operation, with the scalar result as type <typeparamref name="T"/>.
        /// </returns>
        protected async Task<T> ExecuteScalarAsync<T>(
            DynamicParameters dynamicParameters,
            string procedureName,
            DbConnection connection,
            DbTransaction? transaction = null)
        {
            return await connection.ExecuteScalarAsync<T>(
                    procedureName,
                    dynamicParameters,
                    transaction,
                    commandTimeout: DefaultCommandTimeoutSeconds,
                    commandType: CommandType.StoredProcedure)
                  .ConfigureAwait(false);
        }

        /// <summary>
        /// Executes a stored procedure using <see cref="SqlMapper.ExecuteAsync"/>.
        /// </summary>
        /// <param name="dynamicParameters">The parameters to pass to the stored procedure.</param>
        /// <param name="procedureName">The name of the stored procedure to execute.</param>
        /// <returns>
        /// A task representing the asynchronous operation.
        /// </returns>
        protected async Task ExecuteAsync(DynamicParameters dynamicParameters, string procedureName)
        {
            using DbConnection connection = this.CreateConnection();
            await this.ExecuteAsync(dynamicParameters, procedureName, connection).ConfigureAwait(false);
        }


        /// <summary>
        /// Executes a stored procedure using <see cref="SqlMapper.ExecuteAsync"/>.
        /// </summary>
        /// <param name="dynamicParameters">The parameters to pass to the stored procedure.</param>
        /// <param name="procedureName">The name of the stored procedure to execute.</param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <returns>
        /// A task representing the asynchronous operation.
        /// </returns>
        protected async Task ExecuteAsync(
            DynamicParameters dynamicParameters,
            string procedureName,
            DbConnection connection,
            DbTransaction? transaction = null)
        {
            _ = await connection.ExecuteAsync(
                    procedureName,
                    dynamicParameters,
                    transaction,
                    commandTimeout: DefaultCommandTimeoutSeconds,
                    commandType: CommandType.StoredProcedure)
                  .ConfigureAwait(false);
        }



        /// <summary>
        /// Executes a stored procedure using <see cref="SqlMapper.QueryMultipleAsync"/> 
        /// and allows processing of multiple result sets.
        /// </summary>
        /// <typeparam name="TResult">The type returned by the read delegate.</typeparam>
        /// <param name="dynamicParameters">The parameters to pass to the stored procedure.</param>
        /// <param name="procedureName">The name of the stored procedure to execute.</param>
        /// <param name="read">A function delegate to process the result sets from the grid reader.</param>
        /// <returns>A task representing the asynchronous operation, with the result as type <typeparamref name="TResult"/>.</returns>
        protected async Task<TResult> QueryMultipleAsync<TResult>(
            DynamicParameters dynamicParameters,
            string procedureName,
            Func<SqlMapper.GridReader, Task<TResult>> read)
        {
            using DbConnection connection = this.CreateConnection();

            using GridReader grid = await connection.QueryMultipleAsync(
                    procedureName,
                    dynamicParameters,
                    transaction: null,
                    commandTimeout: DefaultCommandTimeoutSeconds,
                    commandType: CommandType.StoredProcedure)
                  .ConfigureAwait(false);

            // The read delegate must consume all the result sets it needs before returning, since
            // the grid and connection are disposed right after.
            return await read(grid).ConfigureAwait(false);
        }


















        /// <summary>
        /// Gets a SqlCommand with connection and stored procedure name.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="storedProcedureName">Name of the stored procedure.</param>
        /// <param name="sqlParameters">The sql parameters.</param>
        /// <returns></returns>
        protected virtual DbCommand GetSqlCommand(DbConnection connection, string storedProcedureName, List<SqlParameter> sqlParameters)
        {
            DbCommand sqlCommand = GetSqlCommand(connection, storedProcedureName);

            foreach (var parameter in sqlParameters)
            {
                sqlCommand.Parameters.Add(parameter);
            }

            return sqlCommand;
        }

        /// <summary>
        /// Gets a SqlCommand with connection and stored procedure name.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="storedProcedureName">Name of the stored procedure.</param>
        /// <returns></returns>
        private static DbCommand GetSqlCommand(DbConnection connection, string storedProcedureName)
        {
            DbCommand sqlCommand = connection.CreateCommand();
            sqlCommand.CommandText = storedProcedureName;
            sqlCommand.CommandType = CommandType.StoredProcedure;
            // Commands built here have no timeout at all, unlike the Dapper helpers, which use
            // DefaultCommandTimeoutSeconds or the 180 minute value.
            sqlCommand.CommandTimeout = 0; // No timeout!

            return sqlCommand;
        }

        /// <summary>
        /// Get an open sql connection.
        /// </summary>
        /// <returns>An open Sql Connection.</returns>
        private SqlConnection GetSqlConnection()
        {
            SqlConnection serverConnection = this.CreateSqlConnection();
            // Callers receive an already open connection, and disposing it through using closes
            // it.
            serverConnection.Open();
            return serverConnection;
        }

        // Friendly with [ExcludeFromCodeCoverage]
        [ExcludeFromCodeCoverage]
        protected virtual DbConnection CreateConnection()
        {
            return this.GetSqlConnection();
        }

        /// <summary>
        /// Returns the connection as a <see cref="SqlConnection"/>.
        /// </summary>
        /// <param name="connection">The active connection.</param>
        /// <returns>The connection as a <see cref="SqlConnection"/>.</returns>
        /// <exception cref="NotSupportedException">The connection is not a <see cref="SqlConnection"/>.</exception>
        protected static SqlConnection AsSqlConnection(DbConnection connection)
        {
            if (connection is not SqlConnection sqlConnection)
            {
                // A null connection also reaches this branch, since the pattern does not match
                // null, and is reported by the name null.
                throw new NotSupportedException($"This operation requires a {nameof(SqlConnection)}, but the active connection is a {connection?.GetType().Name ?? "null"}.");
            }

            return sqlConnection;
        }

        /// <summary>
        /// Creates a <see cref="SqlConnection"/> based on the current configuration.
        /// <para>
        /// If running on an Azure SQL server, the connection string is used directly.
        /// Otherwise, a default SQL Server instance connection is created when no connection string is set.
        /// </para>
        /// </summary>
        /// <returns>A configured <see cref="SqlConnection"/> instance.</returns>
        private SqlConnection CreateSqlConnection()
        {
            // Cloud and non-cloud paths both use the connection string unchanged here.
            if (this.isCloudServer)
            {
                var azureConnection = new SqlConnection(this.connectionString);
                return azureConnection;
            }
            else
            {
                if (string.IsNullOrEmpty(this.connectionString))
                {
                    // Default instance connection
                    var localConnection = new SqlConnection($"Data Source={DatabaseServerName};Initial Catalog={DatabaseName};Integrated Security=SSPI");
                    return localConnection;
                }

                return new SqlConnection(this.connectionString);
            }
        }

        /// <summary>
        /// Executes a query and maps the results to a list of strongly-typed objects.
        /// </summary>
        /// <typeparam name="T">The type to map the results to.</typeparam>
        /// <param name="dynamicParameters">The parameters to pass to the query.</param>
        /// <param name="procedureName">The name of the stored procedure or SQL command.</param>
        /// <param name="connection">The active database connection.</param>
        /// <param name="transaction">Optional database transaction.</param>
        /// <returns>A list of objects of type <typeparamref name="T"/>.</returns>
        protected List<T> Query<T>(DynamicParameters dynamicParameters, string procedureName, DbConnection connection, DbTransaction? transaction = null)
        {
            var resultRows = connection.Query<T>(procedureName, dynamicParameters, transaction, true, commandTimeout: DefaultCommandTimeoutSeconds, commandType: CommandType.StoredProcedure);
            return resultRows.ToList();
        }

        internal List<T> QueryLight<T>(DynamicParameters p, string procedureName)
        {
            using DbConnection connection = this.CreateConnection();
            // Passing default as the timeout leaves the provider default in force rather than
            // DefaultCommandTimeoutSeconds.
            var rows = connection.Query<T>(procedureName, p, null, true, default, CommandType.StoredProcedure);
            return rows.ToList();
        }

        internal DynamicParameters GetDefaultParameters(
            bool includeDeleted = false,
            int numberOfItems = -1,
            int page = -1,
            string filter = "",
            string orderBy = "")
        {
            // The paging parameters are the count parameters plus numberOfItems and page; -1 is
            // passed through as the default for both.
            DynamicParameters parameters = GetDefaultCountParameters(includeDeleted, filter);
            parameters.Add("@numberOfItems", numberOfItems);
            parameters.Add("@page", page);
            // An empty or blank orderBy is left out entirely, so the procedure's own default for
            // the parameter applies.
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                parameters.Add("@orderBy", orderBy);
            }

            return parameters;
        }

        internal DynamicParameters GetDefaultCountParameters(
            bool includeDeleted = false,
            string filter = "")
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@includeDeleted", includeDeleted);
            parameters.Add("@filter", filter);
            return parameters;
        }

        internal DynamicParameters GetDefaultInsertUpdateParameters(StandardItem stdItem, Guid correlationId, bool includeIsActiveAndDeleted = true)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@name", stdItem.Name);
            parameters.Add("@description", stdItem.Description);
            parameters.Add("@webSite", stdItem.WebSite);
            // Leave the flags out when the procedure has no such parameters; Dapper sends every
            // added parameter, and a procedure given an unknown one fails.
            if (includeIsActiveAndDeleted)
            {
                parameters.Add("@isActive", stdItem.IsActive);
                parameters.Add("@isDeleted", stdItem.IsDeleted);
            }
            // currentUser is only set by the two-argument constructor; with the one-argument
            // constructor it is null here.
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);
            return parameters;
        }

        internal DynamicParameters GetDefaultInsertUpdateParameters(MonitorItem mtItemm, Guid correlationId, bool includeIsDeleted = true)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@name", mtItemm.Name);
            parameters.Add("@description", mtItemm.Description);
            parameters.Add("@webSite", mtItemm.WebSite);
            if (includeIsDeleted)
            {
                parameters.Add("@isDeleted", mtItemm.IsDeleted);
            }
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);
            return parameters;
        }

        internal DynamicParameters GetDefaultInsertUpdateParameters(ConfigActiveDeletedItem item, Guid correlationId, bool includeIsDeleted = true)
        {
            DynamicParameters parameters = new DynamicParameters();
            if (includeIsDeleted)
            {
                parameters.Add("@isDeleted", item.IsDeleted);
            }
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);

            return parameters;
        }

        /// <summary>
        /// Determines if the server is an Azure SQL Database
        /// </summary>
        /// <param name="connectionString">Sql Connection string</param>
        /// <returns>true if this is a Cloud Server</returns>
        private bool IsAzureCloudServer(string connectionString)
        {
            // Both constructors call this, so an empty or null connection string fails at
            // construction and the empty-string branch in CreateSqlConnection is never reached.
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentNullException(nameof(connectionString));

            // Detection is a plain substring match on the Azure SQL host suffix; any connection
            // string containing it is treated as cloud.
            return connectionString.Contains(".database.windows.net");
        }

        /// <summary>
        /// Add params to a dynamicParameters object
        /// </summary>
        internal void AddParameters(DynamicParameters p, List<string> parameters)
        {
            for (int i = 0; i < parameters.Count; i++)
            {
                // Parameters are numbered from 1, so a list of three strings becomes @value1,
                // @value2 and @value3, all typed as strings.
                p.Add($"@value{i + 1}", parameters[i], System.Data.DbType.String);
            }
        }

        /// <summary>
        /// Query Multi Select Data as List of objects of type T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        protected class QueryMultiSelectData<T>
        {
            public bool PropertyIsList;
            /// <summary>
            /// Null or empty arguments leave the property defaults in place, so SplitOn stays an
            /// empty string unless a value is given.
            /// </summary>
            public QueryMultiSelectData(Type? t = null, PropertyInfo? p = null, string? s = null, ReadMethod<T>? r = null)
            {
                Type = t;
                if (p != null)
                {
                    PropertyInfo = p;
                }
                if (!string.IsNullOrEmpty(s))
                {
                    SplitOn = s;
                }
                if (r != null)
                {
                    ReadMethod = r;
                }
            }
            public Type? Type { get; set; }
            public ReadMethod<T>? ReadMethod { get; set; }
            private PropertyInfo? propertyInfo;
            public PropertyInfo? PropertyInfo
            {
                get => propertyInfo;
                set
                {
                    // PropertyIsList is cached here on every assignment, so setting PropertyInfo
                    // again keeps the flag in step.
                    PropertyIsList = DataAccess.PropertyIsList(value);
                    propertyInfo = value;
                }
            }
            public string? SplitOn { get; set; } = string.Empty;
        }

        /// <summary>
        /// The delegate ReadMethod
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tpl"></param>
        /// <param name="itemDictionary"></param>
        /// <param name="grid"></param>
        protected delegate void ReadMethod<T>(QueryMultiSelectData<T> tpl, Dictionary<int, T> itemDictionary, SqlMapper.GridReader grid);
        /// <summary>
        /// DefaultReadMethod_List
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <param name="data"></param>
        /// <param name="itemDictionary"></param>
        /// <param name="grid"></param>
        protected void DefaultReadMethod_List<T, T2>(QueryMultiSelectData<T> data, Dictionary<int, T> itemDictionary, SqlMapper.GridReader grid)
        {
            // Each row must start with the parent id column, followed by the child columns
            // beginning at SplitOn; the int returned by the mapper is a dummy and ToList only
            // forces the rows to be read.
            var items = grid.Read<int, T2, int>((id, obj) =>
            {
                var item = itemDictionary[id];
                // The list property must already hold an instance, which InitAllLists provides;
                // otherwise GetValue returns null and the Add call fails.
                data.PropertyInfo.PropertyType.GetMethod("Add").Invoke(data.PropertyInfo.GetValue(item), new object[] { obj });
                return 1;
            }, splitOn: data.SplitOn).ToList();
        }

        /// <summary>
        /// DefaultReadMethod_List_Single
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <param name="data"></param>
        /// <param name="itemDictionary"></param>
        /// <param name="grid"></param>
        protected void DefaultReadMethod_List_Single<T, T2>(QueryMultiSelectData<T> data, Dictionary<int, T> itemDictionary, SqlMapper.GridReader grid)
        {
            // Used when the query returns one parent, so every row of this result set goes to that
            // parent without a parent id column; Single throws when the dictionary holds zero or
            // several parents.
            var items = grid.Read<T2>().ToList();
            var item = itemDictionary.Single().Value;
            data.PropertyInfo.PropertyType.GetMethod("AddRange").Invoke(data.PropertyInfo.GetValue(item), new object[] { items });
        }

        /// <summary>
        /// DefaultReadMethod_Object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <param name="data"></param>
        /// <param name="itemDictionary"></param>
        /// <param name="grid"></param>
        protected void DefaultReadMethod_Object<T, T2>(QueryMultiSelectData<T> data, Dictionary<int, T> itemDictionary, SqlMapper.GridReader grid)
        {
            // Sets the property once per row, so when several rows share a parent id the last row
            // read wins.
            var items = grid.Read<int, T2, int>((id, obj) =>
            {
                var item = itemDictionary[id];
                data.PropertyInfo.SetValue(item, obj);
                return 1;
            }, splitOn: data.SplitOn).ToList();
        }

        /// <summary>
        /// DefaultReadMethod_Object_Single
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <param name="data"></param>
        /// <param name="itemDictionary"></param>
        /// <param name="grid"></param>
        protected void DefaultReadMethod_Object_Single<T, T2>(QueryMultiSelectData<T> data, Dictionary<int, T> itemDictionary, SqlMapper.GridReader grid)
        {
            // An empty result set sets the property to its default value, clearing whatever was
            // there.
            var item = grid.Read<T2>().FirstOrDefault();
            var resultItem = itemDictionary.Single().Value;
            data.PropertyInfo.SetValue(resultItem, item);
        }
        /// <summary>
        /// DefaultReadMethod_CustomMetaDataFilterResult
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <param name="itemDictionary"></param>
        /// <param name="grid"></param>
        protected void DefaultReadMethod_CustomMetaDataFilterResult<T>(QueryMultiSelectData<T> data, Dictionary<int, T> itemDictionary, SqlMapper.GridReader grid)
            where T : ICustomMetaDataItem
        {
            // Rows arrive as parent id, CustomMetaDataId, DataType, Value; each row adds one
            // value, and rows sharing a CustomMetaDataId for the same parent are merged into one
            // entry.
            var items = grid.Read<int, int, int, string, int>((id, customMetaDataId, dataType, value) =>
            {
                var item = itemDictionary[id];
                // Reading .Value assumes every existing entry has a CustomMetaDataId set; a null
                // id throws here.
                var customMetaData = item.CustomMetaDatas.FirstOrDefault(c => c.CustomMetaDataId.Value == customMetaDataId);
                if (customMetaData is null)
                {
                    customMetaData = new CustomMetaData
                    {
                        CustomMetaDataId = customMetaDataId,
                        CustomValues = new List<CustomValue>(),
                        DataType = (CustomMetaDataType)dataType
                    };
                    item.CustomMetaDatas.Add(customMetaData);
                }
                customMetaData.CustomValues.Add(new CustomValue { Value = value });

                return 1;
            }, splitOn: "CustomMetaDataId,DataType,Value").ToList();
        }

        /// <summary>
        /// DefaultReadMethod_CustomMetaDatasIn
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tpl"></param>
        /// <param name="itemDictionary"></param>
        /// <param name="grid"></param>
        protected void DefaultReadMethod_CustomMetaDatasIn<T>(QueryMultiSelectData<T> tpl, Dictionary<int, T> itemDictionary, SqlMapper.GridReader grid)
            where T : ICustomMetaDataItem
        {
            CustomMetaData? current = null;
            var result = new List<CustomMetaData>();

            // Grouping relies on row order: rows for one CustomMetaDataId must be consecutive,
            // otherwise a returning id starts a second, separate entry.
            var items = grid.Read<CustomMetaData, CustomValue, int>((cmd, cv) =>
            {
                // Check if we just left a CustomMetaData.
                if (current == null || cmd.CustomMetaDataId != current.CustomMetaDataId)
                {
                    // Replaces any values the mapped object brought with it, so only values from
                    // this result set are kept.
                    current = cmd; // This CMD changed, so update current...
                    current.CustomValues = new List<CustomValue>();
                    result.Add(cmd); // ...and save cmd
                }

                // If we found another CustomValue assigned to the current CustomMetaData add it here!^
                if (cv != null)
                {
                    // Only add if not already in the list
                    var alreadyIn = current.CustomValues.Any(customValue => customValue.CustomValueId == cv.CustomValueId);
                    if (!alreadyIn)
                    {
                        current.CustomValues.Add(cv);
                    }
                }

                return 1;
            }, splitOn: "CustomValueId").ToList();

            // The grid rows are still read before this return, so the reader stays positioned for
            // the next result set even when no parent was found.
            if (itemDictionary.Count == 0)
            {
                return;
            }
            // Only a single parent is supported; Single throws when several parents were read.
            var item = itemDictionary.Single().Value;
            item.CustomMetaDatas.AddRange(result);
        }


        /// <summary>
        /// InitAllLists
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dataToFetch"></param>
        /// <param name="objects"></param>
        protected void InitAllLists<T>(List<QueryMultiSelectData<T>> dataToFetch, List<T> objects)
        {
            foreach (var o in objects)
            {
                // Run through all dataToFetch and initiate all property lists
                foreach (var tpl in dataToFetch)
                {
                    // Only list properties are reset to new empty lists; any list the mapped
                    // parent carried is discarded before child rows are added.
                    if (tpl.PropertyInfo != null && tpl.PropertyIsList)
                    {
                        // tpl.Type is the child type T2, so a property typed as another collection
                        // than List of T2 makes SetValue throw.
                        Type listTypeToCreate = typeof(List<>).MakeGenericType(tpl.Type);
                        tpl.PropertyInfo.SetValue(o, Activator.CreateInstance(listTypeToCreate));
                    }
                }
            }
        }

        protected QueryMultiSelectData<T> MakeReadMethod<T, T2>(
                                                                    ReadMethod<T>? readMethod = null,
                                                                    string? splitOn = null,
                                                                    PropertyInfo[]? propertyInfos = null,
                                                                    string? propertyName = null)
        {
            Type type = typeof(T2);
            if (propertyInfos == null) propertyInfos = typeof(T).GetProperties();
            bool addS = false;
            if (string.IsNullOrEmpty(propertyName))
            {
                addS = true;
                propertyName = type.Name;
            }
            // With no explicit name the child type name is used, plus an "s" for list properties;
            // for example a child type Endpoint maps to a list property Endpoints or to a single
            // property Endpoint. An explicit name must match exactly.
            var objectProperty = propertyInfos.FirstOrDefault(pi => !addS || !PropertyIsList(pi) ? string.Equals(pi.Name, propertyName) : string.Equals(pi.Name, propertyName + "s"));
            if (splitOn == null)
            {
                // The default split column is the child type name plus "Id", so Endpoint splits on
                // EndpointId; that column must be the first child column of the result set.
                splitOn = type.Name + "Id";
            }
            var queryMultiData = new QueryMultiSelectData<T>(type, objectProperty, splitOn, readMethod);
            // If the split property is a List and no readMethod to handle this is defined, then use the default one
            if (readMethod == null && queryMultiData.PropertyInfo != null)
            {
                // Find matching property. Assert System.Collections.Generic.List<T> for Type T or string for string
                if (queryMultiData.PropertyIsList)
                {
                    queryMultiData.ReadMethod = DefaultReadMethod_List<T, T2>;
                }
                else
                {
                    queryMultiData.ReadMethod = DefaultReadMethod_Object<T, T2>;
                }
            }
            return queryMultiData;
        }

        /// <summary>
        /// Methods to make read Methods
        /// </summary>
        protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2>(
                                                                    ReadMethod<T>? readMethod = null)
        {
            return new List<QueryMultiSelectData<T>>
            {
                MakeReadMethod<T,T2>(readMethod)
            };
        }

        /// <summary>
        /// Methods to make read Methods
        /// </summary>
        protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3>(
                                                                    ReadMethod<T>? r1 = null,
                                                                    ReadMethod<T>? r2 = null)
        {
            // The property list is read once and shared by every entry instead of each
            // MakeReadMethod call reading it again.
            var properties = typeof(T).GetProperties();
            return new List<QueryMultiSelectData<T>>
            {
                MakeReadMethod<T,T2>(r1, propertyInfos: properties),
                MakeReadMethod<T,T3>(r2, propertyInfos: properties)
            };
        }

        /// <summary>
        /// Methods to make read Methods
        /// </summary>
        protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4>(
                                                                    ReadMethod<T>? r1 = null,
                                                                    ReadMethod<T>? r2 = null,
                                                                    ReadMethod<T>? r3 = null)
        {
            var properties = typeof(T).GetProperties();
            return new List<QueryMultiSelectData<T>>
            {
                MakeReadMethod<T,T2>(r1, propertyInfos: properties),
                MakeReadMethod<T,T3>(r2, propertyInfos: properties),
                MakeReadMethod<T,T4>(r3, propertyInfos: properties)
            };
        }
        /// <summary>
        /// Methods to make read Methods
        /// </summary>
        protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5>(
                                                                    ReadMethod<T>? r1 = null,
                                                                    ReadMethod<T>? r2 = null,
                                                                    ReadMethod<T>? r3 = null,
                                                                    ReadMethod<T>? r4 = null)
        {
            var properties = typeof(T).GetProperties();
            return new List<QueryMultiSelectData<T>>
            {
                MakeReadMethod<T,T2>(r1, propertyInfos: properties),
                MakeReadMethod<T,T3>(r2, propertyInfos: properties),
                MakeReadMethod<T,T4>(r3, propertyInfos: properties),
                MakeReadMethod<T,T5>(r4, propertyInfos: properties)
            };
        }
        /// <summary>
        /// Methods to make read Methods
        /// </summary>
        protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6>(
                                                                    ReadMethod<T>? r1 = null,
                                                                    ReadMethod<T>? r2 = null,
                                                                    ReadMethod<T>? r3 = null,
                                                                    ReadMethod<T>? r4 = null,
                                                                    ReadMethod<T>? r5 = null)
        {
            var properties = typeof(T).GetProperties();
            return new List<QueryMultiSelectData<T>>
            {
                MakeReadMethod<T,T2>(r1, propertyInfos: properties),
                MakeReadMethod<T,T3>(r2, propertyInfos: properties),
                MakeReadMethod<T,T4>(r3, propertyInfos: properties),
                MakeReadMethod<T,T5>(r4, propertyInfos: properties),
                MakeReadMethod<T,T6>(r5, propertyInfos: properties)
            };
        }
        /// <summary>
        /// Methods to make read Methods
        /// </summary>
        protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7>(
                                                                    ReadMethod<T>? r1 = null,
                                                                    ReadMethod<T>? r2 = null,
                                                                    ReadMethod<T>? r3 = null,
                                                                    ReadMethod<T>? r4 = null,
                                                                    ReadMethod<T>? r5 = null,
                                                                    ReadMethod<T>? r6 = null)
        {
            var properties = typeof(T).GetProperties();
            return new List<QueryMultiSelectData<T>>
            {
                MakeReadMethod<T,T2>(r1, propertyInfos: properties),
                MakeReadMethod<T,T3>(r2, propertyInfos: properties),
                MakeReadMethod<T,T4>(r3, propertyInfos: properties),
                MakeReadMethod<T,T5>(r4, propertyInfos: properties),
                MakeReadMethod<T,T6>(r5, propertyInfos: properties),
                MakeReadMethod<T,T7>(r6, propertyInfos: properties)
            };
        }
        /// <summary>
        /// Methods to make read Methods
        /// </summary>
        protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7, T8>(
                                                                    ReadMethod<T>? r1 = null,
                                                                    ReadMethod<T>? r2 = null,
                                                                    ReadMethod<T>? r3 = null,
                                                                    ReadMethod<T>? r4 = null,
                                                                    ReadMethod<T>? r5 = null,
                                                                    ReadMethod<T>? r6 = null,
                                                                    ReadMethod<T>? r7 = null)
        {
            var properties = typeof(T).GetProperties();
            return new List<QueryMultiSelectData<T>>
            {
                MakeReadMethod<T,T2>(r1, propertyInfos: properties),
                MakeReadMethod<T,T3>(r2, propertyInfos: properties),
                MakeReadMethod<T,T4>(r3, propertyInfos: properties),
                MakeReadMethod<T,T5>(r4, propertyInfos: properties),
                MakeReadMethod<T,T6>(r5, propertyInfos: properties),
                MakeReadMethod<T,T7>(r6, propertyInfos: properties),
                MakeReadMethod<T,T8>(r7, propertyInfos: properties)
            };
        }
        /// <summary>
        /// Methods to make read Methods
        /// </summary>
        protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7, T8, T9>(
                                                                    ReadMethod<T>? r1 = null,
                                                                    ReadMethod<T>? r2 = null,
                                                                    ReadMethod<T>? r3 = null,
                                                                    ReadMethod<T>? r4 = null,
                                                                    ReadMethod<T>? r5 = null,
                                                                    ReadMethod<T>? r6 = null,
                                                                    ReadMethod<T>? r7 = null,
                                                                    ReadMethod<T>? r8 = null)
        {
            var properties = typeof(T).GetProperties();
            return new List<QueryMultiSelectData<T>>
            {
                MakeReadMethod<T,T2>(r1, propertyInfos: properties),
                MakeReadMethod<T,T3>(r2, propertyInfos: properties),
                MakeReadMethod<T,T4>(r3, propertyInfos: properties),
                MakeReadMethod<T,T5>(r4, propertyInfos: properties),
                MakeReadMethod<T,T6>(r5, propertyInfos: properties),
                MakeReadMethod<T,T7>(r6, propertyInfos: properties),
                MakeReadMethod<T,T8>(r7, propertyInfos: properties),
                MakeReadMethod<T,T9>(r8, propertyInfos: properties)
            };
        }
        /// <summary>
        /// Methods to make read Methods
        /// </summary>
        protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7, T8, T9, T10>(
                                                                    ReadMethod<T>? r1 = null,
                                                                    ReadMethod<T>? r2 = null,
                                                                    ReadMethod<T>? r3 = null,
                                                                    ReadMethod<T>? r4 = null,
                                                                    ReadMethod<T>? r5 = null,
                                                                    ReadMethod<T>? r6 = null,
                                                                    ReadMethod<T>? r7 = null,
                                                                    ReadMethod<T>? r8 = null,
                                                                    ReadMethod<T>? r9 = null)
        {
            var properties = typeof(T).GetProperties();
            return new List<QueryMultiSelectData<T>>
            {
                MakeReadMethod<T,T2>(r1, propertyInfos: properties),
                MakeReadMethod<T,T3>(r2, propertyInfos: properties),
                MakeReadMethod<T,T4>(r3, propertyInfos: properties),
                MakeReadMethod<T,T5>(r4, propertyInfos: properties),
                MakeReadMethod<T,T6>(r5, propertyInfos: properties),
                MakeReadMethod<T,T7>(r6, propertyInfos: properties),
                MakeReadMethod<T,T8>(r7, propertyInfos: properties),
                MakeReadMethod<T,T9>(r8, propertyInfos: properties),
                MakeReadMethod<T,T10>(r9, propertyInfos: properties)
            };
        }
        /// <summary>
        /// Methods to make read Methods
        /// </summary>
        protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(
                                                                    ReadMethod<T>? r1 = null,
                                                                    ReadMethod<T>? r2 = null,
                                                                    ReadMethod<T>? r3 = null,
                                                                    ReadMethod<T>? r4 = null,
                                                                    ReadMethod<T>? r5 = null,
                                                                    ReadMethod<T>? r6 = null,
                                                                    ReadMethod<T>? r7 = null,
                                                                    ReadMethod<T>? r8 = null,
                                                                    ReadMethod<T>? r9 = null,
                                                                    ReadMethod<T>? r10 = null)
        {
            PropertyInfo[] properties = typeof(T).GetProperties();
            return new List<QueryMultiSelectData<T>>
            {
                MakeReadMethod<T,T2>(r1, propertyInfos: properties),
                MakeReadMethod<T,T3>(r2, propertyInfos: properties),
                MakeReadMethod<T,T4>(r3, propertyInfos: properties),
                MakeReadMethod<T,T5>(r4, propertyInfos: properties),
                MakeReadMethod<T,T6>(r5, propertyInfos: properties),
                MakeReadMethod<T,T7>(r6, propertyInfos: properties),
                MakeReadMethod<T,T8>(r7, propertyInfos: properties),
                MakeReadMethod<T,T9>(r8, propertyInfos: properties),
                MakeReadMethod<T,T10>(r9, propertyInfos: properties),
                MakeReadMethod<T,T11>(r10, propertyInfos: properties)
            };
        }

        /// <summary>
        /// Methods to make read Methods
        /// </summary>
        protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(
                                                                    ReadMethod<T>? r1 = null,
                                                                    ReadMethod<T>? r2 = null,
                                                                    ReadMethod<T>? r3 = null,
                                                                    ReadMethod<T>? r4 = null,
                                                                    ReadMethod<T>? r5 = null,
                                                                    ReadMethod<T>? r6 = null,
                                                                    ReadMethod<T>? r7 = null,
                                                                    ReadMethod<T>? r8 = null,
                                                                    ReadMethod<T>? r9 = null,
                                                                    ReadMethod<T>? r10 = null,
                                                                    ReadMethod<T>? r11 = null)
        {
            var properties = typeof(T).GetProperties();
            return new List<QueryMultiSelectData<T>>
            {
                MakeReadMethod<T,T2>(r1, propertyInfos: properties),
                MakeReadMethod<T,T3>(r2, propertyInfos: properties),
                MakeReadMethod<T,T4>(r3, propertyInfos: properties),
                MakeReadMethod<T,T5>(r4, propertyInfos: properties),
                MakeReadMethod<T,T6>(r5, propertyInfos: properties),
                MakeReadMethod<T,T7>(r6, propertyInfos: properties),
                MakeReadMethod<T,T8>(r7, propertyInfos: properties),
                MakeReadMethod<T,T9>(r8, propertyInfos: properties),
                MakeReadMethod<T,T10>(r9, propertyInfos: properties),
                MakeReadMethod<T,T11>(r10, propertyInfos: properties),
                MakeReadMethod<T,T12>(r11, propertyInfos: properties)
            };
        }

        /// <summary>
        /// QueryMultiSelect
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="p"></param>
        /// <param name="procedureName"></param>
        /// <param name="dataToFetch"></param>
        /// <param name="itemIdGetter"></param>
        protected List<T> QueryMultiSelect<T>(DynamicParameters p, string procedureName, List<QueryMultiSelectData<T>>? dataToFetch, Func<T, int> itemIdGetter, Func<SqlMapper.GridReader, List<T>>? customInitialReader = null)
        {
            using DbConnection connection = this.CreateConnection();

            // The grid reader must stay open while every read method runs, because each one
            // consumes the next result set from the same reader.
            using (SqlMapper.GridReader multi = connection.QueryMultiple(procedureName, p, null, DefaultCommandTimeoutSeconds, CommandType.StoredProcedure))
            {
                // The first result set must hold the parent rows; every later result set is read
                // in the order of dataToFetch, so the stored procedure must emit its child selects
                // in exactly that order or rows land on the wrong property or the split fails.
                var objects = customInitialReader is not null ? customInitialReader(multi) : multi.Read<T>().ToList(); // This is the main object and we assume we always have one. Do not use isList = true since this may give several objects in its List!
                if (dataToFetch != null)
                {
                    // Parent ids must be unique, since ToDictionary throws on a duplicate key;
                    // child rows are later matched to parents by this id, and a child id with no
                    // parent makes the indexer throw KeyNotFoundException.
                    var source = objects.ToDictionary(itemIdGetter, lv => lv);
                    // Init all lists before adding child data
                    InitAllLists(dataToFetch, objects);
                    // Runt through all dataToFetch
                    foreach (var tpl in dataToFetch)
                    {
                        // Every entry needs a read method; MakeReadMethod only supplies a default
                        // when it found a matching property, so an entry with no match and no
                        // custom method ends here with an exception.
                        if (tpl.ReadMethod != null)
                        {
                            // Get exact number of properties to map from the select! Make sure it is type name + (optionally) id as this is the id field
                            tpl.ReadMethod(tpl, source, multi);
                        }
                        else
                        {
                            throw new Exception("Critical error - No ReadMethod found");
                        }
                    }
                }
                // Return object(s)
                return objects;
            }
        }

        /// <summary>
        /// Determines if the type is a 'List' type
        /// </summary>
        /// <param name="propertyInfo"></param>
        /// <returns></returns>
        protected static bool PropertyIsList(PropertyInfo propertyInfo)
        {

            // Strings are IEnumerable of char but are scalar values, so they are excluded; a null
            // property counts as not a list.
            return propertyInfo != null && propertyInfo.PropertyType != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(propertyInfo.PropertyType);
        }



















    }
}
