/*
 * Drives the Pickup Service log agent's sources against a loopback listener that answers as the
 * Log API and records each request and event. Most tests build a work item by reflection from its
 * type name, a configuration and fresh settings, run one pass through WorkItem's private Run, then
 * check what was posted and what the source is left with: table rows, files or broker queues. The
 * Event Hub processor is fed a batch directly, and sources that cannot connect here are followed
 * until their client throws. Two tests start the service host under mono-service from a copied
 * folder, and one starts the IIS host's core in another AppDomain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Apache.NMS.Util;
using Gallerel.Classic.Tests.Service;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;
using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;
using Microsoft.Azure.EventHubs;
using Microsoft.Azure.EventHubs.Processor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;

namespace Gallerel.Classic.Tests.PickupService
{
    /// <summary>
    /// The Pickup Service log agent (093) with its hosts 095 and 094. The Log API is a listener on 127.0.0.1 that answers
    /// as 040 does and refuses events named "refused"; PostgreSQL is GALLEREL_POSTGRES (default 127.0.0.1:5432,
    /// postgres/gallerel) and ActiveMQ Debian's broker, as .ci/run starts them. The other sources can't run here and are
    /// followed to their clients' calls.
    /// </summary>
    public class PickupServiceTests
    {
        /// <summary>
        /// The broker's URI in the form Apache NMS ConnectionFactory takes, used by Send and
        /// Receive and by the ActiveMQ source.
        /// </summary>
        private const string Broker = "activemq:tcp://127.0.0.1:61616";
        /// <summary>
        /// A server-level connection string, used to create and drop the test's own database.
        /// </summary>
        private static readonly string Server = Environment.GetEnvironmentVariable("GALLEREL_POSTGRES") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=gallerel";

        [Fact]
        public void ServiceHostStartsUnderMonoServiceRaisesAnOldSettingsFileAndStops()
        {
            // A folder with every DLL and the host executable, from which mono-service starts the
            // host.
            var folder = HostFolder();
            var settingsFile = Path.Combine(folder, "Settings.json");
            // Each list is present but empty, so only the ActiveMQ entry has anything to upgrade.
            var lists = new[] { "Folders", "AMQPs", "MSMQs", "ServiceBusQueues", "PostgreSQLs", "EventHubs", "AnypointMQs", "SQLServers", "BlobContainers" };
            var settings = new JObject { ["Environment"] = "Test", ["Version"] = "2.0" };
            foreach (var list in lists)
                settings[list] = new JArray();
            // The older ActiveMQ shape: Host, Port and Queue given separately, and LogAPI as a
            // plain string.
            settings["ActiveMQs"] = new JArray(new JObject { ["Enabled"] = false, ["Host"] = "127.0.0.1", ["Port"] = 61616, ["Queue"] = "logagent.none", ["ActiveConsumers"] = 40, ["LogAPI"] = "http://127.0.0.1:5040" });
            File.WriteAllText(settingsFile, settings.ToString());

            var host = StartHost(folder);
            try
            {
                var watch = Stopwatch.StartNew();
                JObject written;
                // Polls every 200 ms for up to 30 seconds until the host has written version 3.7
                // or has exited; Read gives null while the file is missing or half-written, and
                // ?[] turns that into a null version, so the loop goes on.
                while ((string)(written = Read(settingsFile))?["Version"] != "3.7" && watch.Elapsed < TimeSpan.FromSeconds(30) && !host.HasExited)
                    System.Threading.Thread.Sleep(200);

                // The host must still be running when the upgrade is seen.
                Assert.False(host.HasExited);
                Assert.Equal("3.7", (string)written["Version"]);
                Assert.Equal("sv-SE", (string)written["CultureInfo"]);
                var activeMq = written["ActiveMQs"].Single();
                // Host and Port became one tcp ConnectionString.
                Assert.Equal("tcp://127.0.0.1:61616", (string)activeMq["ConnectionString"]);
                // ActiveConsumers 40 comes back as 16.
                Assert.Equal(16, (int)activeMq["ActiveConsumers"]);
                // The LogAPI string became an object whose base URL ends in a slash.
                Assert.Equal("http://127.0.0.1:5040/", (string)activeMq["LogAPI"]["LogApiBaseUrl"]);

                // mono-service stops the service on SIGTERM, sent here with the kill command; the
                // host must then exit within 20 seconds.
                Process.Start("kill", $"-TERM {host.Id}").WaitForExit();
                Assert.True(host.WaitForExit(20000));
            }
            finally
            {
                // Kills the host if an assertion failed before it stopped.
                if (!host.HasExited) host.Kill();
            }
        }

        [Fact]
        public void IisHostStartsTheCoreAndItsPageCountsTheEnabledSources()
        {
            var folder = ClassicDomain.NewFolder();
            var settingsFile = Path.Combine(folder, "Settings.json");
            // Two Folders entries, one enabled and one not, an empty PostgreSQLs list and no
            // ActiveMQs at all.
            File.WriteAllText(settingsFile, JsonConvert.SerializeObject(new
            {
                Environment = "Test", Version = "3.7",
                Folders = new[] { new { Enabled = true, Folder = folder, LogAPI = new { LogApiBaseUrl = $"http://127.0.0.1:{TestPorts.FreePort()}/" } }, new { Enabled = false, Folder = folder, LogAPI = new { LogApiBaseUrl = "" } } },
                PostgreSQLs = new object[0]
            }));

            // Runs the IIS host's start in another domain and brings back the page's counts.
            var counts = ClassicDomain.Create<IisRunner>(folder, settingsFile).Start();

            // Folders, PostgreSQL and ActiveMQ: the start writes every list back, so the missing one counts 0.
            Assert.Equal(new int?[] { 1, 0, 0 }, counts);
            // The version was already current, and it is kept.
            Assert.Equal("3.7", (string)JObject.Parse(File.ReadAllText(settingsFile))["Version"]);
        }

        [Fact]
        public void PostgreSqlRowsAreSentDeletedOrMarkedAndFullBatchesAreReadAgain()
        {
            // A new database for each run, named from a fresh Guid, so runs never see each other's
            // rows.
            var database = "logagent_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Execute(Server, $"CREATE DATABASE {database}");
            var connectionString = new NpgsqlConnectionStringBuilder(Server) { Database = database }.ConnectionString;
            // The work item reads this table, deletes the rows it sends and writes
            // ValidationFailedText for the rows it cannot send.
            Execute(connectionString, "CREATE TABLE public.\"LogEvents\" (\"Id\" bigint GENERATED ALWAYS AS IDENTITY PRIMARY KEY, \"Created\" timestamptz NOT NULL DEFAULT now(), " +
                "\"LogEvent\" text NOT NULL, \"ValidationFailed\" boolean NOT NULL DEFAULT false, \"ValidationFailedText\" text NULL)");
            // Rows are inserted in Id order; Event's JSON holds no single quote, so it can go into
            // the SQL literal as it is.
            foreach (var content in new[] { Event("first"), Event("second"), "{broken", Event("refused"), Event("last") })
                Execute(connectionString, $"INSERT INTO public.\"LogEvents\"(\"LogEvent\") VALUES ('{content}')");

            try
            {
                using (var logApi = new LogApi())
                {
                    // MaxRowsLimit 1 reads one row a batch.
                    var configuration = new PostgreSQLConfiguration { Enabled = true, LogAPI = Api(logApi), ConnectionString = connectionString, MaxRowsLimit = 1 };
                    Run(WorkItem("PostgreSQLPickupWorkItem", configuration));

                    // One row a batch: two full batches, then the broken row ends the run.
                    Assert.Equal(new[] { "first", "second" }, logApi.Events.Select(e => e.EndPointName));
                    Assert.Equal("<order>first</order>", Encoding.UTF8.GetString(logApi.Events[0].Body));
                    // So far only the broken row carries a text.
                    Assert.Equal(new[] { "Invalid JSON of type LogEvent" }, Rows(connectionString).Select(r => r.Text).Where(t => t != null));

                    // With MaxRowsLimit 0 the next run goes past the marked row to the rest.
                    configuration.MaxRowsLimit = 0;
                    Run(WorkItem("PostgreSQLPickupWorkItem", configuration));

                    // The marked row is passed over; refused and last are posted, and the receipt
                    // turns refused away.
                    Assert.Equal(new[] { "first", "second", "refused", "last" }, logApi.Events.Select(e => e.EndPointName));
                    // This time without a filter, and only two rows are left: the broken one and
                    // the refused one, each with its text, so every sent row was deleted.
                    Assert.Equal(new[] { "Invalid JSON of type LogEvent", "Error in the response from the LogAPI, error: refused here" }, Rows(connectionString).Select(r => r.Text));
                }
            }
            finally
            {
                // Pooled connections into the database are closed first, and WITH (FORCE) ends any
                // session still open in it, so the drop can go ahead.
                NpgsqlConnection.ClearAllPools();
                Execute(Server, $"DROP DATABASE {database} WITH (FORCE)");
            }
        }

        [Fact]
        public void FilesAreSentAndDeletedOrBackedOutAndExcludedFoldersAreLeft()
        {
            var folder = ClassicDomain.NewFolder();
            var backout = Path.Combine(folder, "backout");
            // order.json lies at the top, refused.json in child and skipped.json in the excluded
            // skip folder, beside an empty file and a .txt that the filter leaves out.
            Directory.CreateDirectory(Path.Combine(folder, "child"));
            Directory.CreateDirectory(Path.Combine(folder, "skip"));
            File.WriteAllText(Path.Combine(folder, "order.json"), Event("order"));
            File.WriteAllText(Path.Combine(folder, "child", "refused.json"), Event("refused"));
            File.WriteAllText(Path.Combine(folder, "skip", "skipped.json"), Event("skipped"));
            File.WriteAllText(Path.Combine(folder, "empty.json"), "");
            File.WriteAllText(Path.Combine(folder, "note.txt"), Event("note"));

            using (var logApi = new LogApi())
            {
                // Child folders are searched except skip and backout, so files moved into backout
                // are not read again.
                var configuration = new FolderConfiguration
                {
                    Enabled = true, LogAPI = Api(logApi), Folder = folder, BackoutFolder = backout, IncludeChildFolders = true, Filter = "*.json",
                    ExcludeChildFolders = new List<ExcludeChildFolder> { new ExcludeChildFolder { Name = "skip" }, new ExcludeChildFolder { Name = "backout" } }
                };
                Run(WorkItem("FilePickupWorkItem", configuration));

                // Sorted, because the order of a folder walk is not guaranteed.
                Assert.Equal(new[] { "order", "refused" }, logApi.Events.Select(e => e.EndPointName).OrderBy(n => n));
                // The empty file and the refused event are moved to backout rather than deleted.
                Assert.Equal(new[] { "empty.json", "refused.json" }, Directory.GetFiles(backout).Select(Path.GetFileName).OrderBy(n => n));
                // Left in place are note.txt, outside the filter, and skipped.json, in an excluded
                // folder; order.json was sent and deleted.
                Assert.Equal(new[] { "note.txt", "skipped.json" }, Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Where(f => !f.StartsWith(backout)).Select(Path.GetFileName).OrderBy(n => n));

                // Without a backout folder a refused file is renamed beside the others, and later runs pass it over.
                File.WriteAllText(Path.Combine(folder, "again.json"), Event("refused"));
                configuration.BackoutFolder = null;
                Run(WorkItem("FilePickupWorkItem", configuration));
                Run(WorkItem("FilePickupWorkItem", configuration));

                // The refused file stays beside the others with .FailedLogEvent added to its name.
                Assert.True(File.Exists(Path.Combine(folder, "again.json.FailedLogEvent")));
                // order, refused and again, each posted once.
                Assert.Equal(3, logApi.Events.Count);
            }
        }

        [Fact]
        public void ProtectedLogApiGetsABearerTokenAndAnAbsentOneLeavesTheSourceAlone()
        {
            var folder = ClassicDomain.NewFolder();
            File.WriteAllText(Path.Combine(folder, "order.json"), Event("order"));
            // Nothing listens on this port.
            var configuration = new FolderConfiguration { Enabled = true, Folder = folder, LogAPI = new GallerelLogApi { LogApiBaseUrl = $"http://127.0.0.1:{TestPorts.FreePort()}" } };

            Run(WorkItem("FilePickupWorkItem", configuration));
            // With the Log API out of reach the file stays in place, neither sent nor backed out.
            Assert.True(File.Exists(Path.Combine(folder, "order.json")));

            using (var logApi = new LogApi())
            {
                // The token endpoint is the listener's /token, which answers with access token
                // t55.
                configuration.LogAPI = new GallerelLogApi
                {
                    LogApiBaseUrl = logApi.Url, LogApiIsProtected = true, ClientId = "pickup", ClientSecret = "s3cret", Scope = "api://log/.default", IdpTokenEndpoint = logApi.Url + "token"
                };
                Run(WorkItem("FilePickupWorkItem", configuration));

                Assert.False(File.Exists(Path.Combine(folder, "order.json")));
                // The first request is the client-credentials form; it is compared ignoring case
                // because the percent escapes may be written in either case.
                Assert.Equal("grant_type=client_credentials&client_id=pickup&client_secret=s3cret&scope=api%3a%2f%2flog%2f.default", logApi.Requests.First().Body, ignoreCase: true);
                // Every later request carries that token as a bearer.
                Assert.All(logApi.Requests.Skip(1), r => Assert.Equal("Bearer t55", r.Authorization));
            }
        }

        [Fact]
        public void ActiveMqMessagesAreSentOrMovedToTheDeadLetterQueueWithTheirReason()
        {
            // A new queue for each run, so messages left from another run are never read.
            var queue = "logagent.pickup." + Guid.NewGuid().ToString("N").Substring(0, 8);
            // In order: an event, text that is not JSON, an event the Log API refuses, and another
            // event.
            foreach (var text in new[] { Event("first"), "not a log event", Event("refused"), Event("second") })
                Send(queue, text);

            using (var logApi = new LogApi())
            {
                // Two consumers read the queue, so the order of posting is not asserted.
                Run(WorkItem("ActiveMqPickupWorkItem", new ActiveMqConfiguration { Enabled = true, LogAPI = Api(logApi), ConnectionString = Broker, Queue = queue, DeadLetterQueue = queue + ".dead", ActiveConsumers = 2 }));

                // refused is posted before the receipt turns it away.
                Assert.Equal(new[] { "first", "refused", "second" }, logApi.Events.Select(e => e.EndPointName).OrderBy(n => n));
                // Both dead letters, sorted by text so each can be checked by index.
                var dead = new[] { Receive(queue + ".dead"), Receive(queue + ".dead") }.OrderBy(m => m.Text).ToList();
                Assert.Equal("not a log event", dead[1].Text);
                // The reason travels as a message property.
                Assert.StartsWith("Invalid JSON of type LogEvent", (string)dead[1].Properties["PickupService DLQ reason"]);
                Assert.Equal("refused", JsonConvert.DeserializeObject<LogEvent>(dead[0].Text).EndPointName);
                Assert.Equal("Error in the response from the LogAPI, error: refused here", (string)dead[0].Properties["PickupService DLQ reason"]);
                // Nothing is left in the source queue after a one-second wait.
                Assert.Null(Receive(queue, 1));
            }
        }

        [Fact]
        public void EventHubEventsAreSentToTheLogApiAndUnreadableOnesAreOnlyLogged()
        {
            using (var logApi = new LogApi())
            {
                var settings = Settings();
                var configuration = new AzureEventHubConfiguration { LogAPI = Api(logApi), EventHubName = "logagent" };
                // Built through a nonpublic constructor that takes one string argument.
                var context = (PartitionContext)Activator.CreateInstance(typeof(PartitionContext), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { "0" }, null);
                // The processor gets the context, the settings by ref and the configuration.
                var processor = new Gallerel.LogAgent.PickupService.Helpers.AzureEventHubProcessor(context, null, ref settings, configuration, "test", 1);

                // Four events in one batch, run to completion: two valid ones, one broken JSON and
                // one JSON literal null.
                processor.ProcessEventsAsync(context, new[] { Event("first"), "{broken", "null", Event("second") }.Select(e => new EventData(Encoding.UTF8.GetBytes(e)))).GetAwaiter().GetResult();

                // Only the two valid events reach the Log API, and the bad ones between them do
                // not stop the batch.
                Assert.Equal(new[] { "first", "second" }, logApi.Events.Select(e => e.EndPointName));
            }
        }

        [Fact]
        public void SourcesThatCannotRunHereReachTheirClients()
        {
            using (var logApi = new LogApi())
            {
                // Nothing answers at this address; the test only needs the call to reach
                // SqlConnection.Open.
                var sql = new SQLConfiguration { LogAPI = Api(logApi), ConnectionString = "Data Source=127.0.0.1,1433;Initial Catalog=logagent;Integrated Security=True;Connect Timeout=5" };
                // The exception's text, stack trace included, must name SqlConnection.Open.
                Assert.Contains("Microsoft.Data.SqlClient.SqlConnection.Open", Assert.ThrowsAny<Exception>(() => Sync(new Gallerel.LogAgent.PickupService.Helpers.SQLHelper(Settings(), sql))).ToString());

                // One free port serves as the closed endpoint for the AMQP, Service Bus and Event
                // Hub clients.
                var closed = TestPorts.FreePort();
                var amqp = Pickup("AMQPPickupWorkItem", new AMQPConfiguration { LogAPI = Api(logApi), ConnectionString = $"amqp://127.0.0.1:{closed}", Queue = "logagent" });
                // Once Pickup unwraps it, the AMQP failure is the socket's ConnectionRefused.
                Assert.Equal(SocketError.ConnectionRefused, Assert.IsType<SocketException>(amqp).SocketErrorCode);

                var serviceBus = Pickup("ServiceBusQueuePickupWorkItem", new ServiceBusQueueConfiguration { LogAPI = Api(logApi), ConnectionString = $"Endpoint=sb://127.0.0.1:{closed}/;SharedAccessKeyName=k;SharedAccessKey=aTU1;UseDevelopmentEmulator=true", Queue = "logagent" });
                // The Service Bus client's own code appears in the exception's text.
                Assert.Contains("Azure.Messaging.ServiceBus", serviceBus.ToString());

                // A local queue through System.Messaging, whose receive shows in the stack trace.
                var msmq = Pickup("MsmqPickupWorkItem", new MsmqConfiguration { LogAPI = Api(logApi), Server = ".", Queue = "logagent" });
                Assert.Contains("System.Messaging.MessageQueue.Receive", msmq.StackTrace);

                var hubSettings = Settings();
                var eventHub = new Gallerel.LogAgent.PickupService.Helpers.AzureEventHubHelper(ref hubSettings, new AzureEventHubConfiguration
                {
                    EventHubConnectionString = $"Endpoint=sb://127.0.0.1:{closed}/", EventHubName = "logagent", StorageAccountName = "logagent", StorageAccountKey = "aTU1", StorageContainerName = "logagent"
                }, "test");
                // TryToStartConnectionAsync is waited on synchronously and must fail inside the
                // Event Hubs client.
                Assert.Contains("Azure.Messaging.EventHubs", Assert.ThrowsAny<Exception>(() => eventHub.TryToStartConnectionAsync().GetAwaiter().GetResult()).StackTrace);
            }
        }

        /// <summary>
        /// The blob pickup runs in the service host's own process: in this test process other parts' tests may already have
        /// bound a second copy of the Azure client's dependencies (System.Memory), and the blob client then fails
        /// (MissingMethodException) before it sends anything.
        /// </summary>
        [Fact]
        public void BlobContainerPickupFromTheServiceHostReachesTheBlobService()
        {
            // A second listener answers as the blob service; it knows none of the blob paths, so
            // they get 404.
            using (var logApi = new LogApi())
            using (var blobService = new LogApi())
            {
                var folder = HostFolder();
                // One enabled blob container whose blob endpoint is the listener's URL plus the
                // account name.
                File.WriteAllText(Path.Combine(folder, "Settings.json"), JsonConvert.SerializeObject(new
                {
                    Environment = "Test", Version = "3.7",
                    BlobContainers = new[] { new { Enabled = true, ContainerName = "logs", BlobStorageConnectionString = $"DefaultEndpointsProtocol=http;AccountName=logagent;AccountKey=aTU1;BlobEndpoint={blobService.Url}logagent", LogAPI = Api(logApi) } }
                }));

                var host = StartHost(folder);
                try
                {
                    // Each source's first run comes after its 30 s interval.
                    var watch = Stopwatch.StartNew();
                    // Polls every 500 ms for up to 120 seconds until the blob service sees a
                    // request or the host exits.
                    while (blobService.Requests.Count == 0 && watch.Elapsed < TimeSpan.FromSeconds(120) && !host.HasExited)
                        System.Threading.Thread.Sleep(500);

                    // The access check first asks the blob service for the container, which this listener doesn't know.
                    Assert.Equal("/logagent/logs", blobService.Requests.First().Path);
                    // The Log API's first request was IsAlive.
                    Assert.Equal("/api/IsAlive", logApi.Requests.First().Path);
                }
                finally
                {
                    // Kills the host if it is still running, whatever the outcome.
                    if (!host.HasExited) host.Kill();
                }
            }
        }

        /// <summary>
        /// Created in another domain; the counts come back by value as an array of int?.
        /// </summary>
        public class IisRunner : MarshalByRefObject
        {
            public int?[] Start()
            {
                // Starts the IIS host's core as application start does.
                Gallerel.LogAgent.PickupService.IISHost.Startup.ApplicationStart();
                // The page's private static SettingsCount, called by reflection.
                var count = (SettingsCount)typeof(Gallerel.LogAgent.PickupService.IISHost.Default).GetMethod("SettingsCount", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                // Stops every work item the start launched, so none keeps running in that domain.
                Gallerel.Libraries.Service.WorkItems.WorkItemController.Instance.StopAll();
                return new[] { count.FoldersCount, count.PostgreSQLCount, count.ActiveMQCount };
            }
        }

        /// <summary>A folder holding the service host (095) with the test's binaries, for mono-service.</summary>
        private static string HostFolder()
        {
            // Copies every DLL and the host executable with its config.
            var folder = ClassicDomain.NewFolder();
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var file in Directory.GetFiles(bin, "*.dll").Concat(Directory.GetFiles(bin, "Gallerel.LogAgent.PickupServiceHost.exe*")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            return folder;
        }

        private static Process StartHost(string folder)
        {
            // --no-daemon keeps mono-service in the foreground so Process tracks the host; -l puts
            // the lock file in the folder, and -d makes the folder the working directory.
            var host = Process.Start(new ProcessStartInfo("mono-service", $"--no-daemon -l:{Path.Combine(folder, "lock")} -d:{folder} Gallerel.LogAgent.PickupServiceHost.exe")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Output and errors are read and dropped, so the pipes never fill and stall the host.
            host.OutputDataReceived += (sender, line) => { };
            host.ErrorDataReceived += (sender, line) => { };
            host.BeginOutputReadLine();
            host.BeginErrorReadLine();
            return host;
        }

        /// <summary>
        /// A LogEvent whose EndPointName is name and whose Body is the UTF-8 of name between order
        /// tags, which Json.NET writes as base64.
        /// </summary>
        private static string Event(string name) => JsonConvert.SerializeObject(new LogEvent
        {
            LogAgentValueId = 55, EndPointName = name, EndPointUri = "logagent/" + name, OriginalMessageTypeName = "logagent.order",
            LogDateTime = new DateTimeOffset(2024, 5, 1, 10, 0, 0, TimeSpan.Zero), Body = Encoding.UTF8.GetBytes($"<order>{name}</order>")
        });

        /// <summary>
        /// Base URL only, without protection.
        /// </summary>
        private static GallerelLogApi Api(LogApi logApi) => new GallerelLogApi { LogApiBaseUrl = logApi.Url };

        private static ExtendedServiceSettings Settings() => new ExtendedServiceSettings { ServiceName = "PickupService" };

        /// <summary>
        /// Looks the work item type up by name in the Pickup Service assembly and calls its single
        /// nonpublic constructor with 30000 as a double, the name "test", the configuration, the
        /// settings and 0.
        /// </summary>
        private static WorkItem WorkItem(string name, BaseConfiguration configuration)
        {
            IServiceSettings settings = Settings();
            var type = typeof(ExtendedServiceSettings).Assembly.GetType("Gallerel.LogAgent.PickupService.WorkItems." + name);
            return (WorkItem)type.GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single().Invoke(new object[] { 30000d, "test", configuration, settings, 0 });
        }

        /// <summary>
        /// One pass through WorkItem's nonpublic Run; whatever it throws arrives wrapped in
        /// TargetInvocationException.
        /// </summary>
        private static void Run(WorkItem workItem) =>
            typeof(WorkItem).GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(workItem, null);

        /// <summary>The exception a queue work item's own pickup ends with (its run logs it).</summary>
        private static Exception Pickup(string name, BaseConfiguration configuration)
        {
            var workItem = WorkItem(name, configuration);
            // The Service Bus work item's pickup is PickupAsync and returns a Task, which is
            // waited on below; the others use Pickup.
            var pickup = workItem.GetType().GetMethod(name == "ServiceBusQueuePickupWorkItem" ? "PickupAsync" : "Pickup", BindingFlags.NonPublic | BindingFlags.Instance);
            var error = Assert.ThrowsAny<Exception>(() =>
            {
                var result = pickup.Invoke(workItem, new object[] { Guid.NewGuid() });
                (result as Task)?.GetAwaiter().GetResult();
            });
            // Peels TargetInvocationException and AggregateException layers until the client's own
            // exception, for example a SocketException inside a TargetInvocationException.
            while ((error is TargetInvocationException || error is AggregateException) && error.InnerException != null)
                error = error.InnerException;
            return error;
        }

        /// <summary>
        /// Calls the helper's public Sync by reflection with 0 and a fresh Guid.
        /// </summary>
        private static void Sync(object helper) =>
            helper.GetType().GetMethod("Sync").Invoke(helper, new object[] { 0, Guid.NewGuid() });

        private static List<(long Id, string Text)> Rows(string connectionString)
        {
            var rows = new List<(long, string)>();
            // Enlist=false keeps the connection out of any ambient transaction.
            using (var connection = new NpgsqlConnection(connectionString + ";Enlist=false"))
            {
                connection.Open();
                // Ordered by Id, which is the order of insertion.
                using (var command = new NpgsqlCommand("SELECT \"Id\", \"ValidationFailedText\" FROM public.\"LogEvents\" ORDER BY \"Id\"", connection))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add((reader.GetInt64(0), reader.IsDBNull(1) ? null : reader.GetString(1)));
            }
            return rows;
        }

        private static void Execute(string connectionString, string sql)
        {
            using (var connection = new NpgsqlConnection(connectionString + ";Enlist=false"))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }

        private static void Send(string queue, string text)
        {
            // A connection, session and producer for each message, all disposed after sending.
            using (var connection = new ConnectionFactory(new Uri(Broker)).CreateConnection())
            using (var session = connection.CreateSession())
            using (var producer = session.CreateProducer(SessionUtil.GetDestination(session, queue)))
                producer.Send(SessionUtil.GetDestination(session, queue), session.CreateTextMessage(text));
        }

        private static ITextMessage Receive(string queue, int seconds = 30)
        {
            using (var connection = new ConnectionFactory(new Uri(Broker)).CreateConnection())
            {
                // Start is needed before the consumer is delivered messages; Receive gives null if
                // none comes within the wait.
                connection.Start();
                using (var session = connection.CreateSession())
                using (var consumer = session.CreateConsumer(SessionUtil.GetDestination(session, queue)))
                    return (ITextMessage)consumer.Receive(TimeSpan.FromSeconds(seconds));
            }
        }

        private static JObject Read(string file)
        {
            // Gives null while the file is missing or only partly written.
            try { return JObject.Parse(File.ReadAllText(file)); }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Answers as the Log API (040): api/IsAlive, api/LogEvent with a receipt that refuses events named "refused",
        /// and a token endpoint; any other path gets 404. Keeps each request's path, Authorization and body.
        /// </summary>
        private sealed class LogApi : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();

            public LogApi()
            {
                Url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // Its own thread: a test process busy with hosts may be slow to give Task.Run a pool thread.
                new System.Threading.Thread(() =>
                {
                    // Runs on a background thread, so it does not keep the process alive; the loop
                    // ends when the listener stops.
                    while (_listener.IsListening)
                    {
                        HttpListenerContext context;
                        // GetContext throws once Dispose closes the listener, which ends the
                        // thread.
                        try { context = _listener.GetContext(); }
                        catch (Exception) { return; }
                        string body;
                        using (var reader = new StreamReader(context.Request.InputStream))
                            body = reader.ReadToEnd();
                        var path = context.Request.Url.AbsolutePath;
                        lock (Requests)
                            Requests.Add((path, context.Request.Headers["Authorization"], body));
                        string answer = null;
                        // answer stays null for any other path, which then gets 404.
                        if (path == "/api/IsAlive")
                            answer = "true";
                        else if (path == "/token")
                            answer = "{\"access_token\":\"t55\",\"expires_in\":3600}";
                        else if (path == "/api/LogEvent")
                        {
                            var logEvent = JsonConvert.DeserializeObject<LogEvent>(body);
                            lock (Events)
                                Events.Add(logEvent);
                            // The refusal is a 200 with Status 1 and an error message, which the
                            // agent reports as "Error in the response from the LogAPI, error:
                            // refused here".
                            answer = logEvent.EndPointName == "refused"
                                ? "{\"Status\":1,\"ErrorMessage\":\"refused here\"}"
                                : "{\"EventId\":\"" + Guid.NewGuid() + "\",\"Status\":0}";
                        }
                        context.Response.StatusCode = answer == null ? 404 : 200;
                        var bytes = Encoding.UTF8.GetBytes(answer ?? string.Empty);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                }) { IsBackground = true }.Start();
            }

            public string Url { get; }

            public List<(string Path, string Authorization, string Body)> Requests { get; } = new List<(string, string, string)>();

            public List<LogEvent> Events { get; } = new List<LogEvent>();

            public void Dispose() => _listener.Close();
        }
    }
}
