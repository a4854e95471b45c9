/*
 * Exercises the BizTalk monitoring agent in two ways: end to end through its web host, and by
 * calling its helpers' non-public rating and export methods directly. The Agent fixture writes an
 * old-version settings file into a fresh folder and starts the host inside a separate domain
 * through the HostRunner proxy. It then sends HTTP requests with or without the X-ApiKey header,
 * and disposing it stops the host. What the host saves is read straight back from that same file.
 * Helper tests build settings, an InstanceHelper and synthetic message box instances, then reach
 * private methods through Invoke, which picks a method by name and argument count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Gallerel.Classic.Tests.Service;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.BizTalk;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;
using Gallerel.MonitoringAgent.BizTalkHost;
using Microsoft.BizTalk.Operations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.BizTalk
{
    /// <summary>
    /// The BizTalk agent (044) through its service host (097), with its management database at
    /// 127.0.0.1,1433, where no SQL Server runs: the BizTalk calls fail as they do with no group.
    /// </summary>
    public class BizTalkHostTests
    {
        /// <summary>
        /// Sent as the X-ApiKey header on every authorised call; the tests expect the host to
        /// accept it, while a missing header or any other GUID gets 401.
        /// </summary>
        private const string Key = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Goes into the agent's settings file and into the helper settings, so every BizTalk call
        /// aims at this database; the five-second connect timeout keeps each failing attempt short.
        /// </summary>
        private const string Database = "Data Source=127.0.0.1,1433;Initial Catalog=BizTalkMgmtDb;Integrated Security=True;Connect Timeout=5";

        [Fact]
        public void HostStartsAndTheBaseRoutesAnswerOnlyWithTheApiKey()
        {
            using (var agent = new Agent())
            {
                // IsAlive answers without a key, while Actions and Configuration reject both a
                // missing key and an unknown one.
                Assert.Equal("true", agent.Call("IsAlive", null).Body);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Actions", null).Status);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Configuration", Guid.NewGuid().ToString()).Status);

                // Actions are filtered to the Send Port category, and only the first four action
                // names are checked, in that order.
                var actions = JObject.Parse(agent.Call("Actions?filter=Send%20Port", Key).Body)["Collection"]["Items"].Select(i => (string)i["Data"]["Name"]).ToList();
                Assert.Equal(new[] { "Start", "Stop", "Enlist", "Unenlist" }, actions.Take(4));

                // The static SetEnvironment runs inside the host's domain through the runner and
                // is expected to rewrite the settings file on disk.
                agent.SetEnvironment("Prod");
                Assert.Equal("Prod", (string)JObject.Parse(File.ReadAllText(agent.SettingsFile))["Environment"]);
            }
        }

        [Fact]
        public void ConfigurationAndThresholdsAreSavedToTheSettingsFile()
        {
            using (var agent = new Agent())
            {
                // The configuration item carries the settings as a JSON string plus a schema text;
                // the version reads 3.6 although the file was written as 1.0, so the host upgraded
                // it on start.
                var configuration = JObject.Parse(agent.Call("Configuration", Key).Body)["Collection"]["Items"][0]["Data"];
                var settings = JObject.Parse((string)configuration["Settings"]);
                Assert.Equal("3.6", (string)settings["Version"]);
                Assert.Contains("HealthCheckConfiguration.Spool.WarningGraceTime", (string)configuration["Schema"]);

                settings["Environment"] = "QA";
                // SaveConfiguration takes a string, so the edited settings are rendered as JSON
                // text and then serialized again into a JSON string literal for the request body.
                Assert.Equal(HttpStatusCode.OK, agent.Call("SaveConfiguration", Key, "PUT", JsonConvert.SerializeObject(settings.ToString())).Status);
                Assert.Equal("QA", (string)agent.Settings()["Environment"]);

                // Posted as the data field of a SaveThresholds request for the Spool resource;
                // only the two counts and the error grace time are read back from the file.
                var spool = "{\"WarningThreshold\":5,\"ErrorThreshold\":9,\"WarningGraceTime\":\"00:02:00\",\"ErrorGraceTime\":\"00:05:00\"}";
                Assert.Equal(HttpStatusCode.OK, agent.Post("SaveThresholds", "Spool count", "Health Check", "", spool).Status);
                var saved = agent.Settings()["HealthCheckConfiguration"]["Spool"];
                Assert.Equal((5, 9, "00:05:00"), ((int)saved["WarningThreshold"], (int)saved["ErrorThreshold"], (string)saved["ErrorGraceTime"]));

                // A per-application active-instance threshold keyed by the application name; the
                // saved entry must be the only specific one and carry that name, the description
                // and the error count 7.
                var active = "{\"Description\":\"Orders\",\"WarningThreshold\":3,\"ErrorThreshold\":7,\"WarningTimeSpan\":\"00:10:00\",\"ErrorTimeSpan\":\"01:00:00\"}";
                Assert.Equal(HttpStatusCode.OK, agent.Post("SaveActiveInstances", "Active instance(s)", "Application", "Orders", active).Status);
                var specific = agent.Settings()["ActiveInstancesThreshold"]["SpecificActiveInstancesThreshold"].Single();
                Assert.Equal(("Orders", "Orders", 7), ((string)specific["ApplicationName"], (string)specific["Description"], (int)specific["ErrorThreshold"]));
            }
        }

        [Fact]
        public void BizTalkOperationsReachTheManagementDatabaseAndReportItsFailure()
        {
            using (var agent = new Agent())
            {
                // With no data, Start on a send port is answered with a collection item reporting
                // StatusOk false and the connection message, not with an HTTP error.
                var start = JObject.Parse(agent.Post("Start", "SendOrders", "Send Port", "Orders", null).Body)["Collection"]["Items"][0]["Data"];
                Assert.Equal(false, (bool)start["StatusOk"]);
                Assert.Contains("problem connecting to the BizTalk management database", (string)start["Message"]);

                // Termination data is a JSON object holding a list of instance ids and a comment,
                // passed as the string data field of the request.
                var data = JsonConvert.SerializeObject(new { instanceIds = new[] { Guid.NewGuid() }, comment = "tester" });
                var terminated = JObject.Parse(agent.Post("TerminateInstancesWithComment", "Suspended instance(s) (resumable)", "Application", "Orders", data).Body)["Collection"]["Items"][0]["Data"];
                Assert.Equal(false, (bool)terminated["StatusOk"]);
                Assert.Contains("problem connecting to the BizTalk management database", (string)terminated["Message"]);
            }
        }

        [Fact]
        public void SourceAnswersWithTheHealthCheckWhoseStatementsReachSqlClient()
        {
            using (var agent = new Agent())
            {
                // Source is asked with the key and must still answer 200 although every check
                // fails; resources are indexed by name for the lookups below.
                var source = agent.Call("Source", Key);
                Assert.Equal(HttpStatusCode.OK, source.Status);
                var resources = JObject.Parse(source.Body)["Resources"].ToDictionary(r => (string)r["Name"]);

                // Each check loads its embedded statement and fails where SqlClient opens 127.0.0.1,1433
                // (under Mono, at the Windows identity of Integrated Security).
                foreach (var name in new[] { "Orphaned DTA service instances", "Messages with negative ref count", "Messages without ref count", "Tracking for default pipelines", "SQL Agent jobs", "Spool count" })
                    Assert.Equal(3, (int)resources[name]["StatusCode"]);
                // The pipeline tracking check is expected to end with the default
                // NotImplementedException message rather than a connection error.
                Assert.EndsWith("The method or operation is not implemented.", (string)resources["Tracking for default pipelines"]["LogText"]);
                // No check may report that something is not in an assembly, so every embedded
                // statement must have been found; a null LogText counts as empty.
                Assert.DoesNotContain(resources.Values, r => ((string)r["LogText"] ?? "").Contains("is not in assembly"));
            }
        }

        /// <summary>
        /// Warning count 5, warning span 10 minutes and error span 20 minutes are fixed; for
        /// example 3 instances aged 12 minutes pass only the 10-minute span and expect 1, aged 30
        /// minutes they pass 20 and expect 2, the same as 11 instances over an error count of 10.
        /// </summary>
        [Theory]
        [InlineData(3, 10, 0, 0)]   // below the warning count: unchanged
        [InlineData(6, 10, 0, 1)]   // above the warning count
        [InlineData(11, 10, 0, 2)]  // above the error count
        [InlineData(3, 10, 30, 2)]  // few, but older than the error time span
        [InlineData(3, 10, 12, 1)]  // few, older than the warning time span only
        public void InstanceThresholdsRateCountAndAge(int count, int errorThreshold, int ageMinutes, int expectedStatus)
        {
            var threshold = new CountAndTimeSpanThreshold { WarningThreshold = 5, ErrorThreshold = errorThreshold, WarningTimeSpan = TimeSpan.FromMinutes(10), ErrorTimeSpan = TimeSpan.FromMinutes(20) };
            var resource = new Resource { StatusCode = ResourceStatusCode.OK };

            // EvaluateInstances is private; the resource is passed in and its StatusCode is
            // changed in place, which is read afterwards.
            Invoke(Helper(), "EvaluateInstances", threshold, resource, Instances(count, InstanceStatus.Active, ageMinutes), "Active", InstanceStatus.Active);

            // Compared as the enum's integer value so the inline data can stay numeric.
            Assert.Equal(expectedStatus, (int)resource.StatusCode);
        }

        [Fact]
        public void AZeroErrorTimeSpanLeavesAnInstanceOlderThanTheWarningTimeSpanAtWarning()
        {
            // With the error span zero, 12-minute-old instances are expected to stay at Warning,
            // so a zero error span must not act as an age every instance exceeds.
            var threshold = new CountAndTimeSpanThreshold { WarningThreshold = 5, ErrorThreshold = 10, WarningTimeSpan = TimeSpan.FromMinutes(10), ErrorTimeSpan = TimeSpan.Zero };
            var resource = new Resource { StatusCode = ResourceStatusCode.OK };

            Invoke(Helper(), "EvaluateInstances", threshold, resource, Instances(3, InstanceStatus.Active, 12), "Active", InstanceStatus.Active);

            Assert.Equal(ResourceStatusCode.Warning, resource.StatusCode);
        }

        [Fact]
        public void AnApplicationsOwnThresholdIsUsedInPlaceOfTheGroupWideOne()
        {
            var settings = Settings();
            // Group-wide limits of 100 and 200 that three instances never reach, and an
            // Orders-only pair of 1 and 2 that three instances exceed.
            settings.ActiveInstancesThreshold = new ActiveInstancesThreshold { Enabled = true, WarningThreshold = 100, ErrorThreshold = 200 };
            settings.ActiveInstancesThreshold.SpecificActiveInstancesThreshold.Add(new SpecificInstancesThreshold { ApplicationName = "Orders", WarningThreshold = 1, ErrorThreshold = 2 });

            // Rates three fresh active instances for the named application against the shared
            // settings and returns the single resource the method updates.
            Resource Rate(string application)
            {
                var resource = new Resource { CategoryId = BizTalkCategories.Active, StatusCode = ResourceStatusCode.OK };
                // GroupBy with a constant key turns the list into one IGrouping keyed by the
                // application name, the shape EvaluateActiveInstances takes.
                var instances = Instances(3, InstanceStatus.Active, 0).GroupBy(i => application).Single();
                Invoke(Helper(settings), "EvaluateActiveInstances", instances, new Application { Name = application }, new List<BizTalkService>(), new List<Resource> { resource });
                return resource;
            }

            // Orders: 3 is above its own error count of 2, so Error; Invoices has no entry of its
            // own and 3 stays under 100, so OK.
            Assert.Equal(ResourceStatusCode.Error, Rate("Orders").StatusCode);
            Assert.Equal(ResourceStatusCode.OK, Rate("Invoices").StatusCode);
        }

        [Fact]
        public void TheConfigurationOverviewIsExportedAsCsvWithFormulasDefused()
        {
            // The second item's name begins with an equals sign, so a spreadsheet would read it as
            // a formula.
            var overview = new List<BizTalkOverviewItem>
            {
                new BizTalkOverviewItem { ApplicationName = "Orders", Type = "Send Port", Name = "SendOrders", Descr = "to ERP", LastModifiedBy = "ops", LastOperation = "Started", DateModified = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc) },
                new BizTalkOverviewItem { ApplicationName = "Orders", Type = "Receive Location", Name = "=HYPERLINK(\"x\")", Descr = "from web" }
            };

            var settings = Settings();
            settings.AuditIsEnabled = true;
            // The export is expected to come back as a gzip transfer; the semicolon passed here is
            // the column separator seen in the lines below.
            var transfer = (Gallerel.Libraries.Models.Generic.File.Transfer)Invoke(Helper(settings), "ConvertBizTalkOverviewToCSV", overview, ";");
            Assert.Equal(Gallerel.Libraries.Models.Generic.File.FileFormat.GZip, transfer.Format);
            string text;
            using (var gzip = new System.IO.Compression.GZipStream(new MemoryStream(transfer.Content), System.IO.Compression.CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
                text = reader.ReadToEnd();
            // The byte order mark is trimmed before splitting, and both line ending styles are
            // accepted, so the result does not depend on the platform newline.
            var lines = text.Trim('\uFEFF').Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            // One header line plus one line for each overview item.
            Assert.Equal(3, lines.Length);
            Assert.Equal("Name;Application;Description;Last operation;Last modified by;Last modified;Last modified (UTC)", lines[0]);
            Assert.StartsWith("SendOrders;Orders;to ERP;Started;ops;", lines[1]);
            // The row ends with the UTC modification time in year-month-day and 24-hour form; the
            // non-UTC column before it is not checked.
            Assert.EndsWith(";2026-01-02 03:04:05", lines[1]);
            // The formula-like name is quoted and prefixed with an apostrophe, so it reaches the
            // cell as text.
            Assert.StartsWith("\"'=HYPERLINK(", lines[2]);
        }

        [Fact]
        public void AnOldSettingsFileIsUpgradedWithTheWarningForMissingPipelineTracking()
        {
            using (var agent = new Agent())
            {
                // The constructor wrote a 1.0 file without this field, and after start the
                // upgraded file must hold it set to true.
                Assert.True((bool)agent.Settings()["PipelineWarnForMissingTracking"]);
            }
        }

        [Fact]
        public void AnErrorFilterPassesOverSuspendedInstancesWithoutAnErrorDescription()
        {
            // Two suspended instances five minutes old; only the first gets an error description,
            // in upper case.
            var instances = Instances(2, InstanceStatus.Suspended, 5);
            instances[0].ErrorDescription = "Connection TIMEOUT expired";

            // The window covers the last hour and the filter text is lower case, so the match is
            // expected to ignore case and to skip the instance whose description is null.
            var filtered = (IEnumerable<MessageBoxServiceInstance>)Invoke(Helper(), "FilterByDateAndError", instances, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow, "timeout");

            Assert.Equal(new[] { instances[0].ID }, filtered.Select(i => i.ID));
        }

        [Fact]
        public void ThrottlingIsRatedOnTheSamplesOfTheWatchWindow()
        {
            var settings = Settings();
            // Only a warning limit of 2 is set for the throttling state.
            settings.HealthCheckConfiguration.ThrottlingLimit = new CountThreshold { WarningThreshold = 2 };
            var history = new FixedSizedQueue<IStatistic>(10);
            // Samples at 30, 29, 1 and 0 minutes ago; the two old ones carry state 0 and the two
            // recent ones state 4, above the limit.
            foreach (var (minutesAgo, state) in new[] { (30, 0), (29, 0), (1, 4), (0, 4) })
                history.Enqueue(new ThrottlingStatistic { LogDateTime = DateTime.UtcNow.AddMinutes(-minutesAgo), MessageDeliveryThrottlingState = state });

            IServiceSettings serviceSettings = settings;
            // ThrottlingHelper is not public, so it is built by reflection through its non-public
            // constructor with the settings and a flag.
            var helper = Activator.CreateInstance(typeof(InstanceHelper).Assembly.GetType("Gallerel.MonitoringAgent.BizTalk.Helpers.ThrottlingHelper"), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { serviceSettings, true }, null);
            // The history is keyed by the host name, and the single resource returned is expected
            // at Warning.
            var resources = (List<Resource>)Invoke(helper, "UpdateThrottlingResource", new Dictionary<string, FixedSizedQueue<IStatistic>> { ["BizTalkServerApplication"] = history });

            Assert.Equal(ResourceStatusCode.Warning, resources.Single().StatusCode);
        }

        /// <summary>
        /// Minimal settings for the helper tests: the unreachable database, an English culture and
        /// an empty health check configuration.
        /// </summary>
        private static ExtendedServiceSettings Settings() => new ExtendedServiceSettings(false, null)
        {
            ConnectionString = Database,
            CultureInfo = "en-US",
            HealthCheckConfiguration = new HealthCheckConfiguration()
        };

        private static InstanceHelper Helper(ExtendedServiceSettings settings = null)
        {
            // The constructor takes the settings by ref, so they must pass through a local of the
            // interface type.
            IServiceSettings serviceSettings = settings ?? Settings();
            return new InstanceHelper(ref serviceSettings, null);
        }

        /// <summary>
        /// Every instance gets the same status and one age, used for both creation and suspend time
        /// and measured from the local clock.
        /// </summary>
        private static List<MessageBoxServiceInstance> Instances(int count, InstanceStatus status, int ageMinutes) =>
            Enumerable.Range(0, count).Select(_ => new MessageBoxServiceInstance
            {
                ID = Guid.NewGuid(),
                InstanceStatus = status,
                CreationTime = DateTime.Now.AddMinutes(-ageMinutes),
                SuspendTime = DateTime.Now.AddMinutes(-ageMinutes)
            }).ToList();

        private static object Invoke(object target, string method, params object[] arguments)
        {
            // Searches public and non-public, instance and static methods; Single throws when no
            // method, or more than one, has that name and argument count.
            var found = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Single(m => m.Name == method && m.GetParameters().Length == arguments.Length);
            try
            {
                return found.Invoke(target, arguments);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the exception the target raised instead of the reflection wrapper, so
                // assertions and test output see it directly.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Each test creates its own Agent, so tests share no port, folder or settings file.
        /// </summary>
        private sealed class Agent : IDisposable
        {
            private readonly HostRunner _runner;
            private readonly string _url;

            public Agent()
            {
                // A free local port for this host's endpoint, also written into the service model
                // section below.
                _url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                var folder = ClassicDomain.NewFolder();
                SettingsFile = Path.Combine(folder, "settings.json");
                // An old version, so that the host writes the file back with every section filled.
                File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(new { Environment = "Test", Debug = false, Version = "1.0", CultureInfo = "en-US", Enabled = true, ConnectionString = Database }));
                // The host runs in a new domain given the folder, the settings file and a service
                // section naming the BizTalk service, its contract and the web binding at the
                // chosen URL.
                _runner = ClassicDomain.Create<HostRunner>(folder, SettingsFile,
                    $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.BizTalk.ServiceApi\"><endpoint address=\"{_url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.BizTalk.Contracts.IBizTalkContract\"/></service></services></system.serviceModel>");
                _runner.Start();
            }

            public string SettingsFile { get; }

            /// <summary>
            /// Re-reads the file on each call so it shows what the host last wrote.
            /// </summary>
            public JObject Settings() => JObject.Parse(File.ReadAllText(SettingsFile));

            public void SetEnvironment(string environment) => _runner.SetEnvironment(environment);

            public (HttpStatusCode Status, string Body) Post(string operation, string resourceName, string categoryName, string applicationName, string data) =>
                Call(operation, Key, "POST", JsonConvert.SerializeObject(new { resourceName, categoryName, applicationName, userIdentity = "tester", data }));

            /// <summary>
            /// The key is sent only when given, and a body only when given, as JSON; 60 seconds
            /// leaves room for requests that wait on the database.
            /// </summary>
            public (HttpStatusCode Status, string Body) Call(string path, string apiKey, string method = "GET", string body = null)
            {
                var request = WebRequest.CreateHttp(_url + path);
                request.Method = method;
                request.Timeout = 60000;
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
            /// Stops the host through its runner, inside the host's domain.
            /// </summary>
            public void Dispose() => _runner.Stop();
        }

        /// <summary>
        /// Created in the host domain and used here through a proxy, so the host lives and runs in
        /// that domain.
        /// </summary>
        public class HostRunner : MarshalByRefObject
        {
            private Gallerel.MonitoringAgent.BizTalkHost.BizTalkHost _host;

            public void Start()
            {
                _host = new Gallerel.MonitoringAgent.BizTalkHost.BizTalkHost();
                // Init is called directly to start the agent's web host.
                _host.Init();
            }

            public void SetEnvironment(string environment) => Gallerel.MonitoringAgent.BizTalkHost.BizTalkHost.SetEnvironment(environment);

            public void Stop() => _host.Stop();
        }
    }
}
