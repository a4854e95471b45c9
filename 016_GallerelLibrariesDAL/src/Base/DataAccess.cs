/*
 * Wraps Dapper calls to SQL Server stored procedures for derived data-access classes. Each helper
 * either opens its own connection through CreateConnection and disposes it when done, or runs on a
 * connection and optional transaction that the caller supplies and keeps open. Parameter builders
 * produce the DynamicParameters these helpers send, so paging, filtering and audit fields share
 * one naming scheme. QueryMultiSelect reads a parent result set and indexes it by id. It then lets
 * one reader per descriptor attach each following result set to those parents, strictly in
 * descriptor order. Tag helpers fold item-by-tag rows into items and write tag sets through a
 * separate Tags instance built from the same connection string and user.
 */
using Dapper;

using Microsoft.Data.SqlClient;

using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Base;

/// <summary>
/// Every helper here sends CommandType.StoredProcedure, so procedureName must always be a procedure
/// name and never free SQL text.
/// </summary>
public abstract class DataAccess
{
    /// <summary>
    /// This 300-second (five-minute) limit is used by most helpers; the long variants use 3 * 60 *
    /// 60 = 10800 seconds (three hours) instead.
    /// </summary>
    protected const int DefaultCommandTimeoutSeconds = 300;

    protected SqlDataReader SqlDataReader;
    protected string DatabaseServerName;

    protected string DatabaseName;

    /// <summary>
    /// Both constructors pass this value to IsAzureCloudServer, which throws on null or empty, so a
    /// constructed instance always holds a non-empty string.
    /// </summary>
    protected readonly string connectionString;

    protected readonly string currentUser;

    /// <summary>
    /// Fixed at construction; only GetSqlConnection reads it.
    /// </summary>
    protected bool isCloudServer;

    protected DataAccess(string connectionString)
    {
        this.connectionString = connectionString;
        this.isCloudServer = IsAzureCloudServer(connectionString);
    }

    protected DataAccess(string connectionString, string currentUser)
    {
        this.connectionString = connectionString;
        this.currentUser = currentUser;
        this.isCloudServer = IsAzureCloudServer(connectionString);
    }

    /// <summary>
    /// Runs a procedure with a three-hour limit outside any ambient transaction, so a long job
    /// neither joins a caller's transaction nor is rolled back with it.
    /// </summary>
    protected void ExecuteWithLongTimeout(DynamicParameters dynamicParameters, string procedureName)
    {
        // Suppress clears the ambient transaction for this block, so the connection opened below
        // does not enlist in an outer TransactionScope.
        using var transaction = new TransactionScope(TransactionScopeOption.Suppress);
        using (var conn = CreateConnection())
        {
            // The connection is opened and disposed inside the suppressing scope, so it never sees
            // the outer transaction; 3 * 60 * 60 = 10800 seconds.
            conn.Execute(procedureName, dynamicParameters, null, 3 * 60 * 60, CommandType.StoredProcedure);
        }

        transaction.Complete();
    }

    /// <summary>
    /// Expects the procedure to return its count in the first column of the first row; First throws
    /// InvalidOperationException when no row comes back. Buffered is false, so only that first row
    /// is read before the connection is disposed.
    /// </summary>
    protected int CountWithLongTimeout(DynamicParameters dynamicParameters, string procedureName)
    {
        var result = 0;
        using (var conn = CreateConnection())
        {
            result = conn.Query<int>(procedureName, dynamicParameters, null, false, 3 * 60 * 60, CommandType.StoredProcedure).First();
        }

        return result;
    }

    protected async Task<int> CountWithLongTimeoutAsync(DynamicParameters dynamicParameters, string procedureName, CancellationToken cancellationToken)
    {
        // Same 10800-second limit as the synchronous long helpers; the token lets a caller cancel
        // the command instead of waiting out the timeout.
        const int LongCommandTimeoutSeconds = 3 * 60 * 60;
        using var conn = CreateConnection();
        var command = new CommandDefinition(
            procedureName,
            dynamicParameters,
            null,
            LongCommandTimeoutSeconds,
            CommandType.StoredProcedure,
            CommandFlags.Buffered,
            cancellationToken);
        // QueryFirstAsync throws on an empty result, like First in the synchronous version; the
        // using declaration disposes the connection only after the await has finished.
        return await conn.QueryFirstAsync<int>(command).ConfigureAwait(false);
    }

    /// <summary>
    /// Same contract as CountWithLongTimeout, but limited to DefaultCommandTimeoutSeconds.
    /// </summary>
    protected int Count(DynamicParameters dynamicParameters, string procedureName)
    {
        var result = 0;
        using (var conn = CreateConnection())
        {
            result = conn.Query<int>(procedureName, dynamicParameters, null, false, DefaultCommandTimeoutSeconds, CommandType.StoredProcedure).First();
        }

        return result;
    }

    /// <summary>
    /// Discards the affected-row count; use ExecuteAndCount when the caller needs it.
    /// </summary>
    protected void Execute(DynamicParameters dynamicParameters, string procedureName)
    {
        using (var conn = CreateConnection())
        {
            conn.Execute(procedureName, dynamicParameters, null, DefaultCommandTimeoutSeconds, CommandType.StoredProcedure);
        }
    }

    /// <summary>
    /// Returns the affected-row count as ADO.NET reports it, which is -1 when the procedure runs
    /// with SET NOCOUNT ON. The null timeout keeps the command's own default limit rather than
    /// DefaultCommandTimeoutSeconds.
    /// </summary>
    protected int ExecuteAndCount(DynamicParameters dynamicParameters, string procedureName)
    {
        using var conn = CreateConnection();
        return conn.Execute(procedureName, dynamicParameters, null, null, CommandType.StoredProcedure);
    }


    // ----- Async procedure wrappers -----

    protected async Task<List<T>> QueryAsync<T>(DynamicParameters dynamicParameters, string procedureName)
    {
        // Owning overload: opens a connection, delegates to the connection-taking overload and
        // disposes the connection once the awaited read has finished.
        using var conn = CreateConnection();
        return await QueryAsync<T>(dynamicParameters, procedureName, conn).ConfigureAwait(false);
    }

    /// <summary>
    /// Caller-owned overload: the connection must already be open and stays open. When the
    /// connection has a pending local transaction, that transaction must be passed, because
    /// SqlClient rejects commands that omit it.
    /// </summary>
    protected async Task<List<T>> QueryAsync<T>(
        DynamicParameters dynamicParameters,
        string procedureName,
        DbConnection connection,
        DbTransaction? transaction = null)
    {
        var result = await connection.QueryAsync<T>(
            procedureName,
            dynamicParameters,
            transaction,
            DefaultCommandTimeoutSeconds,
            CommandType.StoredProcedure).ConfigureAwait(false);
        return result.ToList();
    }

    /// <summary>
    /// Returns default(T) when the procedure yields no rows and takes the first row when it yields
    /// several.
    /// </summary>
    protected async Task<T?> QueryFirstOrDefaultAsync<T>(DynamicParameters dynamicParameters, string procedureName)
    {
        using var conn = CreateConnection();
        return await QueryFirstOrDefaultAsync<T>(dynamicParameters, procedureName, conn).ConfigureAwait(false);
    }

    protected async Task<T?> QueryFirstOrDefaultAsync<T>(
        DynamicParameters dynamicParameters,
        string procedureName,
        DbConnection connection,
        DbTransaction? transaction = null)
        => await connection.QueryFirstOrDefaultAsync<T>(
            procedureName,
            dynamicParameters,
            transaction,
            DefaultCommandTimeoutSeconds,
            CommandType.StoredProcedure).ConfigureAwait(false);

    /// <summary>
    /// Unlike QueryFirstOrDefaultAsync, this throws when the result has zero rows or more than one,
    /// so the nullable return type does not cover an empty result.
    /// </summary>
    protected async Task<T?> QuerySingleAsync<T>(DynamicParameters dynamicParameters, string procedureName)
    {
        using var conn = CreateConnection();
        return await QuerySingleAsync<T>(dynamicParameters, procedureName, conn).ConfigureAwait(false);
    }

    protected async Task<T?> QuerySingleAsync<T>(
        DynamicParameters dynamicParameters,
        string procedureName,
        DbConnection connection,
        DbTransaction? transaction = null)
        => await connection.QuerySingleAsync<T?>(
            procedureName,
            dynamicParameters,
            transaction,
            DefaultCommandTimeoutSeconds,
            CommandType.StoredProcedure).ConfigureAwait(false);

    /// <summary>
    /// Reads the first column of the first row; a missing row or a database NULL comes back as
    /// default(T).
    /// </summary>
    protected async Task<T?> ExecuteScalarAsync<T>(DynamicParameters dynamicParameters, string procedureName)
    {
        using var conn = CreateConnection();
        return await ExecuteScalarAsync<T>(dynamicParameters, procedureName, conn).ConfigureAwait(false);
    }

    protected async Task<T?> ExecuteScalarAsync<T>(
        DynamicParameters dynamicParameters,
        string procedureName,
        DbConnection connection,
        DbTransaction? transaction = null)
        => await connection.ExecuteScalarAsync<T?>(
            procedureName,
            dynamicParameters,
            transaction,
            DefaultCommandTimeoutSeconds,
            CommandType.StoredProcedure).ConfigureAwait(false);

    /// <summary>
    /// Owning overload with the same open-delegate-dispose pattern as QueryAsync.
    /// </summary>
    protected async Task ExecuteAsync(DynamicParameters dynamicParameters, string procedureName)
    {
        using var conn = CreateConnection();
        await ExecuteAsync(dynamicParameters, procedureName, conn).ConfigureAwait(false);
    }

    protected async Task ExecuteAsync(
        DynamicParameters dynamicParameters,
        string procedureName,
        DbConnection connection,
        DbTransaction? transaction = null)
        => await connection.ExecuteAsync(
            procedureName,
            dynamicParameters,
            transaction,
            DefaultCommandTimeoutSeconds,
            CommandType.StoredProcedure).ConfigureAwait(false);

    /// <summary>
    /// Hands read the GridReader while the connection is still open. read must consume every result
    /// set it needs before its task completes, because the grid and the connection are disposed
    /// right after. For example, read = async g =&gt; (await g.ReadAsync&lt;A&gt;(), await
    /// g.ReadSingleAsync&lt;B&gt;()) reads the first two sets in order.
    /// </summary>
    protected async Task<TResult> QueryMultipleAsync<TResult>(
        DynamicParameters dynamicParameters,
        string procedureName,
        Func<SqlMapper.GridReader, Task<TResult>> read)
    {
        using var conn = CreateConnection();
        using var grid = await conn.QueryMultipleAsync(
            procedureName,
            dynamicParameters,
            null,
            DefaultCommandTimeoutSeconds,
            CommandType.StoredProcedure).ConfigureAwait(false);
        return await read(grid).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds a raw ADO.NET command for code working below Dapper. Each SqlParameter is added as
    /// given, and a SqlParameter can belong to only one command's collection at a time, so the list
    /// cannot be reused for a second command still holding it.
    /// </summary>
    protected virtual DbCommand GetSqlCommand(DbConnection connection, string storedProcedureName,
        List<SqlParameter> sqlParameters)
    {
        var command = GetSqlCommand(connection, storedProcedureName);
        foreach (SqlParameter parameter in sqlParameters)
        {
            command.Parameters.Add(parameter);
        }

        return command;
    }

    private static DbCommand GetSqlCommand(DbConnection connection, string storedProcedureName)
    {
        var command = connection.CreateCommand();
        command.CommandText = storedProcedureName;
        command.CommandType = System.Data.CommandType.StoredProcedure;
        // Unlike the 300- and 10800-second limits used elsewhere, commands built here run until
        // they end or the connection fails.
        command.CommandTimeout = 0; // infinity
        return command;
    }

    /// <summary>
    /// Returns a connection that is already open, so Dapper calls on it leave opening and closing
    /// to the caller, who owns and disposes it.
    /// </summary>
    private SqlConnection GetSqlConnection()
    {
        SqlConnection conn;
        if (this.isCloudServer) // Azure Cloud?
        {
            conn = new SqlConnection(this.connectionString);
        }
        else
        {
            if (string.IsNullOrEmpty(this.connectionString))
            {
                conn = new SqlConnection($"Data Source={this.DatabaseServerName};Initial Catalog={this.DatabaseName};Integrated Security=SSPI");
            }
            else
            {
                conn = new SqlConnection(this.connectionString);
            }
        }

        // Server, login or network failures surface here as SqlException before any command runs.
        conn.Open();
        return conn;
    }

    /// <summary>
    /// Every owning helper goes through this virtual method, so a derived class can supply a
    /// different DbConnection; AsSqlConnection guards operations that need SqlClient types.
    /// </summary>
    protected virtual DbConnection CreateConnection() => this.GetSqlConnection();

    /// <summary>
    /// Casts to SqlConnection or throws NotSupportedException naming the actual type, or "null", so
    /// a mismatched override fails with a clear message instead of a null reference later.
    /// </summary>
    protected static SqlConnection AsSqlConnection(DbConnection? connection)
        => connection as SqlConnection
           ?? throw new NotSupportedException(
               $"This operation requires a {nameof(SqlConnection)}, but the active connection is a " +
               $"{connection?.GetType().Name ?? "null"}.");

    /// <summary>
    /// Caller-owned synchronous query with buffered = true, so all rows are read into memory before
    /// the list is returned.
    /// </summary>
    protected List<T> Query<T>(DynamicParameters dynamicParameters, string procedureName, DbConnection connection,
        DbTransaction? transaction = null)
    {
        return connection.Query<T>(procedureName, dynamicParameters, transaction, true, DefaultCommandTimeoutSeconds, CommandType.StoredProcedure).ToList();
    }

    /// <summary>
    /// Same as Query, but it opens its own connection and passes a null timeout, which keeps the
    /// command's default limit instead of DefaultCommandTimeoutSeconds.
    /// </summary>
    internal List<T> QueryLight<T>(DynamicParameters p, string procedureName)
    {
        using var conn = this.CreateConnection();
        return conn.Query<T>(procedureName, p, null, true, null, CommandType.StoredProcedure).ToList();
    }

    internal DynamicParameters GetDefaultParameters(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "")
    {
        var parameters = this.GetDefaultCountParameters(includeDeleted, filter);
        parameters.Add("@numberOfItems", numberOfItems);
        parameters.Add("@page", page);
        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            parameters.Add("@orderBy", orderBy);
        }

        return parameters;
    }

    /// <summary>
    /// An empty filter is sent as an empty string, not NULL.
    /// </summary>
    internal DynamicParameters GetDefaultCountParameters(bool includeDeleted = false, string filter = "")
    {
        var parameters = new DynamicParameters();
        parameters.Add("@includeDeleted", includeDeleted);
        parameters.Add("@filter", filter);
        return parameters;
    }

    internal DynamicParameters GetDefaultInsertUpdateParameters(StandardItem stdItem, Guid correlationId,
        bool includeIsActiveAndDeleted = true)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@name", stdItem.Name);
        parameters.Add("@description", stdItem.Description);
        parameters.Add("@webSite", stdItem.WebSite);
        if (includeIsActiveAndDeleted)
        {
            parameters.Add("@isActive", stdItem.IsActive);
            parameters.Add("@isDeleted", stdItem.IsDeleted);
        }

        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        return parameters;
    }

    internal DynamicParameters GetDefaultInsertUpdateParameters(MonitorItem mtItemm, Guid correlationId,
        bool includeIsDeleted = true)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@name", mtItemm.Name);
        parameters.Add("@description", mtItemm.Description);
        parameters.Add("@webSite", mtItemm.WebSite);
        if (includeIsDeleted)
        {
            parameters.Add("@isDeleted", mtItemm.IsDeleted);
        }

        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);
        return parameters;
    }

    internal DynamicParameters GetDefaultInsertUpdateParameters(ConfigActiveDeletedItem item, Guid correlationId,
        bool includeIsDeleted = true)
    {
        var parameters = new DynamicParameters();
        if (includeIsDeleted == true)
        {
            parameters.Add("@isDeleted", item.IsDeleted);
        }

        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);
        return parameters;
    }

    /// <summary>
    /// Classifies by substring: any string containing the Azure SQL host suffix counts as cloud,
    /// for example a Server value ending in .database.windows.net. Null and empty input both throw
    /// ArgumentNullException.
    /// </summary>
    private bool IsAzureCloudServer(string connectionString)
    {
        if (string.IsNullOrEmpty(connectionString))
        {
            throw new ArgumentNullException(nameof(connectionString));
        }

        return connectionString.Contains(".database.windows.net");
    }

    internal void AddParameters(DynamicParameters p, List<string> parameters)
    {
        for (var i = 0; i < parameters.Count; i++)
        {
            p.Add("@value" + (i + 1), parameters[i], DbType.String);
        }
    }

    #region QueryMultiSelect

    /// <summary>
    /// Describes one child result set for QueryMultiSelect. It holds the element Type used to build
    /// lists, the parent property to fill, the column Dapper splits on, and the ReadMethod that
    /// consumes the grid.
    /// </summary>
    protected class QueryMultiSelectData<T>
    {
        private System.Reflection.PropertyInfo? propertyInfo;
        /// <summary>
        /// Recomputed whenever PropertyInfo is set, so InitAllLists and MakeReadMethod can branch
        /// on it without further reflection.
        /// </summary>
        public bool PropertyIsList;

        /// <summary>
        /// Null or empty arguments keep the defaults: SplitOn stays empty, and PropertyInfo stays
        /// null with PropertyIsList false, because the setter never runs.
        /// </summary>
        public QueryMultiSelectData(Type? t = null, System.Reflection.PropertyInfo? p = null, string? s = null,
            ReadMethod<T>? r = null)
        {
            this.Type = t;
            if (p != null)
            {
                this.PropertyInfo = p;
            }

            if (!string.IsNullOrEmpty(s))
            {
                this.SplitOn = s;
            }

            if (r != null)
            {
                this.ReadMethod = r;
            }
        }

        public Type? Type { get; set; }

        public ReadMethod<T>? ReadMethod { get; set; }

        public string SplitOn { get; set; } = string.Empty;

        /// <summary>
        /// Setting this also updates PropertyIsList; a string property counts as a non-list even
        /// though string is IEnumerable.
        /// </summary>
        public System.Reflection.PropertyInfo? PropertyInfo
        {
            get => this.propertyInfo;
            set
            {
                this.PropertyIsList = DataAccess.PropertyIsList(value);
                this.propertyInfo = value;
            }
        }
    }

    /// <summary>
    /// A reader gets its descriptor, the parents keyed by id and the shared grid. It must read
    /// exactly one result set, because QueryMultiSelect calls readers in list order against
    /// consecutive sets.
    /// </summary>
    protected delegate void ReadMethod<T>(QueryMultiSelectData<T> tpl, Dictionary<int, T> itemDictionary, SqlMapper.GridReader grid);

    /// <summary>
    /// Expects rows of (parent id, child columns…), with the child starting at SplitOn. Each child
    /// is appended to the collection that InitAllLists created on its parent, and an unknown parent
    /// id throws KeyNotFoundException. For example, rows (7, TagId 1) and (7, TagId 2) add two
    /// children to item 7.
    /// </summary>
    protected void DefaultReadMethod_List<T, T2>(QueryMultiSelectData<T> data, Dictionary<int, T> itemDictionary,
        SqlMapper.GridReader grid)
    {
        grid.Read<int, T2, int>(
            (id, obj) =>
            {
                var val = itemDictionary[id];
                ((ICollection<T2>?)data.PropertyInfo!.GetValue(val))!.Add(obj);
                // The mapped value is thrown away; the call is made only for its effect on the
                // parents.
                return 1;
            }, data.SplitOn).ToList();
    }

    /// <summary>
    /// For single-parent queries, the set has only child columns, with no parent id, and every row
    /// goes to the one item; Single throws when itemDictionary holds zero or several parents. The
    /// property's declared type must have a public AddRange method, as List&lt;T&gt; does, because
    /// it is looked up by reflection.
    /// </summary>
    protected void DefaultReadMethod_List_Single<T, T2>(QueryMultiSelectData<T> data,
        Dictionary<int, T> itemDictionary, SqlMapper.GridReader grid)
    {
        var objects = grid.Read<T2>().ToList();

        var result = itemDictionary.Single().Value;

        data.PropertyInfo!.PropertyType.GetMethod("AddRange")!
            .Invoke(data.PropertyInfo.GetValue(result), [objects]);
    }

    /// <summary>
    /// Assigns one child object per parent id. If an id repeats, the last row wins; parents with no
    /// row keep their current value.
    /// </summary>
    protected void DefaultReadMethod_Object<T, T2>(QueryMultiSelectData<T> data, Dictionary<int, T> itemDictionary,
        SqlMapper.GridReader grid)
    {
        grid.Read<int, T2, int>(
            (id, obj) =>
            {
                var val = itemDictionary[id];
                data.PropertyInfo!.SetValue(val, obj);
                return 1;
            }, data.SplitOn).ToList();
    }

    /// <summary>
    /// Takes the first row, or default when the set is empty, and assigns it to the lone parent;
    /// any further rows are ignored.
    /// </summary>
    protected void DefaultReadMethod_Object_Single<T, T2>(QueryMultiSelectData<T> data,
        Dictionary<int, T> itemDictionary, SqlMapper.GridReader grid)
    {
        var stuff = grid.Read<T2>().FirstOrDefault();
        var result = itemDictionary.Single().Value;
        data.PropertyInfo!.SetValue(result, stuff);
    }

    /// <summary>
    /// Rows carry (item id, CustomMetaDataId, DataType, Value), and the split string marks where
    /// each of the last three columns starts. Values are grouped per item by CustomMetaDataId. For
    /// example, rows (5, 10, d, "a"), (5, 10, d, "b") and (5, 11, d, "c") give item 5 two entries,
    /// holding [a, b] and [c].
    /// </summary>
    protected void DefaultReadMethod_CustomMetaDataFilterResult<T>(QueryMultiSelectData<T> data,
        Dictionary<int, T> itemDictionary, SqlMapper.GridReader grid)
        where T : ICustomMetaDataItem
    {
        grid.Read<int, int, int, string, int>(
            (id, customMetaDataId, dataType, value) =>
            {
                var item = itemDictionary[id];
                // Searches linearly for each row. CustomMetaDatas must already be non-null on
                // every item, and every existing entry needs a CustomMetaDataId, since .Value is
                // read on each one.
                var meta = item.CustomMetaDatas!.FirstOrDefault(c => c.CustomMetaDataId!.Value == customMetaDataId);

                if (meta == null)
                {
                    // DataType comes from the first row seen for this id; later rows with the same
                    // id do not change it.
                    meta = new CustomMetaData
                    {
                        CustomMetaDataId = customMetaDataId,
                        CustomValues = [],
                        DataType = (CustomMetaDataType)dataType
                    };
                    item.CustomMetaDatas!.Add(meta);
                }

                meta.CustomValues!.Add(
                    new CustomValue
                    {
                        Value = value
                    });
                return 1;
            }, "CustomMetaDataId,DataType,Value").ToList();
    }

    /// <summary>
    /// Reads one joined set of metadata rows with optional values, split at CustomValueId, into a
    /// flat list. A new entry starts only when CustomMetaDataId differs from the previous row's, so
    /// rows must arrive ordered by that id or one id yields several entries.
    /// </summary>
    protected void DefaultReadMethod_CustomMetaDatasIn<T>(QueryMultiSelectData<T> tpl,
        Dictionary<int, T> itemDictionary, SqlMapper.GridReader grid)
        where T : ICustomMetaDataItem
    {
        CustomMetaData? customMetaData = null;
        var results = new List<CustomMetaData>();

        grid.Read<CustomMetaData, CustomValue, int>(
            (cmd, cv) =>
            {
                if (customMetaData == null || customMetaData.CustomMetaDataId != cmd.CustomMetaDataId)
                {
                    customMetaData = cmd;
                    // The row object itself becomes the group and its values list is reset, so
                    // later rows with the same id attach to it.
                    customMetaData.CustomValues = [];
                    results.Add(cmd);
                }

                // Dapper returns cv as null when its CustomValueId column is NULL, so metadata
                // without values stays empty; a repeated CustomValueId within a group is skipped.
                if (cv != null && !customMetaData.CustomValues.Any(customValue =>
                        customValue.CustomValueId == cv.CustomValueId))
                {
                    customMetaData.CustomValues.Add(cv);
                }

                return 1;
            }, "CustomValueId").ToList();

        // The grid is read before this check even when there is no parent, so the following
        // readers stay aligned with their result sets.
        if (itemDictionary.Count == 0)
        {
            return;
        }

        // From here on exactly one parent is required; Single throws when there are several.
        var item = itemDictionary.Single().Value;
        item.CustomMetaDatas!.AddRange(results);
    }

    /// <summary>
    /// Gives each parent a fresh List of the descriptor's Type for every list property before any
    /// reader runs, replacing whatever the parent held. Type must match the property's element
    /// type, or SetValue throws ArgumentException.
    /// </summary>
    protected void InitAllLists<T>(List<QueryMultiSelectData<T>> dataToFetch, List<T> objects)
    {
        foreach (var o in objects)
        {
            foreach (var data in dataToFetch)
            {
                if (data.PropertyInfo != null && data.PropertyIsList)
                {
                    var paramType = typeof(List<>).MakeGenericType(data.Type!);

                    data.PropertyInfo!.SetValue(o, Activator.CreateInstance(paramType));
                }
            }
        }
    }

    /// <summary>
    /// Finds the parent property for child type T2. With no propertyName, a list property must be
    /// named T2's name plus "s" and a non-list property T2's exact name; a given propertyName must
    /// match exactly. The first match wins; with none, PropertyInfo stays null. SplitOn defaults to
    /// T2's name plus "Id", so T2 = Tag gives property Tags and split column TagId.
    /// </summary>
    protected QueryMultiSelectData<T> MakeReadMethod<T, T2>(ReadMethod<T>? readMethod = null, string? splitOn = null,
        System.Reflection.PropertyInfo[]? propertyInfos = null, string? propertyName = null)
    {
        Type t1 = typeof(T2);
        propertyInfos ??= typeof(T).GetProperties();

        var addS = false;
        if (string.IsNullOrEmpty(propertyName))
        {
            addS = true;
            propertyName = t1.Name;
        }

        var pi = propertyInfos
            .FirstOrDefault(pi => !addS || !PropertyIsList(pi) ? string.Equals(pi.Name, propertyName) : string.Equals(pi.Name, propertyName + "s"));
        splitOn ??= t1.Name + "Id";

        var retVal = new QueryMultiSelectData<T>(t1, pi, splitOn, readMethod);

        // A default reader is chosen only when none was given and a property was found; otherwise
        // ReadMethod stays null and QueryMultiSelect throws on it. The defaults expect a parent-id
        // column first, so single-parent sets need a _Single reader passed explicitly.
        if (readMethod == null && retVal.PropertyInfo != null)
        {
            if (retVal.PropertyIsList)
            {
                retVal.ReadMethod = this.DefaultReadMethod_List<T, T2>;
            }
            else
            {
                retVal.ReadMethod = this.DefaultReadMethod_Object<T, T2>;
            }
        }

        return retVal;
    }

    /// <summary>
    /// The name and split column are explicit, so the list property must be called Tags and each
    /// row must hold the parent id followed by Tag columns from TagId on.
    /// </summary>
    protected QueryMultiSelectData<T> MakeTagsReadMethod<T>() where T : ITaggable =>
        this.MakeReadMethod<T, Tag>(null, "TagId", null, "Tags");

    /// <summary>
    /// Each overload builds one descriptor per child type in type-argument order, with r1, r2…
    /// paired to T2, T3…. That order must match the order of the result sets the procedure returns
    /// after the parent set.
    /// </summary>
    protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2>(ReadMethod<T>? readMethod = null)
    {
        return
        [
            this.MakeReadMethod<T, T2>(readMethod)
        ];
    }

    protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3>(ReadMethod<T>? r1 = null,
        ReadMethod<T>? r2 = null)
    {
        // The property list is read once and shared by all descriptors of this overload.
        var props = typeof(T).GetProperties();
        return
        [
            this.MakeReadMethod<T, T2>(r1, null, props),
            this.MakeReadMethod<T, T3>(r2, null, props)
        ];
    }

    protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4>(ReadMethod<T>? r1 = null,
        ReadMethod<T>? r2 = null, ReadMethod<T>? r3 = null)
    {
        var props = typeof(T).GetProperties();
        return
        [
            this.MakeReadMethod<T, T2>(r1, null, props),
            this.MakeReadMethod<T, T3>(r2, null, props),
            this.MakeReadMethod<T, T4>(r3, null, props)
        ];
    }

    protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5>(ReadMethod<T>? r1 = null,
        ReadMethod<T>? r2 = null, ReadMethod<T>? r3 = null, ReadMethod<T>? r4 = null)
    {
        var props = typeof(T).GetProperties();
        return
        [
            this.MakeReadMethod<T, T2>(r1, null, props),
            this.MakeReadMethod<T, T3>(r2, null, props),
            this.MakeReadMethod<T, T4>(r3, null, props),
            this.MakeReadMethod<T, T5>(r4, null, props)
        ];
    }

    protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6>(ReadMethod<T>? r1 = null,
        ReadMethod<T>? r2 = null, ReadMethod<T>? r3 = null, ReadMethod<T>? r4 = null, ReadMethod<T>? r5 = null)
    {
        var props = typeof(T).GetProperties();
        return
        [
            this.MakeReadMethod<T, T2>(r1, null, props),
            this.MakeReadMethod<T, T3>(r2, null, props),
            this.MakeReadMethod<T, T4>(r3, null, props),
            this.MakeReadMethod<T, T5>(r4, null, props),
            this.MakeReadMethod<T, T6>(r5, null, props)
        ];
    }

    protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7>(ReadMethod<T>? r1 = null,
        ReadMethod<T>? r2 = null, ReadMethod<T>? r3 = null, ReadMethod<T>? r4 = null, ReadMethod<T>? r5 = null,
        ReadMethod<T>? r6 = null)
    {
        var props = typeof(T).GetProperties();
        return
        [
            this.MakeReadMethod<T, T2>(r1, null, props),
            this.MakeReadMethod<T, T3>(r2, null, props),
            this.MakeReadMethod<T, T4>(r3, null, props),
            this.MakeReadMethod<T, T5>(r4, null, props),
            this.MakeReadMethod<T, T6>(r5, null, props),
            this.MakeReadMethod<T, T7>(r6, null, props)
        ];
    }

    protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7, T8>(ReadMethod<T>? r1 = null,
        ReadMethod<T>? r2 = null, ReadMethod<T>? r3 = null, ReadMethod<T>? r4 = null, ReadMethod<T>? r5 = null,
        ReadMethod<T>? r6 = null, ReadMethod<T>? r7 = null)
    {
        var props = typeof(T).GetProperties();
        return
        [
            this.MakeReadMethod<T, T2>(r1, null, props),
            this.MakeReadMethod<T, T3>(r2, null, props),
            this.MakeReadMethod<T, T4>(r3, null, props),
            this.MakeReadMethod<T, T5>(r4, null, props),
            this.MakeReadMethod<T, T6>(r5, null, props),
            this.MakeReadMethod<T, T7>(r6, null, props),
            this.MakeReadMethod<T, T8>(r7, null, props)
        ];
    }

    protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7, T8, T9>(
        ReadMethod<T>? r1 = null, ReadMethod<T>? r2 = null, ReadMethod<T>? r3 = null, ReadMethod<T>? r4 = null,
        ReadMethod<T>? r5 = null, ReadMethod<T>? r6 = null, ReadMethod<T>? r7 = null, ReadMethod<T>? r8 = null)
    {
        var props = typeof(T).GetProperties();
        return
        [
            this.MakeReadMethod<T, T2>(r1, null, props),
            this.MakeReadMethod<T, T3>(r2, null, props),
            this.MakeReadMethod<T, T4>(r3, null, props),
            this.MakeReadMethod<T, T5>(r4, null, props),
            this.MakeReadMethod<T, T6>(r5, null, props),
            this.MakeReadMethod<T, T7>(r6, null, props),
            this.MakeReadMethod<T, T8>(r7, null, props),
            this.MakeReadMethod<T, T9>(r8, null, props)
        ];
    }

    protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7, T8, T9, T10>(
        ReadMethod<T>? r1 = null, ReadMethod<T>? r2 = null, ReadMethod<T>? r3 = null, ReadMethod<T>? r4 = null,
        ReadMethod<T>? r5 = null, ReadMethod<T>? r6 = null, ReadMethod<T>? r7 = null, ReadMethod<T>? r8 = null,
        ReadMethod<T>? r9 = null)
    {
        var props = typeof(T).GetProperties();
        return
        [
            this.MakeReadMethod<T, T2>(r1, null, props),
            this.MakeReadMethod<T, T3>(r2, null, props),
            this.MakeReadMethod<T, T4>(r3, null, props),
            this.MakeReadMethod<T, T5>(r4, null, props),
            this.MakeReadMethod<T, T6>(r5, null, props),
            this.MakeReadMethod<T, T7>(r6, null, props),
            this.MakeReadMethod<T, T8>(r7, null, props),
            this.MakeReadMethod<T, T9>(r8, null, props),
            this.MakeReadMethod<T, T10>(r9, null, props)
        ];
    }

    protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(
        ReadMethod<T>? r1 = null, ReadMethod<T>? r2 = null, ReadMethod<T>? r3 = null, ReadMethod<T>? r4 = null,
        ReadMethod<T>? r5 = null, ReadMethod<T>? r6 = null, ReadMethod<T>? r7 = null, ReadMethod<T>? r8 = null,
        ReadMethod<T>? r9 = null, ReadMethod<T>? r10 = null)
    {
        var props = typeof(T).GetProperties();
        return
        [
            this.MakeReadMethod<T, T2>(r1, null, props),
            this.MakeReadMethod<T, T3>(r2, null, props),
            this.MakeReadMethod<T, T4>(r3, null, props),
            this.MakeReadMethod<T, T5>(r4, null, props),
            this.MakeReadMethod<T, T6>(r5, null, props),
            this.MakeReadMethod<T, T7>(r6, null, props),
            this.MakeReadMethod<T, T8>(r7, null, props),
            this.MakeReadMethod<T, T9>(r8, null, props),
            this.MakeReadMethod<T, T10>(r9, null, props),
            this.MakeReadMethod<T, T11>(r10, null, props)
        ];
    }

    protected List<QueryMultiSelectData<T>> MakeReadMethods<T, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(
        ReadMethod<T>? r1 = null, ReadMethod<T>? r2 = null, ReadMethod<T>? r3 = null, ReadMethod<T>? r4 = null,
        ReadMethod<T>? r5 = null, ReadMethod<T>? r6 = null, ReadMethod<T>? r7 = null, ReadMethod<T>? r8 = null,
        ReadMethod<T>? r9 = null, ReadMethod<T>? r10 = null, ReadMethod<T>? r11 = null)
    {
        var props = typeof(T).GetProperties();
        return
        [
            this.MakeReadMethod<T, T2>(r1, null, props),
            this.MakeReadMethod<T, T3>(r2, null, props),
            this.MakeReadMethod<T, T4>(r3, null, props),
            this.MakeReadMethod<T, T5>(r4, null, props),
            this.MakeReadMethod<T, T6>(r5, null, props),
            this.MakeReadMethod<T, T7>(r6, null, props),
            this.MakeReadMethod<T, T8>(r7, null, props),
            this.MakeReadMethod<T, T9>(r8, null, props),
            this.MakeReadMethod<T, T10>(r9, null, props),
            this.MakeReadMethod<T, T11>(r10, null, props),
            this.MakeReadMethod<T, T12>(r11, null, props)
        ];
    }

    /// <summary>
    /// Reads the first result set as parents, indexes them by itemIdGetter and prepares their list
    /// properties. It then runs each descriptor's reader on the next result set in turn. For
    /// example, with MakeReadMethods&lt;Item, A, B&gt;() the procedure returns parents, then (item
    /// id, A columns), then (item id, B columns).
    /// </summary>
    protected List<T> QueryMultiSelect<T>(
        DynamicParameters p, string procedureName,
        List<QueryMultiSelectData<T>> dataToFetch,
        Func<T, int> itemIdGetter,
        Func<SqlMapper.GridReader, List<T>>? customInitialReader = null)
    {
        using var conn = CreateConnection();
        using var gridReader = conn.QueryMultiple(procedureName, p, null, DefaultCommandTimeoutSeconds, CommandType.StoredProcedure);
        // A custom initial reader must consume exactly the parent set, so the grid ends up at the
        // first child set.
        var objects = customInitialReader != null ? customInitialReader(gridReader) : gridReader.Read<T>().ToList();
        // With null dataToFetch only the parent set is read, and any other result sets are left
        // unread.
        if (dataToFetch != null)
        {
            // ToDictionary throws ArgumentException when two parents share an id, so parent ids
            // must be unique.
            var dictionary = objects.ToDictionary(itemIdGetter, lv => lv);
            // Lists must exist before the readers run, because the list readers add into them.
            this.InitAllLists(dataToFetch, objects);

            foreach (var tpl in dataToFetch)
            {
                if (tpl.ReadMethod != null)
                {
                    tpl.ReadMethod(tpl, dictionary, gridReader);
                }
                else
                {
                    throw new Exception("Critical error - No ReadMethod found");
                }
            }
        }

        return objects;
    }

    /// <summary>
    /// Any IEnumerable type other than string counts as a list, so arrays and dictionaries qualify
    /// as well.
    /// </summary>
    protected static bool PropertyIsList(System.Reflection.PropertyInfo? propertyInfo)
    {
        return propertyInfo != null && propertyInfo.PropertyType != typeof(string) &&
               typeof(System.Collections.IEnumerable).IsAssignableFrom(propertyInfo.PropertyType);
    }

    #endregion QueryMultiSelect

    #region Tag type-locked mixin helpers

    /// <summary>Writes an item's tag set; no-op when tags are not populated.</summary>
    protected void WithoutTransaction_SetTagsForItem<T>(T item, Guid correlationId) where T : IConfigItem, ITaggable
    {
        // A null item or null Tags means the tags were not loaded, so stored tags are left alone;
        // an empty list is passed on like any other set.
        if (item?.Tags == null)
        {
            return;
        }

        // The pattern match unwraps the nullable id; an item without one throws instead of writing
        // tags against a missing id.
        if (item.GetItemId() is not { } itemId)
        {
            throw new InvalidOperationException($"Cannot set tags on a {typeof(T).Name} that has no id. Assign the id from the insert result onto the item before setting its tags.");
        }

        // The Tags instance is built from this instance's connection string and current user.
        var tagsDAL = new Tags(connectionString, currentUser);
        tagsDAL.SetTagsForItem(itemId, item.GetConfigItemType(), item.Tags, correlationId);
    }

    /// <summary>Adds an optional tag-id filter as an IdArrayTableType table-valued parameter.</summary>
    protected static void AddTagIdsFilter(DynamicParameters p, IEnumerable<int>? tagIds)
    {
        // A null tagIds is passed through as null; IdArrayTableType.AddIdTable decides how an
        // absent list is sent.
        IdArrayTableType.AddIdTable(p, tagIds?.ToList(), "tagIds");
    }

    /// <summary>Light list reader: materialises the (item x tag) rows returned by a proc into items carrying
    /// populated Tags; untagged items carry an empty Tags list.</summary>
    internal List<T> QueryLightWithTags<T>(DynamicParameters p, string procedureName) where T : IConfigItem, ITaggable
    {
        // current and currentId track the item being assembled, so all rows for one item must
        // arrive consecutively for grouping to work.
        T? current = default;
        int? currentId = null;
        var items = new List<T>();

        using var conn = CreateConnection();
        // Dapper builds a fresh T for every row; only the first instance per id is kept. No
        // timeout is passed, so the command's default limit applies.
        conn.Query<T, Tag, T>(
            procedureName,
            (item, tag) =>
            {
                var itemIdValue = item.GetItemId();
                // For example, rows (item 3, tag 1), (item 3, tag 2) and (item 4, no tag) produce
                // item 3 with tags [1, 2] and item 4 with an empty list.
                if (current == null || currentId != itemIdValue)
                {
                    current = item;
                    currentId = itemIdValue;
                    current.Tags = [];
                    items.Add(current);
                }
                // tag is null when its TagId column is NULL, which is how an untagged item
                // appears; a TagId repeated for the same item is skipped.
                if (tag != null && !current.Tags.Any(a => a.TagId == tag.TagId))
                {
                    current.Tags.Add(tag);
                }

                return current;
            },
            p,
            splitOn: "TagId",
            commandType: CommandType.StoredProcedure);

        // The result comes from the collected groups, not from Dapper's return value, which holds
        // one entry per row.
        return items;
    }

    #endregion Tag type-locked mixin helpers

    /// <summary>
    /// Executes a stored procedure with a provided connection.
    /// </summary>
    /// <param name="dynamicParameters"></param>
    /// <param name="procedureName"></param>
    /// <param name="connection"></param>
    /// <param name="transaction"></param>
    protected void Execute(DynamicParameters dynamicParameters, string procedureName, DbConnection connection, DbTransaction? transaction = null)
    {
        _ = connection.Execute(procedureName, dynamicParameters, transaction, commandTimeout: DefaultCommandTimeoutSeconds, commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Gets a SqlCommand with connection and stored procedure name.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="storedProcedureName">Name of the stored procedure.</param>
    /// <param name="sqlParameter">Parameter</param>
    /// <returns></returns>
    protected virtual DbCommand GetSqlCommand(DbConnection connection, string storedProcedureName, SqlParameter? sqlParameter)
    {
        DbCommand sqlCommand = GetSqlCommand(connection, storedProcedureName);

        if (sqlParameter != null)
        {
            sqlCommand.Parameters.Add(sqlParameter);
        }

        return sqlCommand;
    }

    protected virtual void SetDBNullableValue(object? value, SqlParameter sqlParameter)
    {
        // Null values are sent as DBNull, because a parameter whose Value is null is not sent
        // to the server at all.
        sqlParameter.IsNullable = true;
        if (value == null)
        {
            sqlParameter.Value = DBNull.Value;
        }
        else
        {
            sqlParameter.Value = value;
        }
    }

    protected virtual object GetDBNullableValue(object value)
    {
        if (value == null)
        {
            return DBNull.Value;
        }
        return value;
    }

    internal List<T> QueryLight<T>(string procedureName)
    {
        using DbConnection connection = this.CreateConnection();
        var rows = connection.Query<T>(procedureName, null, null, true, default, CommandType.StoredProcedure);
        return rows.ToList();
    }

    /// <summary>
    /// Runs SQL text built here, such as QueryBuilder's, and returns the count in its first column.
    /// </summary>
    protected int CountRawQuery(string sql, DynamicParameters parameters)
    {
        using var conn = CreateConnection();
        return conn.ExecuteScalar<int>(sql, parameters, null, DefaultCommandTimeoutSeconds, CommandType.Text);
    }

    /// <summary>
    /// Runs SQL text built here and returns the number of rows it changed.
    /// </summary>
    protected int ExecuteRawAndCount(string sql, DynamicParameters parameters)
    {
        using var conn = CreateConnection();
        return conn.Execute(sql, parameters, null, DefaultCommandTimeoutSeconds, CommandType.Text);
    }
}
