/*
 * Exercises the CloudLogger service against a live ActiveMQ broker, with SQL Server and IBM MQ
 * addresses on which no usable server answers. One test runs the host as a separate mono-service
 * process and polls its settings file until the host has upgraded it. The other tests load work
 * items and helpers from the service assembly by name and call their non-public Run and mapping
 * methods through reflection, either on pool threads or inline. Send and Receive open a new broker
 * connection for each message. Settings draws a random customer name per call, so every test
 * consumes its own queues.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Apache.NMS.Util;
using Gallerel.Classic.Tests.Service;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.Service.CloudLoggerService.Models;
using Gallerel.Service.CloudLoggerService.Models.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IbmMqSettings = Gallerel.Service.CloudLoggerService.Models.Settings.IBMMQ;

namespace Gallerel.Classic.Tests.CloudLogger
{
    /// <summary>
    /// The CloudLogger service (085) and its host (086): ActiveMQ is Debian's broker as .ci/run starts it
    /// (through stubs/Apache.NMS); the log database (SQL Server) and the IBM MQ queue manager can't run here,
    /// so their addresses point at ports where nothing or only a bare listener answers. One class, so the
    /// ActiveMQ helpers (which share one static wait handle) never run side by side.
    /// </summary>
    public class CloudLoggerTests
    {
        /// <summary>
        /// Broker URI used in the service's settings and by the test's own producers and consumers.
        /// </summary>
        private const string Broker = "activemq:tcp://127.0.0.1:61616";
        /// <summary>
        /// Property of dead-lettered messages that holds the service's reason text.
        /// </summary>
        private const string Reason = "PickupService DLQ reason";
        /// <summary>
        /// Assembly of the CloudLogger service, from which types are loaded by name.
        /// </summary>
        private static readonly Assembly Service = typeof(CloudEvent).Assembly;

        [Fact]
        public void HostStartsUnderMonoServiceRefreshesItsSettingsFileAndStops()
        {
            var folder = ClassicDomain.NewFolder();
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            // Copies every DLL plus the host executable and its companion files into the folder,
            // so mono-service runs the host there beside its own settings file.
            foreach (var file in Directory.GetFiles(bin, "*.dll").Concat(Directory.GetFiles(bin, "Gallerel.Service.CloudLoggerServiceHost.exe*")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            var settingsFile = Path.Combine(folder, "Settings.json");
            // Version 1.0 with ActiveMQ given only as Host and Port, so the host has to upgrade
            // the file; the SQL Server port is a free one.
            File.WriteAllText(settingsFile, JsonConvert.SerializeObject(new
            {
                Customer = "customer" + Guid.NewGuid().ToString("N").Substring(0, 8), Environment = "Test", Version = "1.0",
                ConnectionString = $"Data Source=127.0.0.1,{TestPorts.FreePort()};Connect Timeout=5",
                ActiveMQ = new { Host = "127.0.0.1", Port = 61616 }
            }));

            // --no-daemon keeps the service in the foreground so this Process object tracks it; -l
            // puts the lock file and -d the working directory in the folder.
            var host = Process.Start(new ProcessStartInfo("mono-service", $"--no-daemon -l:{Path.Combine(folder, "lock")} -d:{folder} Gallerel.Service.CloudLoggerServiceHost.exe")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Empty handlers with asynchronous reads keep draining stdout and stderr, so a full
            // pipe cannot block the host.
            host.OutputDataReceived += (sender, line) => { };
            host.ErrorDataReceived += (sender, line) => { };
            host.BeginOutputReadLine();
            host.BeginErrorReadLine();
            try
            {
                var watch = Stopwatch.StartNew();
                JObject settings;
                // Polls every 200 ms for up to 30 seconds, or until the host exits, for version
                // 1.2; Read returns null for a half-written file, which keeps the loop going.
                while ((string)(settings = Read(settingsFile))?["Version"] != "1.2" && watch.Elapsed < TimeSpan.FromSeconds(30) && !host.HasExited)
                    System.Threading.Thread.Sleep(200);

                // Checked first, so a crashed host fails here rather than on a null settings
                // object.
                Assert.False(host.HasExited);
                Assert.Equal("1.2", (string)settings["Version"]);
                // The upgrade built the connection string from Host and Port and filled in the
                // fields the 1.0 file lacked.
                Assert.Equal("tcp://127.0.0.1:61616", (string)settings["ActiveMQ"]["ConnectionString"]);
                Assert.Equal(1, (int)settings["ActiveMQ"]["ActiveConsumers"]);
                Assert.True((bool)settings["AdjustUnspecifiedLogDateTimeToUtc"]);
                Assert.Empty(settings["IBMMQs"]);

                // Sends SIGTERM, after which the host must exit within 20 seconds.
                Process.Start("kill", $"-TERM {host.Id}").WaitForExit();
                Assert.True(host.WaitForExit(20000));
            }
            finally
            {
                // A host still running after a failed assertion is killed, so no process is left
                // behind.
                if (!host.HasExited) host.Kill();
            }
        }

        [Fact]
        public void ActiveMqEventIsHandedToTheLogDatabaseAndGoesToTheDlqWhenThatFails()
        {
            var settings = Settings();
            // Queue that the consumer reads, named from the random customer and environment, so it
            // starts empty.
            var queue = $"BASELINE.LOGGING.EVENT.{settings.Customer}.Test";
            const string cloudEvent = "{\"objectId\":\"wmqi.OrderFlow.Send\",\"level\":\"ERROR\",\"text\":\"Order 42 failed\",\"timestamp\":\"2024-05-01T10:00:00Z\"}";
            Send(queue, cloudEvent);

            // The consumer stops itself after a database failure, so the run ends on its own.
            Assert.True(RunWorkItem(settings, typeof(CloudEvent)).Wait(TimeSpan.FromSeconds(60)));

            // The event arrives unchanged on the queue's DLQ, with the database error as its
            // reason.
            var dead = Receive(queue + ".DLQ");
            Assert.Equal(cloudEvent, dead.Text);
            Assert.StartsWith("CloudEvent could not be logged to Gallerel log database, error: ", (string)dead.Properties[Reason]);
            // A one-second wait on the source queue must find nothing, so the message was moved
            // and not copied.
            Assert.Null(Receive(queue, 1));
        }

        [Fact]
        public void MalformedMessagesGoToTheDlqWithTheirReasonAndTheConsumerStopsOnRequest()
        {
            var settings = Settings();
            var queue = $"BASELINE.LOGGING.EVENT.{settings.Customer}.Test";
            // Two bad inputs: text that is not JSON, and the JSON literal null, which parses but
            // yields no CloudEvent.
            Send(queue, "this is not json");
            Send(queue, "null");
            var workItem = WorkItem(settings, typeof(CloudEvent));
            // Run blocks until stopped, so it runs on a pool thread while this thread reads the
            // DLQ.
            var run = Task.Run(() => Run(workItem));

            var first = Receive(queue + ".DLQ");
            var second = Receive(queue + ".DLQ");
            // Stopped only after both messages have been dead-lettered; the run must then end
            // within 20 seconds.
            workItem.Stop();

            Assert.Equal("this is not json", first.Text);
            Assert.StartsWith("Could not convert JSON to object, Error: ", (string)first.Properties[Reason]);
            Assert.Equal("null", second.Text);
            Assert.Equal("The data could not be converted to a CloudEvent, check the input!", (string)second.Properties[Reason]);
            Assert.True(run.Wait(TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public void IbmMqWorkItemConnectsToTheConfiguredQueueManager()
        {
            // Port 0 lets the system pick a free port; the listener never accepts, it only queues
            // incoming connection attempts.
            var queueManager = new TcpListener(IPAddress.Loopback, 0);
            queueManager.Start();
            try
            {
                var ibmmq = new IbmMqSettings { Name = "Cloud", Server = "127.0.0.1", Port = ((IPEndPoint)queueManager.LocalEndpoint).Port, Manager = "QM1", Channel = "DEV.APP.SVRCONN", Queue = "CLOUD.EVENTS" };
                IServiceSettings settings = Settings();
                var type = Service.GetType("Gallerel.Service.CloudLoggerService.WorkItems.CheckIBMMQueueWorkItem");
                var workItem = Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.Instance, null, new object[] { 30000d, "test", settings, ibmmq }, null);

                // Run is called on this thread; the assertion needs only that a connection attempt
                // reached the listener.
                Run(workItem);

                // Pending is true once a connection waits to be accepted, which shows the work
                // item dialed the configured server and port.
                Assert.True(queueManager.Pending());
            }
            finally
            {
                queueManager.Stop();
            }
        }

        [Fact]
        public void CloudEventIsMappedToTheLogEvent()
        {
            var settings = Settings();
            // The option carries the same agent id and message type name as Settings and is passed
            // to the helper's constructor.
            var option = Activator.CreateInstance(Service.GetType("Gallerel.Service.CloudLoggerService.Models.ActiveMQOption"));
            option.GetType().GetProperty("LogAgentValueId").SetValue(option, 85);
            option.GetType().GetProperty("OriginalMessageTypeName").SetValue(option, "CloudEvent");
            var helper = Activator.CreateInstance(Service.GetType("Gallerel.Service.CloudLoggerService.Helpers.ActiveMqHelper"), BindingFlags.Public | BindingFlags.Instance, null, new[] { settings, typeof(CloudEvent), option, "test" }, null);
            var cloudEvent = JsonConvert.DeserializeObject<CloudEvent>("{\"objectId\":\"wmqi.OrderFlow.Send\",\"level\":\"WARN\",\"hostName\":\"web01\",\"hostIp\":\"10.0.0.5\",\"text\":\"Slow\"," +
                "\"timestamp\":\"2024-05-01T12:00:00\",\"correlationId\":\"3f2504e0-4f89-11d3-9a0c-0305e82c3301\",\"messageSize\":\"120\",\"transactionId\":\"T-1\",\"sequence\":\"2\",\"logicalId\":\"L\",\"logicalIds\":{\"OrderId\":\"42\"}}");

            // The second slot receives the out parameter; reflection writes it back into this
            // array, where it is read after the call.
            var arguments = new object[] { cloudEvent, null, "Event" };
            var e = (Event)helper.GetType().GetMethod("GetModelFromContract", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(helper, arguments);
            var context = (IDictionary<string, string>)arguments[1];

            // The timestamp has no offset and AdjustUnspecifiedLogDateTimeToUtc is set, so 12:00
            // is read as 12:00 UTC.
            Assert.Equal(new DateTimeOffset(2024, 5, 1, 12, 0, 0, TimeSpan.Zero), e.LogDateTime);
            Assert.Equal(1, e.EndpointDirection);
            Assert.Equal("wmqi.OrderFlow.Send", e.EndpointName);
            // ProcessName is the middle part of wmqi.OrderFlow.Send.
            Assert.Equal("OrderFlow", e.ProcessName);
            Assert.Equal(-1, e.LogStatusId);
            // Host name and IP are joined as "name (ip)".
            Assert.Equal("web01 (10.0.0.5)", e.ProcessingMachineName);
            Assert.Equal(Guid.Parse("3f2504e0-4f89-11d3-9a0c-0305e82c3301"), e.LocalInterchangeId);
            // The string "120" in messageSize becomes a Size of 120.
            Assert.Equal(120, e.Size);
            Assert.Equal(85, e.AgentSourceId);
            Assert.Equal(ProcessingState.Processed, e.ProcessingState);
            // Keys are the named CloudEvent fields with a CloudEvent# prefix, logicalId as
            // LogicalId, and each logicalIds entry as LogicalId#key; the assertion also fixes
            // their order.
            Assert.Equal(new[] { "CloudEvent#CorrelationId", "CloudEvent#MessageSize", "CloudEvent#Sequence", "CloudEvent#TransactionId", "LogicalId", "LogicalId#OrderId" }, context.Keys);
        }

        [Fact]
        public void LogicalIdsSurviveTheXmlContract()
        {
            var serializer = new XmlSerializer(typeof(CloudEvent), new XmlRootAttribute("log"));
            var xml = new StringWriter();
            // The dictionary round-trips through XML and must come back with equal entries.
            serializer.Serialize(xml, new CloudEvent { logicalIds = new Dictionary<string, string> { ["OrderId"] = "42" } });

            var cloudEvent = (CloudEvent)serializer.Deserialize(new StringReader(xml.ToString()));

            Assert.Equal(new Dictionary<string, string> { ["OrderId"] = "42" }, cloudEvent.logicalIds);
        }

        /// <summary>
        /// The last dot-separated part or the ending of objectId decides: Receive or a name ending
        /// in In gives 0, Out gives 1, and anything else, null included, gives -2.
        /// </summary>
        [Theory]
        [InlineData("Orders.Receive", 0)]
        [InlineData("Orders.Out", 1)]
        [InlineData("QueueIn", 0)]
        [InlineData("Orders.Pending", -2)]
        [InlineData(null, -2)]
        public void EndpointDirectionComesFromTheObjectIdsLastPartOrSuffix(string objectId, int direction)
        {
            var method = typeof(CloudEvent).GetMethod("GetEndPointDirection", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(direction, method.Invoke(new CloudEvent { objectId = objectId }, null));
        }

        /// <summary>
        /// Fresh per call: the random customer gives unique queue names, and the SQL Server address
        /// is a free port, so every database write fails.
        /// </summary>
        private static ExtendedServiceSettings Settings() => new ExtendedServiceSettings
        {
            ServiceName = "Cloud Logger Service", Customer = "customer" + Guid.NewGuid().ToString("N").Substring(0, 8), Environment = "Test",
            ConnectionString = $"Data Source=127.0.0.1,{TestPorts.FreePort()};Initial Catalog=GallerelConfig;User ID=gallerel;Password=gallerel;Connect Timeout=5",
            LogAgentValueId = 85, OriginalMessageTypeName = "CloudEvent", AdjustUnspecifiedLogDateTimeToUtc = true,
            ActiveMQ = new ActiveMQSettings { ConnectionString = Broker, ActiveConsumers = 1 }
        };

        /// <summary>
        /// Builds the ActiveMQ queue work item by name from the service assembly through its public
        /// constructor.
        /// </summary>
        private static WorkItem WorkItem(IServiceSettings settings, Type eventType) =>
            (WorkItem)Activator.CreateInstance(Service.GetType("Gallerel.Service.CloudLoggerService.WorkItems.CheckQueueWorkItem"), BindingFlags.Public | BindingFlags.Instance, null, new object[] { 30000d, "test", settings, eventType, 0 }, null);

        private static Task RunWorkItem(IServiceSettings settings, Type eventType)
        {
            var workItem = WorkItem(settings, eventType);
            return Task.Run(() => Run(workItem));
        }

        /// <summary>
        /// Run is non-public on the WorkItem base and blocks the calling thread until the work item
        /// ends.
        /// </summary>
        private static void Run(object workItem) =>
            typeof(WorkItem).GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(workItem, null);

        private static void Send(string queue, string text)
        {
            // One connection per message; disposing it after Send releases the session and
            // producer too.
            using (var connection = new ConnectionFactory(new Uri(Broker)).CreateConnection())
            using (var session = connection.CreateSession())
            using (var producer = session.CreateProducer(SessionUtil.GetDestination(session, queue)))
                producer.Send(SessionUtil.GetDestination(session, queue), session.CreateTextMessage(text));
        }

        private static ITextMessage Receive(string queue, int seconds = 30)
        {
            using (var connection = new ConnectionFactory(new Uri(Broker)).CreateConnection())
            {
                // A connection must be started before its consumers receive anything; Send does
                // not need this.
                connection.Start();
                using (var session = connection.CreateSession())
                using (var consumer = session.CreateConsumer(SessionUtil.GetDestination(session, queue)))
                    return (ITextMessage)consumer.Receive(TimeSpan.FromSeconds(seconds));
            }
        }

        private static JObject Read(string file)
        {
            // A missing or half-written file yields null instead of throwing, so the polling loop
            // simply retries.
            try { return JObject.Parse(File.ReadAllText(file)); }
            catch (Exception) { return null; }
        }
    }
}
