using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Gallerel.Classic.Tests.LogFileParser;
using Gallerel.Classic.Tests.Service;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.IBMMQ.Extensions;
using Gallerel.MonitoringAgent.IBMMQ.Helpers;
using Gallerel.MonitoringAgent.IBMMQ.Models.Settings;
using Gallerel.MonitoringAgent.IBMMQHost;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.IBMMQ
{
    /// <summary>
    /// The IBM MQ agent (073) as its service host (108) runs it, with a queue manager setting that
    /// points at a port on 127.0.0.1 where nothing listens: IBM MQ can't run here.
    /// </summary>
    public class IBMMQAgentTests
    {
        /// <summary>
        /// Value sent in the X-ApiKey header that the tests expect the host to accept; a freshly
        /// generated GUID in its place is refused.
        /// </summary>
        private const string Key = "00000000-0000-0000-0000-000000000000";

        [Fact]
        public void BaseRoutesAnswerOnlyWithTheApiKey()
        {
            using (var agent = new Agent())
            {
                // IsAlive is the only route here expected to answer without a key; Source is
                // refused with no key and Configuration with a random key, while Information
                // answers OK with Key.
                Assert.Equal("true", agent.Call("IsAlive", null).Body);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Source", null).Status);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Configuration", Guid.NewGuid().ToString()).Status);
                Assert.Equal(HttpStatusCode.OK, agent.Call("Information", Key).Status);
            }
        }

        [Fact]
        public void QueueStateFollowsDepthAndAgeThresholds()
        {
            // Same limits as the queue manager in Agent's settings file: depth above 10 or age
            // past 10 minutes warns, and depth above 100 or age past 1 hour is an error.
            var limit = new TimeLimit { WarningLimit = 10, ErrorLimit = 100, WarningTimeSpan = TimeSpan.FromMinutes(10), ErrorTimeSpan = TimeSpan.FromHours(1) };
            // Local helper that sets the first message's time to now minus age and passes the age
            // format first and the depth format second; {0} gets the status name and {1} the
            // crossed limit, so depth 11 yields "Warning: deeper than 10".
            ResourceStatusCode State(int? depth, TimeSpan age, out string text) =>
                QueueEvaluationHelper.EvaluateMessages(limit, DateTime.UtcNow - age, depth, out text, "{0}: older than {1}", "{0}: deeper than {1}");

            // Boundary case: a depth equal to WarningLimit with an age under WarningTimeSpan stays
            // Ok with empty text, so a limit counts only once it is passed.
            Assert.Equal(ResourceStatusCode.Ok, State(10, TimeSpan.FromMinutes(9), out var text));
            Assert.Equal(string.Empty, text);
            Assert.Equal(ResourceStatusCode.Warning, State(11, TimeSpan.Zero, out text));
            Assert.Equal("Warning: deeper than 10", text);
            Assert.Equal(ResourceStatusCode.Error, State(101, TimeSpan.Zero, out text));
            Assert.Equal("Error: deeper than 100", text);
            // Age is judged after depth: an old first message raises a depth warning to an error,
            // and a depth error is not lowered by an age warning.
            Assert.Equal(ResourceStatusCode.Error, State(11, TimeSpan.FromHours(2), out text));
            // The age error's text replaces the depth warning's, so the message starts with the
            // age format.
            Assert.StartsWith("Error: older than", text);
            Assert.Equal(ResourceStatusCode.Error, State(101, TimeSpan.FromMinutes(20), out text));
            // A null depth skips the depth check; 20 minutes alone passes the 10 minute warning
            // age but not the one hour error age.
            Assert.Equal(ResourceStatusCode.Warning, State(null, TimeSpan.FromMinutes(20), out text));
            // Without a TimeLimit the result is Undefined whatever the depth.
            Assert.Equal(ResourceStatusCode.Undefined, QueueEvaluationHelper.EvaluateMessages(null, DateTime.UtcNow, 1, out text, "", ""));
        }

        [Fact]
        public void MessageActionsReachTheQueueManagerAtItsConfiguredAddress()
        {
            using (var agent = new Agent())
            {
                // The message body travels base64 encoded inside data, which is itself a JSON
                // document nested as a string in the request body.
                var message = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("hello"));
                var body = new JObject { ["resourceName"] = "Q1", ["categoryName"] = "Local Queue", ["applicationName"] = "QM1", ["data"] = "{\"queueName\":\"Q1\",\"message\":\"" + message + "\",\"encoding\":\"UTF-8\"}" };
                // The failure comes back inside the body's Collection.Error; Call returns the body
                // whatever the HTTP status.
                var error = JObject.Parse(agent.Call("PostMessage", Key, "POST", body.ToString()).Body)["Collection"]["Error"];
                Assert.Equal("500", (string)error["Code"]);
                Assert.Contains("(MQRC_HOST_NOT_AVAILABLE)", (string)error["Message"]);
                // Port, channel and host match the settings file Agent wrote, which shows the
                // action dialed the configured queue manager.
                Assert.Contains($"port='{agent.QueueManagerPort}', channelName='DEV.APP.SVRCONN', hostName='127.0.0.1'", (string)error["Message"]);
            }
        }

        [Fact]
        public void MessageActionsAndQueueThresholdSavesAnswerOnlyWithTheApiKey()
        {
            using (var agent = new Agent())
            {
                // Snapshot taken before the refused calls, compared at the end to show that no
                // save reached the file.
                var settings = File.ReadAllText(agent.SettingsFile);
                var data = "{\"identifiers\":[\"414D51\"],\"encoding\":\"UTF-8\"}";
                var body = new JObject { ["resourceName"] = "Q1", ["categoryName"] = "Local Queue", ["applicationName"] = "QM1", ["data"] = data };
                // Each action route is called without the header and must answer 401.
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("DeleteMessages", null, "POST", body.ToString()).Status);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("PostMessage", null, "POST", body.ToString()).Status);
                // DownloadMessages takes its arguments from the query string, so the data document
                // is URL-escaped into the identifier parameter.
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("DownloadMessages?resourceName=Q1&categoryName=Local%20Queue&applicationName=QM1&identifier=" + Uri.EscapeDataString(data), null).Status);
                // Data is swapped for a threshold document so that SaveSpecificQueue receives
                // input it could otherwise save.
                body["data"] = "{\"WarningLimit\":5,\"ErrorLimit\":50}";
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("SaveSpecificQueue", null, "POST", body.ToString()).Status);
                Assert.Equal(settings, File.ReadAllText(agent.SettingsFile));
            }
        }

        [Fact]
        public void DownloadedMessagesAreConvertedToTheRequestedEncoding()
        {
            // "Grüße" holds non-ASCII letters, so its UTF-8 bytes differ from its ISO-8859-1 bytes
            // and a conversion is visible.
            var message = System.Text.Encoding.UTF8.GetBytes("Grüße");

            Assert.Equal(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes("Grüße"), message.ConvertEncodeTo("ISO-8859-1"));
            // Converting to the encoding the bytes already use gives back equal bytes.
            Assert.Equal(message, message.ConvertEncodeTo("UTF-8"));
        }

        [Fact]
        public void ActionsAnswerWithATemplateForTheirData()
        {
            using (var agent = new Agent())
            {
                // Details is a GET with query arguments and Purge a POST with a JSON body; each
                // raw body goes to ActionTemplate.NamesItsData.
                ActionTemplate.NamesItsData(agent.Call("Details?resourceName=QM1&categoryName=Queue%20Manager&applicationName=QM1", Key).Body);
                ActionTemplate.NamesItsData(agent.Call("Purge", Key, "POST", "{\"resourceName\":\"Q1\",\"categoryName\":\"Local Queue\",\"applicationName\":\"QM1\"}").Body);
            }
        }

        [Fact]
        public void SavedQueueThresholdsGoToTheSettingsFile()
        {
            using (var agent = new Agent())
            {
                // Thresholds for a queue that is not yet in the settings file; time spans are sent
                // as hh:mm:ss strings and EvaluationType as a number.
                var data = "{\"Description\":\"orders\",\"WarningTimeSpan\":\"00:05:00\",\"ErrorTimeSpan\":\"00:30:00\",\"WarningLimit\":5,\"ErrorLimit\":50,\"EvaluationType\":1}";
                var body = new JObject { ["resourceName"] = "ORDERS", ["categoryName"] = "Local Queue", ["applicationName"] = "QM1", ["data"] = data };
                // StatusOk in the first item of the answer reports whether the save succeeded.
                Assert.True((bool)JObject.Parse(agent.Call("SaveSpecificQueue", Key, "POST", body.ToString()).Body)["Collection"]["Items"][0]["Data"]["StatusOk"]);

                // The saved queue goes into SpecificQueues under the only queue manager in the
                // file Agent wrote.
                var queue = JObject.Parse(File.ReadAllText(agent.SettingsFile))["QueueManagers"][0]["SpecificQueues"][0];
                Assert.Equal("ORDERS", (string)queue["Name"]);
                Assert.Equal(50, (int)queue["ErrorLimit"]);
                // The time span is written back in the same hh:mm:ss form in which it arrived.
                Assert.Equal("00:05:00", (string)queue["WarningTimeSpan"]);
            }
        }

        /// <summary>
        /// The 108 host in its own AppDomain, with its app.config and settings file written here.
        /// </summary>
        private sealed class Agent : IDisposable
        {
            /// <summary>
            /// Proxy to the HostRunner created in the other domain; calls made on it run there.
            /// </summary>
            private readonly HostRunner _runner;
            /// <summary>
            /// Base address of the host's endpoint, ending in a slash so that Call can append
            /// routes directly.
            /// </summary>
            private readonly string _url;

            public Agent()
            {
                // Two separate free ports: one for the host's HTTP endpoint, and one that the
                // settings file names as the queue manager port.
                _url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                QueueManagerPort = TestPorts.FreePort();
                var folder = ClassicDomain.NewFolder();
                SettingsFile = Path.Combine(folder, "settings.json");
                File.WriteAllText(SettingsFile, "{\"Environment\":\"Test\",\"Version\":\"1.6\",\"QueueManagers\":[{\"Name\":\"QM1\",\"Server\":\"127.0.0.1\",\"Manager\":\"QM1\"," +
                    $"\"Port\":{QueueManagerPort},\"Channel\":\"DEV.APP.SVRCONN\",\"PollTimeout\":5,\"WarningLimit\":10,\"ErrorLimit\":100,\"WarningTimeSpan\":\"00:10:00\",\"ErrorTimeSpan\":\"01:00:00\"}}]}}");
                // The serviceModel section binds the IBM MQ ServiceApi to _url over
                // webHttpBinding, so the host listens where Call sends.
                _runner = ClassicDomain.Create<HostRunner>(folder, SettingsFile,
                    $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.IBMMQ.ServiceApi\"><endpoint address=\"{_url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.IBMMQ.Contracts.IIBMMQContract\"/></service></services></system.serviceModel>");
                // Init runs in the other domain, so the host reads the app.config and settings
                // file written above.
                _runner.Start();
            }

            public string SettingsFile { get; }

            public int QueueManagerPort { get; }

            /// <summary>
            /// Turns a WebException that carries a response, such as a 401 or 500, into a normal
            /// result; one without a response, such as a refused connection, propagates.
            /// </summary>
            public (HttpStatusCode Status, string Body) Call(string path, string apiKey, string method = "GET", string body = null)
            {
                var request = WebRequest.CreateHttp(_url + path);
                request.Method = method;
                // A null key leaves the header out entirely, which the refusal checks rely on.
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
            /// Stops the host in its domain through the proxy.
            /// </summary>
            public void Dispose() => _runner.Stop();
        }

        /// <summary>
        /// Deriving from MarshalByRefObject makes ClassicDomain.Create return a proxy, so the host
        /// is created and runs inside the new domain with that domain's app.config.
        /// </summary>
        public class HostRunner : MarshalByRefObject
        {
            private IBMMQHost _host;

            public void Start()
            {
                _host = new IBMMQHost();
                _host.Init();
            }

            /// <summary>
            /// Expects Start to have run first; Agent calls Start in its constructor.
            /// </summary>
            public void Stop() => _host.Stop();
        }
    }
}
