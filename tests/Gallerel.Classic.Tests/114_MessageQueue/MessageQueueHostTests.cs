using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Gallerel.Classic.Tests.Service;
using Gallerel.MonitoringAgent.MessageQueueHost;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.MessageQueue
{
    /// <summary>
    /// Each test starts the Message Queue service host (052) on its own port against the ActiveMQ
    /// broker that .ci/run starts (activemq:tcp://127.0.0.1:61616; GALLEREL_ACTIVEMQ names another),
    /// over queues named i49.... that it fills and drains.
    /// </summary>
    public class MessageQueueHostTests : IDisposable
    {
        private const string Key = "00000000-0000-0000-0000-000000000000";
        private static readonly string Broker = Environment.GetEnvironmentVariable("GALLEREL_ACTIVEMQ") ?? "activemq:tcp://127.0.0.1:61616";
        private readonly string _prefix = "i49." + Guid.NewGuid().ToString("N").Substring(0, 8) + ".";

        private string Settings() =>
            "{\"Environment\":\"Test\",\"Version\":\"3.1\",\"PollingInterval\":60,\"MSMQs\":[],\"ServiceBuses\":[],\"AnypointMQs\":[],\"ActiveMQs\":[{\"Name\":\"Local\",\"Enabled\":true,\"ConnectionString\":\"" + Broker + "\"," +
            "\"EvaluationType\":1,\"WarningLimit\":2,\"ErrorLimit\":4,\"WarningTimeSpan\":\"1.00:00:00\",\"ErrorTimeSpan\":\"2.00:00:00\",\"SpecificQueues\":[],\"ExcludedQueues\":[]," +
            "\"ExcludeFilters\":[{\"Filter\":\"^(?!" + _prefix.Replace(".", "\\\\.") + ")\"}]}]}";

        [Fact]
        public void QueuesShowInSourceWithTheirDepthStatesBehindTheApiKey()
        {
            Fill("three", 3);
            Fill("five", 5);
            Fill("one", 1);
            using (var agent = new Agent(Settings()))
            {
                Assert.Equal("true", agent.Call("IsAlive", null).Body);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Source", null).Status);

                var source = JObject.Parse(agent.Call("Source", Key).Body);
                var states = source["Resources"].Where(r => (int)r["CategoryId"] == 2).ToDictionary(r => (string)r["Name"], r => (int)r["StatusCode"]);
                Assert.Equal(3, states.Count);
                Assert.Equal(0, states[_prefix + "one"]);
                Assert.Equal(1, states[_prefix + "three"]);
                Assert.Equal(2, states[_prefix + "five"]);
            }
        }

        [Fact]
        public void PostedMessageIsListedAndDeleted()
        {
            Fill("posts", 0);
            using (var agent = new Agent(Settings()))
            {
                var queue = _prefix + "posts";
                var post = agent.Call("PostMessage", Key, Body(queue, "{\\\"queueName\\\":\\\"" + queue + "\\\",\\\"message\\\":\\\"hello 49\\\"}"));
                Assert.True((bool)JObject.Parse(post.Body)["Collection"]["Items"][0]["Data"]["StatusOk"]);

                var list = JObject.Parse(agent.Call($"ListMessages?resourceName={queue}&categoryName=ActiveMQ%20Queue&applicationName=Local&tab=&page=1&numberOfItems=10&reload=false&startPeekFrom=0", Key).Body);
                var message = list["Collection"]["Items"][0]["Data"]["Messages"].Single();
                Assert.Equal("hello 49", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)message["Body"])));

                var delete = agent.Call("DeleteMessages", Key, Body(queue, "[\\\"" + (string)message["MessageId"] + "\\\"]").Replace("}", ",\"tab\":\"\"}"));
                Assert.Contains("Deleted '1' messages", delete.Body);
            }
        }

        private static string Body(string queue, string data) =>
            "{\"resourceName\":\"" + queue + "\",\"categoryName\":\"ActiveMQ Queue\",\"applicationName\":\"Local\",\"data\":\"" + data + "\"}";

        private IConnection Connect()
        {
            var connection = new ConnectionFactory(new Uri(Broker)).CreateConnection();
            connection.Start();
            return connection;
        }

        private void Fill(string name, int count)
        {
            using (var connection = Connect())
            using (var session = connection.CreateSession())
            {
                var queue = session.GetQueue(_prefix + name);
                // A consumer makes the broker announce the queue even while it is empty.
                session.CreateConsumerAsync(queue, "JMSMessageID = 'none'").GetAwaiter().GetResult().Close();
                using (var producer = session.CreateProducer(queue))
                {
                    for (var i = 0; i < count; i++)
                        producer.Send(queue, session.CreateTextMessage("message " + i));
                }
            }
        }

        public void Dispose()
        {
            using (var connection = Connect())
            using (var session = connection.CreateSession())
            {
                foreach (var name in new[] { "one", "three", "five", "posts" })
                {
                    using (var consumer = session.CreateConsumer(session.GetQueue(_prefix + name)))
                    {
                        while (consumer.Receive(TimeSpan.FromMilliseconds(300)) != null)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The 052 host in its own AppDomain, with app.config and the settings file written for the test.
        /// </summary>
        private sealed class Agent : IDisposable
        {
            private readonly HostRunner _runner;
            private readonly string _url;

            public Agent(string settings)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                _url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
                listener.Stop();
                var folder = ClassicDomain.NewFolder();
                var settingsFile = Path.Combine(folder, "settings.json");
                File.WriteAllText(settingsFile, settings);
                _runner = ClassicDomain.Create<HostRunner>(folder, settingsFile,
                    $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.MessageQueue.ServiceApi\"><endpoint address=\"{_url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.MessageQueue.Base.Contracts.IMessageQueueContract\"/></service></services></system.serviceModel>");
                _runner.Start();
            }

            public (HttpStatusCode Status, string Body) Call(string path, string apiKey, string body = null)
            {
                var request = WebRequest.CreateHttp(_url + path);
                request.Timeout = 90000;
                if (apiKey != null)
                    request.Headers.Add("X-ApiKey", apiKey);
                if (body != null)
                {
                    request.Method = "POST";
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

        public class HostRunner : MarshalByRefObject
        {
            private MessageQueueHost _host;

            public void Start()
            {
                _host = new MessageQueueHost();
                _host.Init();
            }

            public void Stop() => _host.Stop();
        }
    }
}
