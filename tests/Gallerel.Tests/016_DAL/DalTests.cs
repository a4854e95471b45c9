/*
 * Checks the data-access layer without a database. Statement builders are called directly and
 * their SQL is compared as text. The data-access classes are subclassed only to return a Capture
 * from CreateConnection, so their own query and parameter building runs, and each command they
 * issue is recorded with its text, type and parameter values. Row results come from a DataTable
 * that a test fills, which lets the tests check how joined rows are folded into nested objects.
 */
using System.Data;
using System.Data.Common;
using System.Text;
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Queries;

namespace Gallerel.Tests.DAL;

using Service = Gallerel.Libraries.Model.Config.Service;

public class DalTests
{
    /// <summary>
    /// Points at port 1 on loopback with a one-second timeout and no retries, so any attempt to
    /// open it fails fast with a SqlException; tests use that failure to tell whether a connection
    /// was opened.
    /// </summary>
    private const string ClosedPort = "Data Source=127.0.0.1,1;Connect Timeout=1;ConnectRetryCount=0;TrustServerCertificate=True";

    [Fact]
    public void LogDatabaseBranchOnItsServerCarriesIdsAndFilterValues()
    {
        var exec = RemoteLogDatabaseBranch.Build("LOGSRV", "Logs",
            "SELECT [E].[EventId] FROM [dbo].[Events] [E] WHERE [E].[LogDateTime] BETWEEN @logDateTimeFrom AND @logDateTimeTo AND [E].[EndPointId] IN (SELECT [Id] FROM @endPointIds) AND [E].[LogText] LIKE @value1 AND [E].[ProcessName] <> 'x'",
            ["%order%"], [new RemoteLogDatabaseBranch.Table("@endPointIds", "Id", "INT", [3, 4])]);

        // The endpoint id table is not passed to the other server; it is declared and filled with
        // the literal rows (3),(4) at the start of the executed statement.
        Assert.StartsWith("EXEC [LOGSRV].[Logs].[sys].[sp_executesql] @stmt = N'DECLARE @endPointIds TABLE ([Id] INT NOT NULL);\r\nINSERT INTO @endPointIds ([Id]) VALUES (3),(4);\r\nSELECT", exec);
        // The statement is sent inside an N'...' literal, so each single quote in the original SQL
        // is doubled.
        Assert.Contains("[E].[ProcessName] <> ''x''", exec);
        // Only scalar parameters are declared in @params, the dates as DATETIMEOFFSET(7) and the
        // LIKE value as NVARCHAR(4000), and each is passed from the local variable of the same
        // name.
        Assert.EndsWith("', @params = N'@logDateTimeFrom DATETIMEOFFSET(7), @logDateTimeTo DATETIMEOFFSET(7), @value1 NVARCHAR(4000)', @logDateTimeFrom = @logDateTimeFrom, @logDateTimeTo = @logDateTimeTo, @value1 = @value1;\r\n", exec);
        // A parameter with no known type cannot be declared on the other server.
        Assert.Null(RemoteLogDatabaseBranch.Build("LOGSRV", "Logs", "SELECT @other", [], []));
    }

    [Fact]
    public void OnlyServiceIdsAreSentAsIdTable()
    {
        var sql = new StringBuilder();
        var p = new DynamicParameters();

        // An empty id list adds no SQL, and, as the single parameter name checked below shows, no
        // parameter either.
        LogSearch.AppendOnlyServiceIdsByTransportContract(sql, p, []);
        Assert.Empty(sql.ToString());

        LogSearch.AppendOnlyServiceIdsByTransportContract(sql, p, [5, 7]);
        // The ids travel as one table parameter, named without a leading @, and the filter reads
        // them with a subquery.
        Assert.EndsWith("AND OTC.[ServiceId] IN (SELECT [Id] FROM @onlyServiceIdsByTransportContract))", sql.ToString());
        Assert.Equal(["onlyServiceIdsByTransportContract"], p.ParameterNames);
    }

    [Fact]
    public void QueryBuilderFiltersPagesAndOrdersServices()
    {
        var db = new Capture();
        new ServiceRows(db).Select([new ItemWhere(ConfigItemTypes.Service, "pay")], new OrderedPagedResult(10, 3, "Name"));

        var command = Assert.Single(db.Commands);
        Assert.Equal(CommandType.Text, command.CommandType);
        var sql = command.CommandText.ReplaceLineEndings("\n");
        // One @value1 is matched with LIKE against both Name and Description, with backslash
        // declared as the escape character.
        Assert.Contains("ROW_NUMBER() OVER(ORDER BY Name) AS [RowNumber]\n FROM [Services] AS S\nWHERE\n(S.[Name] LIKE @value1 ESCAPE '\\' OR S.[Description] LIKE @value1 ESCAPE '\\')", sql);
        // Page 3 at 10 rows per page covers row numbers (3 - 1) × 10 + 1 = 21 through 3 × 10 = 30.
        Assert.EndsWith("WHERE [RowNumber] BETWEEN 21 AND 30\nORDER BY [RowNumber]", sql);
        // The search text is wrapped in % on both sides, so it matches anywhere in the column.
        Assert.Equal("%pay%", command.Values["@value1"]);
    }

    [Fact]
    public void QueryBuilderFiltersServicesByTheirOwnIntProperty()
    {
        var db = new Capture();
        new ServiceRows(db).Select([new IntItemPropertyWhere { Type = ConfigItemTypes.Service, PropertyName = "Direction", Value = 2 }], new OrderedPagedResult(10, 1, "Name"));

        // The integer is written into the SQL as a literal on the service's own column, not sent
        // as a parameter.
        Assert.Contains("S.[Direction] = 2", Assert.Single(db.Commands).CommandText);
    }

    [Fact]
    public void QueryBuilderMatchesWildcardCharactersInNamesLiterally()
    {
        var db = new Capture();
        new ServiceRows(db).Select([new ItemWhere(ConfigItemTypes.Service, "50%_a")], new OrderedPagedResult(10, 1, "Name"));

        // The % and _ in the search text are each preceded by a backslash, which the ESCAPE clause
        // makes literal; only the outer % stay wildcards.
        Assert.Equal("%50\\%\\_a%", Assert.Single(db.Commands).Values["@value1"]);
    }

    [Fact]
    public void NotificationSearchWithoutLogDatabasesFindsNothing()
    {
        var notifications = new DistributedNotifications(ClosedPort, "tester");

        // ClosedPort would throw if it were opened, so an empty result shows that no connection is
        // made when the list of log databases is empty.
        Assert.Empty(notifications.NotificationSearch(new() { LogDatabases = [], Page = 1, NumberOfItems = 10 }));
    }

    [Fact]
    public void ReadAndWriteCallTheirProcedures()
    {
        var db = new Capture();
        var tags = new CapturedTags(db);

        tags.SelectById(7);
        tags.Delete(new Tag { TagId = 7 }, Guid.Empty);
        new CapturedArticles(db).SelectHiddenByLinks([3, 4, 3], new ArticleLinkVisibility(true, [2], []));

        // Each call issues exactly one stored procedure, named in the command text, in the order
        // of the calls.
        Assert.Equal(["cnfg_Tags_SelectById", "cnfg_Tags_Delete", "cnfg_Articles_SelectHiddenByLinks"], db.Commands.Select(c => c.CommandText));
        Assert.All(db.Commands, c => Assert.Equal(CommandType.StoredProcedure, c.CommandType));
        Assert.Equal(7, db.Commands[0].Values["@tagId"]);
        Assert.Equal("tester", db.Commands[1].Values["@domainUser"]);
        // Repeated ids are sent once, as a table-valued parameter.
        var ids = (DataTable)db.Commands[2].Values["@articleIds"]!;
        Assert.Equal([3, 4], ids.Rows.Cast<DataRow>().Select(r => (int)r[0]));
        Assert.Equal(true, db.Commands[2].Values["@linkRestricted"]);
    }

    [Fact]
    public void ReadAndWriteOpenTheGivenConnectionString()
    {
        var tags = new Tags(ClosedPort, "tester");

        // Without a CreateConnection override the class connects to ClosedPort, so the
        // SqlException shows that both methods open the connection string they were constructed
        // with.
        Assert.ThrowsAny<SqlException>(() => tags.SelectById(7));
        Assert.ThrowsAny<SqlException>(() => tags.Delete(new Tag { TagId = 7 }, Guid.Empty));
    }

    [Fact]
    public void CustomValuesByMetaDataSendTheMatchNameOnlyFlag()
    {
        var db = new Capture();
        new CapturedCustomValues(db).SelectByCustomMetaDataId(5, 10, 1, false, "ord", false, matchNameOnly: true);

        Assert.Equal(true, Assert.Single(db.Commands).Values["@matchNameOnly"]);
    }

    [Fact]
    public void MonitorViewUsersStayWithTheirRole()
    {
        var db = new Capture();
        foreach (var column in new[] { "MonitorViewId", "AlarmId", "RoleId", "UserId", "ArticleTagId" })
        {
            db.Rows.Columns.Add(column, typeof(int));
        }
        // Three joined rows of view 1: role 10 with user 100 under alarm 1 and user 101 under
        // alarm 2, and role 20 with user 200.
        db.Rows.Rows.Add(1, 1, 10, 100, DBNull.Value);
        db.Rows.Rows.Add(1, 1, 20, 200, DBNull.Value);
        db.Rows.Rows.Add(1, 2, 10, 101, DBNull.Value);

        var view = Assert.Single(new CapturedMonitorViews(db).SelectAll(false));

        // Users stay under the role of the row they came from, and role 10's users from both
        // alarms are merged into one list.
        Assert.Equal([100, 101], view.Roles.Single(r => r.RoleId == 10).Users.Select(u => u.UserId!.Value));
        Assert.Equal([200], view.Roles.Single(r => r.RoleId == 20).Users.Select(u => u.UserId!.Value));
    }

    [Fact]
    public void NextServiceGetsItsOwnCopyOfASharedTransportContract()
    {
        var db = new Capture();
        foreach (var column in new[] { "ServiceId", "SystemId", "TransportContractId", "EndPointId", "EndPointTypeId", "LogAgentId", "MessageTypeId" })
        {
            db.Rows.Columns.Add(column, typeof(int));
        }
        db.Rows.Rows.Add(1, 1, 5, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
        db.Rows.Rows.Add(2, 1, 5, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);

        var services = new CapturedServices(db).SelectByIntegrationId(9);

        // Both services, not only the first one read, must each carry exactly one contract with id
        // 5.
        Assert.All(services, s => Assert.Equal(5, Assert.Single(s.TransportContracts).TransportContractId));
    }

    /// <summary>
    /// Generic service query builder whose only change is that its connection is the given Capture;
    /// the Captured classes below do the same for specific data-access classes.
    /// </summary>
    private sealed class ServiceRows(Capture db) : DynamicDataAccess<Service>(ClosedPort, "tester", ConfigItemTypes.Service)
    {
        protected override DbConnection CreateConnection() => db;
    }

    private sealed class CapturedServices(Capture db) : Services(ClosedPort, "tester")
    {
        protected override DbConnection CreateConnection() => db;
    }

    private sealed class CapturedTags(Capture db) : Tags(ClosedPort, "tester")
    {
        protected override DbConnection CreateConnection() => db;
    }

    private sealed class CapturedArticles(Capture db) : Articles(ClosedPort, "tester")
    {
        protected override DbConnection CreateConnection() => db;
    }

    private sealed class CapturedCustomValues(Capture db) : CustomValues(ClosedPort, "tester")
    {
        protected override DbConnection CreateConnection() => db;
    }

    private sealed class CapturedMonitorViews(Capture db) : MonitorViews(ClosedPort, "tester")
    {
        protected override DbConnection CreateConnection() => db;
    }

    /// <summary>An open connection that keeps every command it is given and returns the rows of Rows
    /// (none unless a test adds them).</summary>
    internal sealed class Capture : DbConnection
    {
        /// <summary>
        /// Every command created through this connection, in creation order, so tests can index the
        /// calls they made.
        /// </summary>
        public List<Command> Commands { get; } = [];
        /// <summary>
        /// One table shared by all commands; each reader is created fresh from it, so every query
        /// sees all of its rows from the start.
        /// </summary>
        public DataTable Rows { get; } = new();

        public override string ConnectionString { get; set; } = "";
        public override string Database => "";
        public override string DataSource => "";
        public override string ServerVersion => "";
        /// <summary>
        /// Always reports Open while Open and Close do nothing, so one instance can serve any
        /// number of calls.
        /// </summary>
        public override ConnectionState State => ConnectionState.Open;
        public override void ChangeDatabase(string databaseName) { }
        public override void Close() { }
        public override void Open() { }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();

        protected override DbCommand CreateDbCommand()
        {
            var command = new Command(Rows);
            Commands.Add(command);
            return command;
        }

        /// <summary>Keeps its parameter values as they were when it ran.</summary>
        public sealed class Command(DataTable rows) : DbCommand
        {
            /// <summary>
            /// Holds the parameter collection, so parameters created through this command are
            /// SqlParameters, the type Ran iterates.
            /// </summary>
            private readonly SqlCommand _parameters = new();

            public Dictionary<string, object?> Values { get; } = [];

            public override string CommandText { get; set; } = "";
            public override int CommandTimeout { get; set; }
            public override CommandType CommandType { get; set; }
            public override bool DesignTimeVisible { get; set; }
            public override UpdateRowSource UpdatedRowSource { get; set; }
            protected override DbConnection? DbConnection { get; set; }
            protected override DbParameterCollection DbParameterCollection => _parameters.Parameters;
            protected override DbTransaction? DbTransaction { get; set; }
            public override void Cancel() { }
            public override int ExecuteNonQuery() => Ran(1);
            public override object? ExecuteScalar() => Ran(0);
            public override void Prepare() { }
            protected override DbParameter CreateDbParameter() => _parameters.CreateParameter();
            protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Ran(rows.CreateDataReader());

            private T Ran<T>(T result)
            {
                // Values are copied at run time, so later changes to the parameter objects do not
                // alter what a test sees.
                foreach (SqlParameter parameter in _parameters.Parameters)
                {
                    // Names are stored with a leading @ either way, so a parameter the caller
                    // named tagId is found as @tagId.
                    Values[parameter.ParameterName.StartsWith('@') ? parameter.ParameterName : "@" + parameter.ParameterName] = parameter.Value;
                }

                return result;
            }
        }
    }
}
