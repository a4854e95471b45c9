using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gallerel.Classic.Tests.Service;
using Gallerel.MonitoringAgent.DataPower.Connectors;
using Gallerel.MonitoringAgent.DataPower.Helpers;
using Gallerel.MonitoringAgent.DataPower.Models;
using Gallerel.MonitoringAgent.DataPower.Models.Settings;
using Gallerel.MonitoringAgent.DataPowerHost;
using Lextm.SharpSnmpLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.DataPower
{
    /// <summary>
    /// Stands where the agent's SQL Server would be (none runs here): counts the connections that
    /// reach its port and closes them, so the client fails as with a server that hangs up.
    /// </summary>
    public sealed class SqlServerPort : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private int _connections;

        public SqlServerPort()
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (_listener.AcceptTcpClient())
                            Interlocked.Increment(ref _connections);
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public string ConnectionString =>
            $"Data Source=127.0.0.1,{((IPEndPoint)_listener.LocalEndpoint).Port};Initial Catalog=datapower;User ID=datapower;Password=datapower;Connect Timeout=3;Pooling=false";

        public int Connections => Volatile.Read(ref _connections);

        /// <summary>
        /// Waits up to the timeout for the count to pass <paramref name="count"/>.
        /// </summary>
        public bool ReachedAfter(int count, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (Connections <= count && watch.ElapsedMilliseconds < milliseconds)
                Thread.Sleep(50);
            return Connections > count;
        }

        public void Dispose() => _listener.Stop();
    }

    /// <summary>
    /// The host's domain runs from a folder of its own (the installer beside the host's exe), so Mono loads a second
    /// image of each assembly there; run while no other test's domain is resolving the same assemblies, or one of those
    /// may bind System.Memory from both folders (Method not found on a ReadOnlySpan signature).
    /// </summary>
    [CollectionDefinition(nameof(DataPowerTests), DisableParallelization = true)]
    public class DataPowerHostFolder
    {
    }

    [Collection(nameof(DataPowerTests))]
    public class DataPowerTests
    {
        private const string Key = "00000000-0000-0000-0000-000000000000";

        [Fact]
        public void HostAnswersBaseRoutesWithTheApiKeyAndReadsFromSqlServer()
        {
            using (var sql = new TdsResponder())
            {
                var (runner, url, settingsFile) = StartHost(sql.ConnectionString, new { Name = "datapower", Server = "127.0.0.1", Port = 161, ReadCommunity = "datapowerpublic", NotificationRules = Rules });
                try
                {
                    // Init brought the settings up to version 1.3 and wrote them back.
                    var settings = JObject.Parse(File.ReadAllText(settingsFile));
                    Assert.Equal("1.3", (string)settings["Version"]);
                    Assert.Equal(162, (int)settings["DataPowerSnmps"][0]["TrapPort"]);

                    Assert.Equal("true", Call(url + "IsAlive", null).Body);
                    Assert.Equal(HttpStatusCode.Unauthorized, Call(url + "Source", null).Status);
                    Assert.Equal(HttpStatusCode.Unauthorized, Call(url + "Information", Guid.NewGuid().ToString()).Status);
                    Assert.Equal(HttpStatusCode.OK, Call(url + "Information", Key).Status);

                    // Source reads the appliance's statuses from the agent's database.
                    Call(url + "Source", Key);
                    Assert.True(sql.Received("FROM dbo.ObjectStatus WHERE DataPowerId = @dataPowerId"));

                    // A notification rule's category is checked before the database is read.
                    Assert.Equal("Bad Category", (string)JObject.Parse(Call(url + "ListNotifications?resourceName=Errors&categoryName=Disk&applicationName=datapower&page=1", Key).Body)["Collection"]["Error"]["Title"]);
                }
                finally
                {
                    runner.Stop();
                    Directory.Delete(Path.GetDirectoryName(settingsFile), true);
                }
            }
        }

        /// <summary>
        /// With no database answering, the installer's connection fails (exit code 1, logged) and so does the agent's
        /// first read of its appliance, and the host does not start.
        /// </summary>
        [Fact]
        public void HostDoesNotStartWithoutItsDatabase()
        {
            using (var sql = new SqlServerPort())
            {
                Assert.ThrowsAny<Exception>(() => StartHost(sql.ConnectionString, new { Name = "datapower", Server = "127.0.0.1", Port = 161, ReadCommunity = "datapowerpublic", NotificationRules = Rules }));
                Assert.True(sql.Connections >= 2);
            }
        }

        /// <summary>
        /// With a database that answers, the host's start runs the agent database installer beside it, which creates
        /// the database and its tables; then the host polls the appliance at GALLEREL_SNMPD (default 127.0.0.1:16144,
        /// community datapowerpublic, .ci/run's snmpd), receives traps on its trap port and lists notifications.
        /// </summary>
        [Fact]
        public void PollTrapsAndNotificationListReachTheAgentDatabase()
        {
            var snmpd = (Environment.GetEnvironmentVariable("GALLEREL_SNMPD") ?? "127.0.0.1:16144").Split(':');
            var trapPort = FreeUdpPort();
            using (var sql = new TdsResponder())
            {
                var (runner, url, settingsFile) = StartHost(sql.ConnectionString, new { Name = "datapower", Server = snmpd[0], Port = int.Parse(snmpd[1]), TrapPort = trapPort, SnmpVersion = 1, ReadCommunity = "datapowerpublic", NotificationRules = Rules });
                try
                {
                    // The installer found neither the database nor its tables.
                    Assert.True(sql.Received("SELECT DB_ID(@database)", "datapower"));
                    Assert.True(sql.Received("CREATE DATABASE ", "datapower"));
                    Assert.True(sql.Received("CREATE TABLE dbo.DataPower", "CREATE TYPE dbo.ObjectStatusTableType"));

                    // The firmware, the system usage and the object status read over SNMP are written to the database.
                    Assert.True(sql.Received("UPDATE dbo.DataPower", "DP-SERIAL-44", "IDG.10.5.0.0", "datapower"));
                    Assert.True(sql.Received("INSERT INTO dbo.SystemUsage"));
                    Assert.True(sql.Received("MERGE dbo.ObjectStatus", "web-gw"));

                    Trap(trapPort, "datapowerpublic", "1.3.6.1.4.1.14685.3.3.2.0.1 1.3.6.1.4.1.14685.3.3.1.2.0 i 3 1.3.6.1.4.1.14685.3.3.1.4.0 s \"certificate datapower expired\" 1.3.6.1.4.1.14685.3.3.1.8.0 s default");
                    Assert.True(sql.Received("INSERT INTO dbo.LogNotification", "certificate datapower expired", "default"));

                    var list = JObject.Parse(Call(url + "ListNotifications?resourceName=Errors&categoryName=Notification%20Rule&applicationName=datapower&page=1", Key).Body)["Collection"]["Items"][0]["Data"];
                    Assert.Equal("Errors", (string)list["Name"]);
                    Assert.True(sql.Received("SELECT COUNT(*) FROM dbo.LogNotification", "Severity <= @severity"));
                }
                finally
                {
                    runner.Stop();
                    Directory.Delete(Path.GetDirectoryName(settingsFile), true);
                }
            }
        }

        [Fact]
        public void LogNotificationTrapsAreStoredOthersAreDropped()
        {
            using (var sql = new SqlServerPort())
            {
                var port = FreeUdpPort();
                var settings = new ExtendedServiceSettings { MonitorAgentConnectionString = sql.ConnectionString };
                var dataPower = new DataPowerSnmp { DataPowerId = Guid.NewGuid(), Name = "datapower", TrapPort = port, SnmpVersion = VersionCode.V2, ReadCommunity = "datapowerpublic", WriteCommunity = "datapowerprivate" };
                var connector = new SnmpConnector(dataPower, ref settings);
                try
                {
                    const string Fields = "1.3.6.1.4.1.14685.3.3.1.1.0 i 11 1.3.6.1.4.1.14685.3.3.1.2.0 i 3 1.3.6.1.4.1.14685.3.3.1.3.0 s \"2024-05-06 07:08:09\" " +
                                          "1.3.6.1.4.1.14685.3.3.1.4.0 s \"certificate expired\" 1.3.6.1.4.1.14685.3.3.1.7.0 u 42 1.3.6.1.4.1.14685.3.3.1.8.0 s default";

                    // Not a log notification, or not the appliance's community: nothing reaches the database.
                    Trap(port, "datapowerpublic", "1.3.6.1.4.1.14685.3.3.2.0.9 " + Fields);
                    Trap(port, "other", "1.3.6.1.4.1.14685.3.3.2.0.1 " + Fields);
                    Assert.False(sql.ReachedAfter(0, 1500));

                    // A log notification (type 1) and an internal one (type 2) are each inserted.
                    Trap(port, "datapowerpublic", "1.3.6.1.4.1.14685.3.3.2.0.1 " + Fields + " 1.3.6.1.4.1.14685.3.3.1.5.0 o 1.3.6.1.4.1.14685.3.1.80");
                    Assert.True(sql.ReachedAfter(0));
                    var afterFirst = sql.Connections;
                    Trap(port, "datapowerprivate", "1.3.6.1.4.1.14685.3.3.2.0.2 " + Fields);
                    Assert.True(sql.ReachedAfter(afterFirst));
                }
                finally
                {
                    connector.Stop();
                }
            }
        }

        /// <summary>
        /// The security fields of a v3 appliance are required only while they are shown, so the form of an appliance on v1
        /// or v2, or on security level 0, can be saved.
        /// </summary>
        [Fact]
        public void SchemaRequiresSecurityFieldsOnlyWhileShown()
        {
            var attributes = JObject.Parse(RemoteConfigJsonHelper.GetSchema()).Descendants().OfType<JObject>()
                .Where(o => o["ngShow"] is JValue show && ((string)show ?? "").Contains("$data.SecurityLevel")).ToList();

            Assert.NotEmpty(attributes);
            Assert.All(attributes, a => Assert.Equal((string)a["ngShow"], (string)a["ngRequired"]));
        }

        private static readonly object[] Rules = { new { DisplayName = "Errors", Severity = 4, ErrorLimit = 5, WarningTimeSpan = "01:00:00", ErrorTimeSpan = "01:00:00" } };

        /// <summary>
        /// The service host (102) in its own AppDomain on a free port, with one appliance in its settings. It runs from a
        /// folder of its own, as installed: the test binaries (hard links where the file system allows) with the host's
        /// .exe.config naming the settings file, which the agent database installer beside it reads.
        /// </summary>
        private static (HostRunner Runner, string Url, string SettingsFile) StartHost(string connectionString, object dataPower)
        {
            var url = $"http://127.0.0.1:{TestPorts.FreePort()}/";

            var folder = ClassicDomain.NewFolder();
            var settingsFile = Path.Combine(folder, "settings.json");
            File.WriteAllText(settingsFile, JsonConvert.SerializeObject(new
            {
                Environment = "Test",
                Version = "1.0",
                CultureInfo = "en-US",
                MonitorAgentConnectionString = connectionString,
                DataPowerSnmps = new[] { dataPower }
            }));

            var config = Path.Combine(folder, "Gallerel.MonitoringAgent.DataPowerHost.exe.config");
            ClassicDomain.LinkTestBinaries(folder, config);
            File.WriteAllText(config, $"<configuration><appSettings><add key=\"SettingsFile\" value=\"{settingsFile}\"/></appSettings>" +
                $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.DataPower.ServiceApi\"><endpoint address=\"{url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.DataPower.Contracts.IDataPowerContract\"/></service></services></system.serviceModel>{ClassicDomain.BindingRedirects}</configuration>");

            var domain = AppDomain.CreateDomain(folder, null, new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = config });
            var runner = (HostRunner)domain.CreateInstanceAndUnwrap(typeof(HostRunner).Assembly.FullName, typeof(HostRunner).FullName);
            try
            {
                runner.Start();
            }
            catch
            {
                Directory.Delete(folder, true);
                throw;
            }
            return (runner, url, settingsFile);
        }

        private static int FreeUdpPort()
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        private static void Trap(int port, string community, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("snmptrap", $"-v 2c -c {community} 127.0.0.1:{port} '' {arguments}") { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        private static (HttpStatusCode Status, string Body) Call(string url, string apiKey)
        {
            var request = WebRequest.CreateHttp(url);
            if (apiKey != null)
                request.Headers.Add("X-ApiKey", apiKey);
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

        public class HostRunner : MarshalByRefObject
        {
            private DataPowerHost _host;

            public void Start()
            {
                _host = new DataPowerHost();
                _host.Init();
            }

            public void Stop() => _host.Stop();
        }
    }
}
