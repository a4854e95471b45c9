/*
 * Runs the SQL service host against one real PostgreSQL database and two SQL Server connection
 * strings that reach no server, and checks its HTTP routes from outside. SqlHostFixture creates a
 * database with a random name and writes a settings file that names it. It then starts the host in
 * a separate AppDomain through HostRunner, and drops the database again on Dispose. The tests see
 * the host only through its HTTP answers and the settings file it saves. One fixture serves every
 * test in SqlHostTests, so what one test saves stays in the settings that the others read.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Gallerel.Classic.Tests.Service;
using Gallerel.MonitoringAgent.SQLHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;

namespace Gallerel.Classic.Tests.SQL
{
    /// <summary>
    /// The SQL service host (124) in its own AppDomain, monitoring a database made here on the
    /// PostgreSQL server of GALLEREL_POSTGRES (default 127.0.0.1:5432, postgres/gallerel), and a SQL
    /// Server and an Azure SQL Database at 127.0.0.1,1433, where none runs.
    /// </summary>
    public sealed class SqlHostFixture : IDisposable
    {
        /// <summary>
        /// Sent as X-ApiKey by Call and Route unless a test passes another key or null.
        /// </summary>
        public const string Key = "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// The whole PostgreSQL connection string is taken from GALLEREL_POSTGRES when set; both
        /// the database creation and the monitored connection string are derived from it.
        /// </summary>
        private static readonly string Server = Environment.GetEnvironmentVariable("GALLEREL_POSTGRES") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=gallerel";

        private readonly SqlHostTests.HostRunner _runner;

        public SqlHostFixture()
        {
            // Eight hex digits of a new GUID keep the name unique per run and made only of
            // lowercase letters, digits and an underscore, so it can stand unquoted in CREATE and
            // DROP DATABASE.
            Database = "sqlhost_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The database has to exist before the host starts, since the statements of the Orders
            // entry run against it.
            Execute($"CREATE DATABASE {Database}");

            // The edit routes read Server and Database from a PostgreSQL connection string.
            var server = new NpgsqlConnectionStringBuilder(Server);
            // Host, port and credentials are copied from the server string, and Database names the
            // database just made; the statement edit test expects this name back as the Database
            // of the connection.
            var orders = $"Server={server.Host};Port={server.Port};User Id={server.Username};Password={server.Password};Database={Database}";
            // Connect Timeout=5 limits each failing attempt against this address to five seconds.
            var sqlServer = "Data Source=127.0.0.1,1433;Initial Catalog=msdb;Integrated Security=True;Connect Timeout=5";
            // One object serves as both the Job and the Backup thresholds, with a warning after
            // one day and an error after two; the job edit test expects this WarningTimeSpan back
            // for a job with no entry of its own.
            var thresholds = new { Enabled = true, ApplicationId = 1, WarningTimeSpan = "1.00:00:00", ErrorTimeSpan = "2.00:00:00" };

            // Each fixture gets its own port for the host's endpoint.
            Url = $"http://127.0.0.1:{TestPorts.FreePort()}/";

            var folder = ClassicDomain.NewFolder();
            SettingsFile = Path.Combine(folder, "settings.json");
            // The file is written before the host starts, and the host's save routes write their
            // changes back into it, which the tests read through Settings.
            File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(new
            {
                Environment = "Test",
                Version = "1.6",
                CultureInfo = "en-US",
                Applications = new[] { new { ApplicationId = 1, Name = "SQL Server" }, new { ApplicationId = 2, Name = "Orders" } },
                Connections = new[]
                {
                    new
                    {
                        // The Sessions statement belongs to this connection, so the Source test
                        // expects it to be rated like the connection itself.
                        Enabled = true, Name = "SQL Server", ApplicationId = 1, ConnectionString = sqlServer, Job = thresholds, Backup = thresholds,
                        SizeCheck = new { Enabled = true, ApplicationId = 1, WarningSizeMB = 2000, ErrorSizeMB = 4000 },
                        SqlStatements = new[] { new { Enabled = true, ApplicationId = 1, DisplayName = "Sessions", CommandType = 1, ExecuteCommand = "SELECT COUNT(*) FROM sys.dm_exec_sessions" } }
                    }
                },
                AzureSqlDatabases = new[]
                {
                    new { Enabled = true, Name = "Azure", ApplicationId = 1, ConnectionString = sqlServer.Replace("msdb", "orders"), SizeCheck = new { Enabled = true, WarningSize = 75, ErrorSize = 90 } }
                },
                PostgreSqlDatabases = new[]
                {
                    new
                    {
                        // Of the three statements, Name returns the database name, Backlog raises
                        // an exception with a hint, and Count is the one the statement edit test
                        // rewrites.
                        Enabled = true, Name = "Orders", ApplicationId = 2, ConnectionString = orders,
                        SqlStatements = new[]
                        {
                            new { Enabled = true, ApplicationId = 2, DisplayName = "Name", CommandType = 1, ExecuteCommand = "SELECT current_database()" },
                            new { Enabled = true, ApplicationId = 2, DisplayName = "Backlog", CommandType = 1, ExecuteCommand = "DO $$ BEGIN RAISE EXCEPTION 'backlog' USING HINT = 'Backlog above 100'; END $$" },
                            new { Enabled = true, ApplicationId = 2, DisplayName = "Count", CommandType = 1, ExecuteCommand = "SELECT 1" }
                        }
                    }
                }
            }));

            // HostRunner is a MarshalByRefObject, so Start and Stop run inside the new AppDomain;
            // the XML binds the SQL ServiceApi to Url over webHttpBinding.
            _runner = ClassicDomain.Create<SqlHostTests.HostRunner>(folder, SettingsFile,
                $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.SQL.ServiceApi\"><endpoint address=\"{Url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.SQL.Contracts.ISQLContract\"/></service></services></system.serviceModel>");
            _runner.Start();
        }

        public string Database { get; }

        public string Url { get; }

        public string SettingsFile { get; }

        /// <summary>
        /// Sends one request to the host and returns its status and body. A null apiKey leaves out
        /// the X-ApiKey header, which the base-route test uses to check refusals.
        /// </summary>
        public (HttpStatusCode Status, string Body) Call(string path, string apiKey = Key, string method = "GET", string body = null)
        {
            var request = WebRequest.CreateHttp(Url + path);
            request.Method = method;
            if (apiKey != null)
                request.Headers.Add("X-ApiKey", apiKey);
            if (body != null)
            {
                request.ContentType = "application/json";
                // Opening the request stream sends the headers, so Method and ContentType must be
                // set before the body is written.
                using (var writer = new StreamWriter(request.GetRequestStream()))
                    writer.Write(body);
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // HttpWebRequest throws for 4xx and 5xx answers; taking the response from the
                // exception lets tests assert on 401 and 400. A failure with no response, such as
                // a refused connection, still throws.
                response = (HttpWebResponse)ex.Response;
            }

            // Disposing the response frees the connection for the next call.
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return (response.StatusCode, reader.ReadToEnd());
        }

        /// <summary>
        /// The Collection of a route called with the resource, category and application (in the
        /// query of a GET, in the body of a POST, with the extra values).
        /// </summary>
        public JToken Route(string route, string resource, string category, string application, object extra = null, string method = "POST")
        {
            // These are the three names every route takes to pick a resource. Merge adds the extra
            // values and replaces a name given twice.
            var values = new JObject { ["resourceName"] = resource, ["categoryName"] = category, ["applicationName"] = application };
            if (extra != null)
                values.Merge(JObject.FromObject(extra));

            // A GET puts each value into the query, URL-escaped, and the cast to string also turns
            // numbers from extra into text. Any other method sends the values as a JSON body with
            // POST.
            var response = method == "GET"
                ? Call(route + "?" + string.Join("&", values.Properties().Select(p => p.Name + "=" + Uri.EscapeDataString((string)p.Value))))
                : Call(route, method: "POST", body: values.ToString());
            // The routes wrap their answer in Collection, which the tests read for either Items or
            // Error.
            return JObject.Parse(response.Body)["Collection"];
        }

        /// <summary>
        /// A lookup keyed by Name doesn't throw when several resources share a name; the tests call
        /// Single to claim there is exactly one.
        /// </summary>
        public ILookup<string, JToken> Resources() =>
            JObject.Parse(Call("Source").Body)["Resources"].ToLookup(r => (string)r["Name"]);

        /// <summary>
        /// Reads the file anew on each call, so it shows what the host has saved up to now.
        /// </summary>
        public JObject Settings() => JObject.Parse(File.ReadAllText(SettingsFile));

        public void Dispose()
        {
            // The host is stopped first so that it opens no new connections; WITH (FORCE) then
            // ends any connection still open to the database, which would otherwise block the
            // DROP.
            _runner.Stop();
            Execute($"DROP DATABASE IF EXISTS {Database} WITH (FORCE)");
        }

        private static void Execute(string sql)
        {
            // Enlist=false keeps the command out of any ambient transaction; Execute is used only
            // for CREATE and DROP DATABASE, which PostgreSQL doesn't run inside a transaction
            // block.
            using (var connection = new NpgsqlConnection(Server + ";Enlist=false"))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// All tests share one SqlHostFixture and so one host and one settings file; a test that saves
    /// changes leaves them in place for the others.
    /// </summary>
    public class SqlHostTests : IClassFixture<SqlHostFixture>
    {
        private readonly SqlHostFixture _host;

        public SqlHostTests(SqlHostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void BaseRoutesAnswerOnlyWithTheApiKey()
        {
            // IsAlive answers without any key, and its body is the JSON literal true.
            Assert.Equal("true", _host.Call("IsAlive", null).Body);
            Assert.Equal(HttpStatusCode.Unauthorized, _host.Call("Source", null).Status);
            // A well-formed key that isn't the configured one is refused like a missing key.
            Assert.Equal(HttpStatusCode.Unauthorized, _host.Call("Information", Guid.NewGuid().ToString()).Status);
            Assert.Equal(HttpStatusCode.OK, _host.Call("Information").Status);
            Assert.Equal("Test", (string)JObject.Parse(_host.Call("Source").Body)["Environment"]);
        }

        [Fact]
        public void SourceRunsThePostgreSqlStatementsAndReachesSqlClientForSqlServerAndAzure()
        {
            var resources = _host.Resources();

            // Status 0 with the database name as text shows that the Name statement ran on the
            // database the fixture made.
            Assert.Equal((0, _host.Database), ((int)resources["Name"].Single()["StatusCode"], (string)resources["Name"].Single()["LogText"]));
            // A statement that raises an exception (SQLSTATE P0001) rates its resource Error, with the hint.
            Assert.Equal((2, "Backlog above 100"), ((int)resources["Backlog"].Single()["StatusCode"], (string)resources["Backlog"].Single()["LogText"]));
            // The connection, its Sessions statement and the orders resource all use the SQL
            // Server address, where no server answers, and all get status 3.
            foreach (var name in new[] { "SQL Server", "Sessions", "orders" })
            {
                Assert.Equal(3, (int)resources[name].Single()["StatusCode"]);
            }

            Assert.StartsWith("There was a problem establishing the SQL connection to: 'SQL Server'", (string)resources["SQL Server"].Single()["LogText"]);
        }

        [Fact]
        public void JobRoutesValidateTheirInputAndReachSqlClient()
        {
            // An empty resource name is refused with code -1 before any server is reached; an
            // unknown application name gets a title of its own.
            Assert.Equal("-1", (string)_host.Route("StartSqlJob", "", "SQL Jobs", "SQL Server")["Error"]["Code"]);
            Assert.Equal("Application Id not defined.", (string)_host.Route("StopSqlJob", "Nightly", "SQL Jobs", "Nope")["Error"]["Title"]);

            // Each action passes validation and then fails at the unreachable server, so each
            // message starts with that route's own failure text.
            foreach (var (route, failure) in new[] { ("StartSqlJob", "StartSqlJob Action failed"), ("StopSqlJob", "StopSqlJob Action failed"), ("EnableSqlJob", "EnableSqlJob Action failed"), ("DisableSqlJob", "DisableSqlJob Action failed") })
            {
                Assert.StartsWith($"{failure} for resource 'Nightly'", (string)_host.Route(route, "Nightly", "SQL Jobs", "SQL Server")["Error"]["Message"]);
            }

            // The step and page values go in through extra, and the history route is the one
            // called with GET.
            Assert.StartsWith("Start job at step Action failed", (string)_host.Route("StartSqlJobAtStep", "Nightly", "SQL Jobs", "SQL Server", new { selectedStep = "Load" })["Error"]["Message"]);
            Assert.StartsWith("Action failed for resource 'Nightly'", (string)_host.Route("ViewSqlJobHistory", "Nightly", "SQL Jobs", "SQL Server", new { page = "1" }, "GET")["Error"]["Message"]);
        }

        [Fact]
        public void JobBackupAndSizeThresholdsAreEditedAndSaved()
        {
            // A job without its own entry is edited from the common thresholds of its connection.
            var job = _host.Route("EditSqlJob", "Nightly", "SQL Jobs", "SQL Server", method: "GET")["Items"][0]["Data"];
            // The server comes from the Data Source of the connection string and the warning from
            // the shared thresholds.
            Assert.Equal(("127.0.0.1,1433", "1.00:00:00"), ((string)job["DatabaseConnection"]["Server"], (string)job["Job"]["WarningTimeSpan"]));

            // Saving the job adds a SpecificJobs entry, and StatusOk is true even though the
            // server can't be reached.
            Assert.True((bool)_host.Route("SaveSqlJob", "Nightly", "SQL Jobs", "SQL Server", new { applicationId = 1, description = "Load", warningTimeSpan = "02:00:00", errorTimeSpan = "04:00:00", durationWarning = 0, durationError = 0, expectedState = false })["Items"][0]["Data"]["StatusOk"]);
            // A new backup entry takes the common time spans; the next save sets its own.
            var backup = new { applicationId = 1, description = "Orders", warningTimeSpan = "12:00:00", errorTimeSpan = "1.00:00:00" };
            _host.Route("SaveSqlBackup", "orders", "SQL Backups", "SQL Server", backup);
            // The first save, under the common category, created the entry with the common warning
            // of one day, not the 12:00:00 that was sent.
            Assert.Equal("1.00:00:00", (string)_host.Settings()["Connections"][0]["Backup"]["SpecificBackups"][0]["WarningTimeSpan"]);
            // The same values sent under the specific category now replace the entry's time spans.
            _host.Route("SaveSqlBackup", "orders", "SQL Backups - Specific", "SQL Server", backup);
            _host.Route("SaveSizeCheck", "orders", "SQL Size Checks", "SQL Server", new { errorSizeMB = 500, warningSizeMB = 400, transactionLogWarningSizeMB = 100, transactionLogErrorSizeMB = 200, description = "Orders", applicationId = 1 });
            _host.Route("SaveSizeCheckAzure", "orders", "Azure - SQL Size Checks", "SQL Server", new { errorSize = 95, warningSize = 80, sizeEvaluationType = 1, description = "Orders", applicationId = 1 });

            var connection = _host.Settings()["Connections"][0];
            Assert.Equal(("02:00:00", false), ((string)connection["Job"]["SpecificJobs"][0]["WarningTimeSpan"], (bool)connection["Job"]["SpecificJobs"][0]["ExpectedState"]));
            Assert.Equal("12:00:00", (string)connection["Backup"]["SpecificBackups"][0]["WarningTimeSpan"]);
            Assert.Equal(500, (int)connection["SizeCheck"]["SpecificSizeChecks"][0]["ErrorSizeMB"]);
            Assert.Equal((95, 1), ((int)_host.Settings()["AzureSqlDatabases"][0]["SizeCheck"]["ErrorSize"], (int)_host.Settings()["AzureSqlDatabases"][0]["SizeCheck"]["SizeEvaluationType"]));
            // The saves left the connection's name as it was.
            Assert.Equal("SQL Server", (string)connection["Name"]);

            // The edit of a job, backup or size with its own entry reads the instance.
            Assert.Equal("500", (string)_host.Route("EditSqlJob", "Nightly", "SQL Jobs - Specific", "SQL Server", method: "GET")["Error"]["Code"]);
            Assert.Equal("500", (string)_host.Route("EditSqlBackup", "orders", "SQL Backups - Specific", "SQL Server", method: "GET")["Error"]["Code"]);
            Assert.Equal("500", (string)_host.Route("EditSizeCheck", "orders", "SQL Size Checks - Specific", "SQL Server", method: "GET")["Error"]["Code"]);
        }

        [Fact]
        public void StatementIsEditedAndSavedAndRunsChanged()
        {
            // The edit returns the connection with the fixture's database, and the statement as
            // configured.
            var edit = _host.Route("EditStatement", "Count", "PostgreSQL - SQL Statements", "Orders", method: "GET")["Items"][0]["Data"];
            Assert.Equal((_host.Database, "SELECT 1"), ((string)edit["DatabaseConnection"]["Database"], (string)edit["Statement"]["ExecuteCommand"]));

            // The new text replaces the statement under the same display name, and Count keeps
            // application 2.
            _host.Route("SaveStatement", "Count", "PostgreSQL - SQL Statements", "Orders", new { newDisplayName = "Count", newApplicationId = 2, commandType = 1, description = "", executeCommand = "SELECT 2" });

            // The next Source runs the changed statement, and its single value becomes the log
            // text.
            Assert.Equal("2", (string)_host.Resources()["Count"].Single()["LogText"]);
        }

        [Fact]
        public void SettingsWithDuplicateApplicationsAreRefused()
        {
            // The file as it was before, to show that a refused save writes nothing.
            var before = File.ReadAllText(_host.SettingsFile);
            // Two applications with different ids share one name.
            var settings = new JObject { ["Applications"] = new JArray(new JObject { ["ApplicationId"] = 1, ["Name"] = "A" }, new JObject { ["ApplicationId"] = 2, ["Name"] = "A" }) };

            // The settings go by PUT as a JSON string literal that holds the JSON text, not as an
            // object.
            var response = JObject.Parse(_host.Call("SaveConfiguration", method: "PUT", body: JsonConvert.ToString(settings.ToString())).Body)["Collection"];

            Assert.Equal("400", (string)response["Error"]["Code"]);
            Assert.Equal(before, File.ReadAllText(_host.SettingsFile));
        }

        /// <summary>
        /// Created inside the host's AppDomain; as a MarshalByRefObject it is called from the test
        /// domain through a proxy, so the SQLHost it holds lives and runs there.
        /// </summary>
        public class HostRunner : MarshalByRefObject
        {
            private SQLHost _host;

            public void Start()
            {
                _host = new SQLHost();
                _host.Init();
            }

            public void Stop() => _host.Stop();
        }
    }
}
