/*
 * Exercises the IIB log agent's work item without a queue manager. A private constructor builds it
 * by reflection for one WmqSource, and its private CreateLogEvent and PostLogEventToLogAPI run on
 * an MQMessage built in memory while LogApi records each request. A second test maps a v2
 * monitoring event straight through MessageMappingHelper. A third runs the work item to see the
 * Log API queried before the MQ connection fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.IBM.MQ;
using Gallerel.Libraries.IBM.MQ.Models;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.LogAgent.IBMIntegrationBus.Helpers;
using Gallerel.LogAgent.IBMIntegrationBus.Models;
using Gallerel.LogAgent.IBMIntegrationBus.Models.Settings;
using Gallerel.LogAgent.IBMIntegrationBus.WorkItems;
using IBM.WMQ;
using Newtonsoft.Json;

namespace Gallerel.Classic.Tests.IBMIntegrationBus
{
    /// <summary>
    /// The IIB log agent's work item (091) against a listener on 127.0.0.1 that answers as the Log
    /// API. Its queue manager can't run here, so the message it maps is built in memory.
    /// </summary>
    public class IBMIntegrationBusTests
    {
        /// <summary>
        /// A monitoring event in the 6.1 namespace with source address, event name, creation time,
        /// counter, correlation ids, broker, flow and node, two simpleContent items and a base64
        /// bitstream; each piece turns up in one of the assertions on the mapped LogEvent.
        /// </summary>
        private const string Event =
            "<event xmlns:wmb=\"http://www.ibm.com/xmlns/prod/websphere/messagebroker/6.1.0/monitoring/event\"><eventPointData>" +
            "<eventData wmb:eventSourceAddress=\"MQInput1.transaction.Start\"><eventIdentity wmb:eventName=\"Order received\"/>" +
            "<eventSequence wmb:creationTime=\"2024-05-01T10:00:00.123Z\" wmb:counter=\"7\"/>" +
            "<eventCorrelation wmb:localTransactionId=\"3f2504e0-4f89-11d3-9a0c-0305e82c3301\" wmb:parentTransactionId=\"\" wmb:globalTransactionId=\"G-1\"/></eventData>" +
            "<messageFlowData><broker wmb:name=\"IIBNODE1\"/><messageFlow wmb:uniqueFlowName=\"IIBNODE1.default.OrderFlow\" wmb:UUID=\"flow-1\" wmb:threadId=\"12\"/>" +
            "<node wmb:nodeLabel=\"MQInput1\" wmb:nodeType=\"ComIbmMQInputNode\" wmb:terminal=\"in\"/></messageFlowData></eventPointData>" +
            "<applicationData><simpleContent wmb:name=\"ExtendedProperties/1.0#LogText\" wmb:value=\"Order 42 received\" wmb:dataType=\"string\"/>" +
            "<simpleContent wmb:name=\"OrderId\" wmb:value=\"42\" wmb:dataType=\"string\"/></applicationData>" +
            "<bitstreamData><bitstream wmb:encoding=\"base64Binary\">PG9yZGVyPjQyPC9vcmRlcj4=</bitstream></bitstreamData></event>";

        [Fact]
        public void MonitoringEventIsMappedAndSentToTheLogApi()
        {
            // Every path but the version is answered with this receipt, Status 0.
            using (var logApi = new LogApi("{\"EventId\":\"" + Guid.NewGuid() + "\",\"Status\":0}"))
            {
                // Port 0 is never dialed, since only the private mapping and posting methods run.
                var workItem = WorkItem(logApi.Url, 0);
                var message = new MQMessage();
                message.WriteString(Event);
                // A message property, which reaches the event's Context under the
                // IBMMQ.Properties/1.0# prefix.
                message.SetStringProperty("Origin", "IIB");
                var handler = new MQHandler();

                // CreateLogEvent gets the message, its text and the properties the handler read
                // from it.
                var logEvent = (LogEvent)Call(workItem, "CreateLogEvent", message, Event, handler.GetMessageProperties(message));
                // Posting goes through a connection manager for the listener and must send exactly
                // one request, as Single below requires.
                Call(workItem, "PostLogEventToLogAPI", handler, "BAD", new LogApiConnectionManager(logApi.Url), logEvent, message);

                var (path, body) = logApi.Requests.Single();
                Assert.Equal("/api/LogEvent", path);
                var sent = JsonConvert.DeserializeObject<LogEvent>(body);
                Assert.Equal(LogEventEndPointType.IBMIntegrationBus, sent.EndPointTypeId);
                Assert.Equal("Order received", sent.EndPointName);
                Assert.Equal("MQInput1.transaction.Start", sent.EndPointUri);
                Assert.Equal(LogEventEndPointDirection.Request, sent.EndPointDirection);
                // creationTime keeps its milliseconds as a UTC time.
                Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0, 123, DateTimeKind.Utc), sent.LogDateTime.UtcDateTime);
                // The counter becomes SequenceNo, the flow's UUID ApplicationInterchangeId and the
                // local transaction id LocalInterchangeId.
                Assert.Equal(7, sent.SequenceNo);
                Assert.Equal("flow-1", sent.ApplicationInterchangeId);
                Assert.Equal(Guid.Parse("3f2504e0-4f89-11d3-9a0c-0305e82c3301"), sent.LocalInterchangeId);
                Assert.Equal("IIBNODE1.default.OrderFlow", sent.ProcessName);
                Assert.Equal("IIBNODE1", sent.ProcessingMachineName);
                Assert.Equal("MQInput1", sent.ProcessingModuleName);
                // The simpleContent named ExtendedProperties/1.0#LogText gives LogText;
                // LogAgentValueId comes from the source's LogAgentId.
                Assert.Equal("Order 42 received", sent.LogText);
                Assert.Equal(5, sent.LogAgentValueId);
                // The bitstream is decoded from base64 into Body.
                Assert.Equal("<order>42</order>", Encoding.UTF8.GetString(sent.Body));
                // Other simpleContent names become Context keys as they are; the global
                // transaction id and thread id get keys of their own.
                Assert.Equal("42", sent.Context["OrderId"]);
                Assert.Equal("G-1", sent.Context["Environment.Monitoring.EventCorrelation.GlobalTransactionId"]);
                Assert.Equal("12", sent.Context["ThreadId"]);
                Assert.Equal("IIB", sent.Context["IBMMQ.Properties/1.0#Origin"]);
                // Set in Context although the event does not carry it.
                Assert.Equal("true", sent.Context["ExtendedProperties/1.0#MessageTypeExtractFromBody"]);
            }
        }

        [Fact]
        public void CatchTerminalAndExceptionListMakeAnExceptionEvent()
        {
            var exceptionList = "<ExceptionList><RecoverableException><Text>Database down</Text></RecoverableException></ExceptionList>";
            // A v2 event: a catch terminal, an integration node instead of a broker, an
            // EventDirection item and an ExceptionList as complexContent.
            var message = "<event xmlns:mon=\"http://www.ibm.com/xmlns/monitoring/event/v2\"><eventPointData><messageFlowData>" +
                "<integrationNode name=\"ACENODE\"/><node terminal=\"catch\"/></messageFlowData></eventPointData>" +
                "<applicationData><simpleContent name=\"ExtendedProperties/1.0#EventDirection\" value=\"Output\" dataType=\"string\"/>" +
                "<complexContent elementName=\"ExceptionList\">" + exceptionList + "</complexContent></applicationData></event>";

            // Static mapping; the second argument is the current time.
            var logEvent = MessageMappingHelper.CreateLogEvent(message, DateTime.UtcNow);

            // The catch terminal makes the direction Exception and the status ExceptionCaught.
            Assert.Equal(LogEventEndPointDirection.Exception, logEvent.EndPointDirection);
            Assert.Equal((int)LogEventStatus.ExceptionCaught, logEvent.LogStatus);
            Assert.Equal("IBM.IIB.ExceptionList/6.1.0", logEvent.OriginalMessageTypeName);
            // The body is the ExceptionList's XML, taken from inside complexContent.
            Assert.Equal(exceptionList, Encoding.UTF8.GetString(logEvent.Body));
            Assert.Equal(LogEventEventDirection.Output, logEvent.EventDirection);
            // The integration node's name lands in ProcessingUser.
            Assert.Equal("ACENODE", logEvent.ProcessingUser);
            // With no eventSequence in the event, SequenceNo comes out as 1337.
            Assert.Equal(1337, logEvent.SequenceNo);
        }

        [Fact]
        public void RunAsksTheLogApiThenConnectsToTheQueueManager()
        {
            // Answers "true" to every path except the version, which gets 404.
            using (var logApi = new LogApi("true"))
            {
                // A free port that nothing listens on.
                var queueManagerPort = TestPorts.FreePort();
                var workItem = WorkItem(logApi.Url, queueManagerPort);

                // Reflection wraps whatever Run throws in TargetInvocationException, so
                // InnerException is Run's own error.
                var error = Assert.Throws<TargetInvocationException>(() => Call(workItem, "Run")).InnerException;

                // Run asks for the version first, then IsAlive, and only after both tries the
                // queue manager.
                Assert.Equal(new[] { "/api/Information/Version", "/api/IsAlive" }, logApi.Requests.Select(r => r.Path));
                // Nothing listens on the port, so the MQ client fails with host not available.
                Assert.Equal(MQC.MQRC_HOST_NOT_AVAILABLE, Assert.IsType<MQException>(error).ReasonCode);
            }
        }

        private static IBMIntegrationBusWorkItem WorkItem(string logApi, int queueManagerPort)
        {
            var source = new WmqSource { Name = "IIB", Server = "127.0.0.1", Manager = "IIBQM", Port = queueManagerPort, Channel = "DEV.APP.SVRCONN", Queue = "IIB.EVENTS", LogAPI = logApi, LogAgentId = 5, DefaultMessageTypeName = "Monitoring Event" };
            IServiceSettings settings = new ExtendedServiceSettings { ServiceName = "IBMIntegrationBus", WmqSources = new List<WmqSource> { source } };
            // Single fails the test if the type has no nonpublic instance constructor or more than
            // one.
            var constructor = typeof(IBMIntegrationBusWorkItem).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single();
            // Arguments in order: 30000 as a double, the name, the settings, null, and the source.
            return (IBMIntegrationBusWorkItem)constructor.Invoke(new object[] { 30000d, "test", settings, null, source });
        }

        /// <summary>
        /// Finds a nonpublic instance method by name only, so an overloaded name would throw
        /// AmbiguousMatchException.
        /// </summary>
        private static object Call(object target, string method, params object[] arguments) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);

        /// <summary>
        /// Answers every request with the given body, and 404 for the version, as the Log API (040)
        /// does; keeps each request's path and body.
        /// </summary>
        private sealed class LogApi : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();

            public LogApi(string answer)
            {
                Url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // The loop serves one request at a time on a pool thread while the listener is
                // listening.
                Task.Run(() =>
                {
                    while (_listener.IsListening)
                    {
                        var context = _listener.GetContext();
                        // The request is recorded before the reply is written, so it is in
                        // Requests by the time the caller's call returns.
                        using (var reader = new StreamReader(context.Request.InputStream))
                            Requests.Add((context.Request.Url.AbsolutePath, reader.ReadToEnd()));
                        // Any path ending in /Version gets 404 with an empty body; every other
                        // path gets 200 and answer.
                        var notFound = context.Request.Url.AbsolutePath.EndsWith("/Version");
                        context.Response.StatusCode = notFound ? 404 : 200;
                        var bytes = Encoding.UTF8.GetBytes(notFound ? string.Empty : answer);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
            }

            public string Url { get; }

            public List<(string Path, string Body)> Requests { get; } = new List<(string, string)>();

            public void Dispose() => _listener.Close();
        }
    }
}
