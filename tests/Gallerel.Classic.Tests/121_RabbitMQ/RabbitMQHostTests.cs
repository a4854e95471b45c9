/*
 * Checks the RabbitMQ host against a local broker's management API. Each test runs its own host
 * through Agent on a fresh port, with a settings file holding one broker. The test itself creates
 * queues and publishes messages through the same management API, waits in Settle until the broker
 * counts them, and deletes them in Dispose. Exclude filters built from a per-test prefix keep
 * every other queue on the broker out of what the host reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gallerel.Classic.Tests.Service;
using Gallerel.MonitoringAgent.RabbitMQHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.RabbitMQ
{
    /// <summary>
    /// Each test starts the RabbitMQ service host (077) on its own port against the broker at
    /// 127.0.0.1:15672 (guest/guest, as .ci/run starts it), over queues named rabbitmq-... that it
    /// declares, fills and deletes.
    /// </summary>
    public class RabbitMQHostTests : IDisposable
    {
        /// <summary>
        /// Sent as X-ApiKey on every call that is expected to succeed.
        /// </summary>
        private const string Key = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Serves both as the test's own management base and as the broker's APIUri in the
        /// settings, so the host and the test see the same broker.
        /// </summary>
        private const string Api = "http://127.0.0.1:15672/api/";

        // Only this test's queues are monitored: every other queue on the broker is excluded.
        private readonly string _prefix = "rabbitmq-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "-";
        /// <summary>
        /// Queue name mapped to the message count Settle waits for, and the list Dispose deletes.
        /// Add throws if a test declares the same name twice.
        /// </summary>
        private readonly Dictionary<string, int> _queues = new Dictionary<string, int>();

        /// <summary>
        /// The first filter's negative lookahead excludes every queue whose name does not start
        /// with this test's prefix. The prefix holds only letters, hex digits and dashes, so it
        /// needs no regex escaping. The second filter drops names ending in -skip. The broker
        /// defaults are 2 messages for a warning and 4 for an error.
        /// </summary>
        private string Broker(string password = "guest", string specificQueues = "[]") =>
            "{\"Name\":\"Local\",\"Enabled\":true,\"APIUri\":\"" + Api + "\",\"Username\":\"guest\",\"Password\":\"" + password + "\",\"Timeout\":10," +
            "\"QueueQuota\":{\"EvaluationType\":1,\"WarningLimit\":2,\"ErrorLimit\":4,\"WarningTimeSpan\":\"01:00:00\",\"ErrorTimeSpan\":\"1.00:00:00\"}," +
            "\"FreeDisk\":{\"EvaluationType\":1,\"WarningLimit\":0,\"ErrorLimit\":0},\"FreeMemory\":{\"EvaluationType\":2,\"WarningQuota\":0,\"ErrorQuota\":0}," +
            "\"SpecificQueues\":" + specificQueues + ",\"ExcludeFilters\":[{\"Enabled\":true,\"Filter\":\"^(?!" + _prefix + ")\"},{\"Enabled\":true,\"Filter\":\"-skip$\"}]}";

        [Fact]
        public void BaseRoutesAnswerOnlyWithTheApiKey()
        {
            using (var agent = new Agent(Broker()))
            {
                Assert.Equal("true", agent.Call("IsAlive", null).Body);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Source", null).Status);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Information", Guid.NewGuid().ToString()).Status);
                Assert.Equal(HttpStatusCode.OK, agent.Call("Information", Key).Status);

                // Init wrote the settings back with the password protected; /setenvironment= keeps it.
                agent.SetEnvironment("Prod");
                var settings = JObject.Parse(File.ReadAllText(agent.SettingsFile));
                Assert.Equal("Prod", (string)settings["Environment"]);
                Assert.NotNull(settings["Brokers"][0]["Password"]["Protected"]);
            }
        }

        [Fact]
        public void QueuesShowInSourceWithStatesFromTheirThresholds()
        {
            // Excluded queues are declared and counted too: five-skip must still reach Settle's
            // counts.
            Declare("empty");
            Declare("three", 3);
            Declare("five", 5);
            Declare("old", 1, DateTime.UtcNow.AddDays(-2));
            Declare("full", 9, null, 10);
            Declare("five-skip", 5);
            // full is rated by percent, with 50 for a warning and 80 for an error. gone is
            // configured but never declared, so it shows up with status 3.
            var percent = "[{\"VirtualHostName\":\"/\",\"Name\":\"" + _prefix + "full\",\"EvaluationType\":2,\"WarningQuota\":50,\"ErrorQuota\":80,\"WarningTimeSpan\":\"01:00:00\",\"ErrorTimeSpan\":\"1.00:00:00\"}," +
                "{\"VirtualHostName\":\"/\",\"Name\":\"" + _prefix + "gone\",\"EvaluationType\":1,\"WarningTimeSpan\":\"01:00:00\",\"ErrorTimeSpan\":\"1.00:00:00\"}]";
            // Counts are settled before the host starts, so its first Source already sees them.
            Settle();

            using (var agent = new Agent(Broker(specificQueues: percent)))
            {
                var source = JObject.Parse(agent.Call("Source", Key).Body);
                // Names are keyed without the prefix, e.g. the prefix followed by "three" becomes
                // three.
                var queues = source["Resources"].Where(r => (int)r["CategoryId"] == 3).ToDictionary(r => ((string)r["Name"]).Substring(_prefix.Length), r => ((int)r["StatusCode"], (string)r["LogText"]));

                // five-skip is missing because of the -skip$ filter. gone is present only because
                // SpecificQueues names it.
                Assert.Equal(new[] { "empty", "five", "full", "gone", "old", "three" }, queues.Keys.OrderBy(k => k));
                Assert.Equal(0, queues["empty"].Item1);
                Assert.Equal((1, "Warning, the number of messages on the queue exceeds the threshold of 2"), queues["three"]);
                Assert.Equal((2, "Error, the number of messages on the queue exceeds the threshold of 4"), queues["five"]);
                Assert.Equal(2, queues["old"].Item1);
                Assert.EndsWith("is older than the threshold of 1 day", queues["old"].Item2);
                // 9 messages of a max length of 10 is 90%, above the error quota of 80.
                Assert.Equal((2, "Error, the queue is 90% full, above the threshold of 80% of its max length 10"), queues["full"]);
                Assert.Equal(3, queues["gone"].Item1);

                var broker = source["Resources"].Single(r => (int)r["CategoryId"] == 2);
                Assert.Equal(("Local", 0), ((string)broker["Name"], (int)broker["StatusCode"]));
                var node = (string)source["Resources"].First(r => (int)r["CategoryId"] == 1)["Name"];
                // Resources that share the node's name are expected at status 0 in categories 4
                // and 5.
                Assert.Equal(new[] { 4, 5 }, source["Resources"].Where(r => (string)r["Name"] == node && (int)r["StatusCode"] == 0).Select(r => (int)r["CategoryId"]).Where(c => c > 3).OrderBy(c => c));
            }
        }

        [Fact]
        public void AWrongManagementPasswordMakesTheBrokerUnavailable()
        {
            using (var agent = new Agent(Broker("wrong")))
            {
                var resources = JObject.Parse(agent.Call("Source", Key).Body)["Resources"];

                // With the management API answering 401, only the broker resource is reported, at
                // status 3.
                var broker = Assert.Single(resources);
                Assert.Equal(3, (int)broker["StatusCode"]);
                Assert.StartsWith("Failed to evaluate the RabbitMQ broker 'Local' at '" + Api + "': The management API answered 401", (string)broker["LogText"]);
            }
        }

        [Fact]
        public void SavedQueueThresholdsRateTheQueueAndAreShownByEdit()
        {
            Declare("three", 3);
            Settle();
            using (var agent = new Agent(Broker()))
            {
                // An error limit of 2 against a queue holding three messages gives status 2, with
                // the saved description shown.
                var thresholds = "{\"description\":\"orders\",\"evaluationType\":1,\"warningLimit\":0,\"errorLimit\":2,\"warningTimeSpan\":\"02:00:00\",\"errorTimeSpan\":\"1.00:00:00\"}";
                var body = new JObject { ["resourceName"] = _prefix + "three", ["categoryName"] = "Queue", ["applicationName"] = "Local", ["data"] = thresholds };
                // data is a JSON string nested inside the JSON body.
                Assert.True((bool)JObject.Parse(agent.Call("SaveQueueThresholds", Key, "POST", body.ToString()).Body)["Collection"]["Items"][0]["Data"]["StatusOk"]);

                var queue = JObject.Parse(agent.Call("Source", Key).Body)["Resources"].Single(r => (string)r["Name"] == _prefix + "three");
                Assert.Equal((2, "orders"), ((int)queue["StatusCode"], (string)queue["Description"]));

                var edit = JObject.Parse(agent.Call($"Edit?resourceName={_prefix}three&categoryName=Queue&applicationName=Local", Key).Body)["Collection"];
                // Once the queue has its own thresholds, useBrokerDefaults is false and Edit
                // returns the saved values. The template must carry an errorLimit field.
                Assert.Equal((false, 2, "02:00:00"), ((bool)edit["Items"][0]["Data"]["useBrokerDefaults"], (int)edit["Items"][0]["Data"]["errorLimit"], (string)edit["Items"][0]["Data"]["warningTimeSpan"]));
                Assert.Contains("name=\"errorLimit\"", (string)edit["Template"]["data"][0]);
            }
        }

        /// <summary>
        /// Declares the queue and publishes count messages, stamped with timestamp when given.
        /// </summary>
        private void Declare(string name, int count = 0, DateTime? timestamp = null, int? maxLength = null)
        {
            // The name is recorded before the PUT, so Settle and Dispose include it.
            var queue = _prefix + name;
            _queues.Add(queue, count);
            var arguments = maxLength.HasValue ? new JObject { ["x-max-length"] = maxLength.Value } : new JObject();
            // %2F is the default virtual host "/". The queue is non-durable, and x-max-length is
            // set only when maxLength is given.
            Management("PUT", "queues/%2F/" + queue, new JObject { ["durable"] = false, ["auto_delete"] = false, ["arguments"] = arguments });

            var properties = timestamp.HasValue ? new JObject { ["timestamp"] = new DateTimeOffset(timestamp.Value).ToUnixTimeSeconds() } : new JObject();
            for (var i = 0; i < count; i++)
            {
                // Publishing to the default exchange with the queue's name as routing key puts
                // each message on that queue. The timestamp is in Unix seconds.
                Management("POST", "exchanges/%2F/amq.default/publish", new JObject { ["properties"] = properties, ["routing_key"] = queue, ["payload"] = "m" + i, ["payload_encoding"] = "string" });
            }
        }

        /// <summary>
        /// Waits until the management API counts the published messages: queue statistics reach it
        /// every few seconds.
        /// </summary>
        private void Settle()
        {
            // Up to 61 reads with 500 ms between them, about 30 seconds, before the assert fails.
            // messages is read as nullable because a queue's count may be missing from a reply.
            for (var tries = 0; ; tries++)
            {
                var counted = JArray.Parse(Management("GET", "queues/%2F?columns=name,messages")).ToDictionary(q => (string)q["name"], q => (int?)q["messages"]);
                if (_queues.All(q => counted.TryGetValue(q.Key, out var messages) && messages == q.Value))
                    return;
                Assert.True(tries < 60, "The broker did not count the published messages");
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// No catch, so any error status from the management API throws and fails the test.
        /// </summary>
        private static string Management(string method, string path, JObject body = null)
        {
            var request = WebRequest.CreateHttp(Api + path);
            request.Method = method;
            // A new connection each call: Mono reuses an idle one the management API may have closed ("Error writing headers").
            request.KeepAlive = false;
            request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("guest:guest")));
            if (body != null)
            {
                request.ContentType = "application/json";
                using (var writer = new StreamWriter(request.GetRequestStream()))
                    writer.Write(body.ToString());
            }

            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so this deletes only the queues that test
        /// declared.
        /// </summary>
        public void Dispose()
        {
            foreach (var queue in _queues.Keys)
            {
                Management("DELETE", "queues/%2F/" + queue);
            }
        }

        /// <summary>
        /// The 077 host in its own AppDomain, with the host kit (app.config, settings file) written
        /// for the test.
        /// </summary>
        private sealed class Agent : IDisposable
        {
            private readonly HostRunner _runner;
            private readonly string _url;

            /// <summary>
            /// Each Agent writes its own folder and settings file, and serves its endpoint on a
            /// newly picked port.
            /// </summary>
            public Agent(string broker)
            {
                _url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                var folder = ClassicDomain.NewFolder();
                var settingsFile = SettingsFile = Path.Combine(folder, "settings.json");
                File.WriteAllText(settingsFile, "{\"Environment\":\"Test\",\"Version\":\"1.7\",\"CultureInfo\":\"en-US\",\"Brokers\":[" + broker + "]}");
                _runner = ClassicDomain.Create<HostRunner>(folder, settingsFile,
                    $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.RabbitMQ.ServiceApi\"><endpoint address=\"{_url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.RabbitMQ.Contracts.IRabbitMQContract\"/></service></services></system.serviceModel>");
                // Start runs the host's Init, and the test's calls are made only after it returns.
                _runner.Start();
            }

            public string SettingsFile { get; }

            public void SetEnvironment(string environment) => _runner.SetEnvironment(environment);

            /// <summary>
            /// Unlike the Non-Events fixture's Call, a failure with no response is not caught, so
            /// it throws from here.
            /// </summary>
            public (HttpStatusCode Status, string Body) Call(string path, string apiKey, string method = "GET", string body = null)
            {
                var request = WebRequest.CreateHttp(_url + path);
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

            public void Dispose() => _runner.Stop();
        }

        /// <summary>
        /// MarshalByRefObject, so the test's domain drives the host in the other domain through a
        /// proxy.
        /// </summary>
        public class HostRunner : MarshalByRefObject
        {
            private RabbitMQHost _host;

            public void Start()
            {
                _host = new RabbitMQHost();
                _host.Init();
            }

            /// <summary>
            /// Called on the RabbitMQHost type inside the host's domain, which rewrites the
            /// settings file that the test then reads back.
            /// </summary>
            public void SetEnvironment(string environment) => RabbitMQHost.SetEnvironment(environment);

            public void Stop() => _host.Stop();
        }
    }
}
