/*
 * Runs the Database service host against a PostgreSQL database created for the run, then checks
 * its HTTP API from xUnit tests. The fixture creates the database, writes a settings file naming
 * it, a copy with a wrong password, and SQL Server and Azure connections, and then starts the host
 * in a separate domain through HostRunner. Every test in the class shares this one fixture and
 * therefore one host, one database and one settings file. Order matters at both ends: the database
 * must exist before the host starts, and the host is stopped before the database is dropped.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Gallerel.Classic.Tests.Service;
using Gallerel.MonitoringAgent.DatabaseHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;

namespace Gallerel.Classic.Tests.Database
{
    /// <summary>
    /// The Database service host (100) in its own AppDomain, monitoring a database made here on the
    /// PostgreSQL server of GALLEREL_POSTGRES (default 127.0.0.1:5432, postgres/gallerel), the same
    /// server with a wrong password, and a SQL Server and an Azure SQL Database at 127.0.0.1,1433.
    /// </summary>
    public sealed class DatabaseHostFixture : IDisposable
    {
        public const string Key = "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// The string names no database, so the CREATE and DROP statements run from outside the
        /// database they create or drop.
        /// </summary>
        private static readonly string Server = Environment.GetEnvironmentVariable("GALLEREL_POSTGRES") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=gallerel";

        private readonly DatabaseHostTests.HostRunner _runner;

        public DatabaseHostFixture()
        {
            // The "N" format gives 32 hex digits without hyphens, so eight of them make a legal
            // unquoted name such as databasehost_1a2b3c4d, and each fixture run gets its own
            // database.
            Database = "databasehost_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Execute($"CREATE DATABASE {Database}");

            var orders = new NpgsqlConnectionStringBuilder(Server) { Database = Database }.ConnectionString;
            // This copies the Orders connection and changes only the password, so the Wrong
            // resource fails at login; the test expects SQLSTATE 28P01, PostgreSQL's
            // invalid-password code.
            var wrong = new NpgsqlConnectionStringBuilder(orders) { Password = "wrong" }.ConnectionString;
            // Connect Timeout=5 limits how long each SQL Server and Azure check can wait. The
            // tests expect both checks to fail.
            var sqlServer = "Data Source=127.0.0.1,1433;Initial Catalog=msdb;Integrated Security=True;Connect Timeout=5";

            Url = $"http://127.0.0.1:{TestPorts.FreePort()}/";

            var folder = ClassicDomain.NewFolder();
            SettingsFile = Path.Combine(folder, "settings.json");
            // The statement named "Name" carries the nested script "Tables", which
            // PostgreSqlActionScriptRunsOnTheServer runs by name. The Backlog statement raises an
            // exception with a hint, which PostgreSqlDatabasesShowInSourceWithTheirStates reads
            // back.
            File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(new
            {
                Environment = "Test",
                Version = "2.1",
                CultureInfo = "en-US",
                Connections = new[] { new { Name = "SQL Server", ConnectionString = sqlServer } },
                AzureSqlDatabases = new[] { new { Name = "Azure", ConnectionString = sqlServer, SizeCheck = new { Enabled = true, WarningSize = 75, ErrorSize = 90 } } },
                PostgreSqlDatabases = new object[]
                {
                    new
                    {
                        Name = "Orders",
                        ConnectionString = orders,
                        SqlStatements = new object[]
                        {
                            new
                            {
                                // The UNION returns two rows, one with the current database and 2
                                // and one with 'x' and 3, which gives the expected row count of 2
                                // and the expected raw text.
                                Enabled = true, DisplayName = "Name", CommandType = 1, ExecuteCommand = "SELECT current_database()",
                                SqlScripts = new[] { new { Visible = true, DisplayName = "Tables", CommandType = 1, ExecuteCommand = "SELECT current_database() AS name, 2 AS tables UNION ALL SELECT 'x', 3" } }
                            },
                            new
                            {
                                Enabled = true, DisplayName = "Backlog", CommandType = 1, ExecuteCommand = "DO $$ BEGIN RAISE EXCEPTION 'backlog' USING HINT = 'Backlog above 100'; END $$",
                                SqlScripts = new object[0]
                            }
                        }
                    },
                    new { Name = "Wrong", ConnectionString = wrong, SqlStatements = new object[0] }
                }
            }));

            // The XML string supplies the WCF endpoint that serves the database contract at Url
            // over webHttpBinding, so the port chosen above is the one that Call reaches.
            _runner = ClassicDomain.Create<DatabaseHostTests.HostRunner>(folder, SettingsFile,
                $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.Database.ServiceApi\"><endpoint address=\"{Url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.Database.Contracts.IDatabaseContract\"/></service></services></system.serviceModel>");
            // HostRunner derives from MarshalByRefObject, so Start runs the host's Init inside the
            // other domain through a proxy.
            _runner.Start();
        }

        public string Database { get; }

        public string Url { get; }

        public string SettingsFile { get; }

        /// <summary>
        /// A null apiKey leaves out the X-ApiKey header completely. If a body is given, it is sent
        /// as JSON before the response is read.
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
                response = (HttpWebResponse)ex.Response;
            }

            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return (response.StatusCode, reader.ReadToEnd());
        }

        /// <summary>
        /// The resources of Source by name.
        /// </summary>
        public ILookup<string, JToken> Resources() =>
            JObject.Parse(Call("Source").Body)["Resources"].ToLookup(r => (string)r["Name"]);

        /// <summary>
        /// The host stops first so its monitoring stops before the database goes away. WITH (FORCE)
        /// ends any sessions still connected so the drop succeeds.
        /// </summary>
        public void Dispose()
        {
            _runner.Stop();
            Execute($"DROP DATABASE IF EXISTS {Database} WITH (FORCE)");
        }

        private static void Execute(string sql)
        {
            // Enlist=false keeps the connection out of any ambient transaction, because PostgreSQL
            // refuses CREATE DATABASE and DROP DATABASE inside a transaction block.
            using (var connection = new NpgsqlConnection(Server + ";Enlist=false"))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }
    }

    public class DatabaseHostTests : IClassFixture<DatabaseHostFixture>
    {
        private readonly DatabaseHostFixture _host;

        public DatabaseHostTests(DatabaseHostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void BaseRoutesAnswerOnlyWithTheApiKey()
        {
            // IsAlive answers with no key, while Source does not. A random GUID is refused just as
            // a missing key is, and only the fixture's key gets OK.
            Assert.Equal("true", _host.Call("IsAlive", null).Body);
            Assert.Equal(HttpStatusCode.Unauthorized, _host.Call("Source", null).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, _host.Call("Information", Guid.NewGuid().ToString()).Status);
            Assert.Equal(HttpStatusCode.OK, _host.Call("Information").Status);
        }

        [Fact]
        public void PostgreSqlDatabasesShowInSourceWithTheirStates()
        {
            var resources = _host.Resources();

            // Orders connects and gets 0, and its Name statement logs the name of the database
            // created for this run.
            Assert.Equal(0, (int)resources["Orders"].Single()["StatusCode"]);
            Assert.Equal(_host.Database, (string)resources["Name"].Single()["LogText"]);
            // A statement that raises an exception (SQLSTATE P0001) rates its resource Error, with the hint.
            Assert.Equal(2, (int)resources["Backlog"].Single()["StatusCode"]);
            Assert.Equal("Backlog above 100", (string)resources["Backlog"].Single()["LogText"]);
            // Wrong gets 3, and its log text carries the server's error code.
            Assert.Equal(3, (int)resources["Wrong"].Single()["StatusCode"]);
            Assert.Contains("28P01", (string)resources["Wrong"].Single()["LogText"]);
        }

        [Fact]
        public void PostgreSqlActionScriptRunsOnTheServer()
        {
            // The data field is the script's DisplayName, "Tables", encoded in base64; the
            // resource, category and application names pick the Name statement of the Orders
            // database.
            var body = new JObject { ["resourceName"] = "Name", ["categoryName"] = "PostgreSQL - SQL Statements", ["applicationName"] = "Orders", ["data"] = Convert.ToBase64String(Encoding.UTF8.GetBytes("Tables")) };
            var result = JObject.Parse(_host.Call("ExecuteActionScript", method: "POST", body: body.ToString()).Body)["Collection"]["Items"][0]["Data"];

            Assert.Equal(2, (int)result["summary"]["rows"]);
            // The raw result is tab-separated with a header row. Carriage returns are removed so
            // the comparison works with either line-ending style.
            Assert.Equal($"name\ttables\n{_host.Database}\t2\nx\t3\n", ((string)result["data"]["raw"]).Replace("\r", ""));
        }

        [Fact]
        public void SqlServerAzureAndSsisChecksAndJobActionsReachSqlClient()
        {
            var resources = _host.Resources();

            // Each of these four resources is expected to end in 3, the same code that Wrong gets
            // when its login fails.
            foreach (var name in new[] { "SQL Server", "SQL Server blocked processes", "SSIS", "Azure" })
            {
                Assert.Equal(3, (int)resources[name].Single()["StatusCode"]);
            }

            Assert.StartsWith("There was a problem establishing the SQL connection to: 'SQL Server'", (string)resources["SQL Server"].Single()["LogText"]);
            Assert.StartsWith("Failed to connect to Azure SQL Database.", (string)resources["Azure"].Single()["LogText"]);

            // The job action names a job, "Nightly", on the SQL Server connection. The action is
            // expected to report failure in its message rather than fail the HTTP call.
            var job = new JObject { ["resourceName"] = "Nightly", ["categoryName"] = "SQL Jobs", ["applicationName"] = "SQL Server" }.ToString();
            Assert.StartsWith("Failed to perform action", (string)JObject.Parse(_host.Call("Disable", method: "POST", body: job).Body)["Collection"]["Items"][0]["Data"]["message"]);
        }

        [Fact]
        public void SettingsWithDuplicateNamesAreRefused()
        {
            var before = File.ReadAllText(_host.SettingsFile);
            var settings = new JObject
            {
                ["PostgreSqlDatabases"] = new JArray(new JObject { ["Name"] = "Orders" }, new JObject { ["Name"] = "Orders" })
            };

            // JsonConvert.ToString wraps the settings JSON in a quoted, escaped string literal, so
            // the body is a JSON string that contains JSON, not an object.
            var response = JObject.Parse(_host.Call("SaveConfiguration", method: "PUT", body: JsonConvert.ToString(settings.ToString())).Body)["Collection"];

            Assert.Equal("400", (string)response["Error"]["Code"]);
            // The settings file is unchanged afterwards, which shows that the duplicate names were
            // refused before anything was written.
            Assert.Equal(before, File.ReadAllText(_host.SettingsFile));
        }

        /// <summary>
        /// Deriving from MarshalByRefObject lets the fixture hold a proxy and call Start and Stop
        /// across the domain boundary.
        /// </summary>
        public class HostRunner : MarshalByRefObject
        {
            private DatabaseHost _host;

            public void Start()
            {
                _host = new DatabaseHost();
                _host.Init();
            }

            /// <summary>
            /// Stop uses the host created by Start, so Start must run first.
            /// </summary>
            public void Stop() => _host.Stop();
        }
    }
}
