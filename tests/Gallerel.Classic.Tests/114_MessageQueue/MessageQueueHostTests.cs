/*
 * Runs the message queue service host in a separate AppDomain against a live ActiveMQ broker and
 * drives its HTTP routes with plain web requests. Each test instance takes a random queue-name
 * prefix, and the settings exclude any queue not starting with it, so tests that share a broker
 * see only their own queues. Fill creates and loads queues before an Agent starts. The Agent
 * writes the settings file and WCF config and then starts the host. The class's Dispose empties
 * the queues after each test. A second class checks the Service Bus option comparers and a private
 * settings helper reached by reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Gallerel.Classic.Tests.LogFileParser;
using Gallerel.Classic.Tests.Service;
using Gallerel.MonitoringAgent.MessageQueueHost;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.MessageQueue
{
    /// <summary>
    /// Each test starts the Message Queue service host (052) on its own port against the ActiveMQ
    /// broker that .ci/run starts (activemq:tcp://127.0.0.1:61616; GALLEREL_ACTIVEMQ names another),
    /// over queues named messagequeue.... that it fills and drains.
    /// </summary>
    public class MessageQueueHostTests : IDisposable
    {
        /// <summary>
        /// Value sent as the X-ApiKey header to every guarded route; calls made with a null key
        /// send no header, and Source then answers Unauthorized.
        /// </summary>
        private const string Key = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Read once and shared by the settings JSON and by Connect, so the host and the test
        /// fixtures reach the same broker.
        /// </summary>
        private static readonly string Broker = Environment.GetEnvironmentVariable("GALLEREL_ACTIVEMQ") ?? "activemq:tcp://127.0.0.1:61616";
        /// <summary>
        /// xUnit builds a new instance for each Fact, so each test gets its own eight hex
        /// characters, for example messagequeue.1a2b3c4d., which keeps its queues apart from those
        /// of other tests and runs.
        /// </summary>
        private readonly string _prefix = "messagequeue." + Guid.NewGuid().ToString("N").Substring(0, 8) + ".";

        /// <summary>
        /// The exclude filter is a negative lookahead regex that drops any queue whose name does
        /// not start with the prefix. Replace turns each dot into two backslashes and a dot inside
        /// the JSON text, which JSON decodes to \. in the regex, so the dots match literally.
        /// WarningLimit 2 and ErrorLimit 4 are what the first test's depths are measured against.
        /// </summary>
        private string Settings() =>
            "{\"Environment\":\"Test\",\"Version\":\"3.1\",\"PollingInterval\":60,\"MSMQs\":[],\"ServiceBuses\":[],\"AnypointMQs\":[],\"ActiveMQs\":[{\"Name\":\"Local\",\"Enabled\":true,\"ConnectionString\":\"" + Broker + "\"," +
            "\"EvaluationType\":1,\"WarningLimit\":2,\"ErrorLimit\":4,\"WarningTimeSpan\":\"1.00:00:00\",\"ErrorTimeSpan\":\"2.00:00:00\",\"SpecificQueues\":[],\"ExcludedQueues\":[]," +
            "\"ExcludeFilters\":[{\"Filter\":\"^(?!" + _prefix.Replace(".", "\\\\.") + ")\"}]}]}";

        [Fact]
        public void QueuesShowInSourceWithTheirDepthStatesBehindTheApiKey()
        {
            // The queues are filled before the Agent starts. With limits 2 and 4, the depths 1, 3
            // and 5 are expected to give the states 0, 1 and 2 that the asserts check.
            Fill("three", 3);
            Fill("five", 5);
            Fill("one", 1);
            using (var agent = new Agent(Settings()))
            {
                // IsAlive must answer without any key, while Source must refuse a call that has
                // none.
                Assert.Equal("true", agent.Call("IsAlive", null).Body);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Source", null).Status);

                var source = JObject.Parse(agent.Source());
                // Only resources with CategoryId 2 are kept. ToDictionary throws on a duplicate
                // name. A count of exactly 3 shows that the prefix filter kept every other queue
                // on the broker out.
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
            // A count of zero sends nothing but still makes the queue known to the broker, so the
            // host can post to it and list it.
            Fill("posts", 0);
            using (var agent = new Agent(Settings()))
            {
                var queue = _prefix + "posts";
                // The data field is itself a JSON document written as an escaped string inside the
                // outer request. The first item of the answer must report StatusOk as true.
                var post = agent.Call("PostMessage", Key, Body(queue, "{\\\"queueName\\\":\\\"" + queue + "\\\",\\\"message\\\":\\\"hello 49\\\"}"));
                Assert.True((bool)JObject.Parse(post.Body)["Collection"]["Items"][0]["Data"]["StatusOk"]);

                // Peeking starts at 0 with room for 10 messages. Single then asserts that the
                // posted message is the only one in the queue.
                var list = JObject.Parse(agent.Call($"ListMessages?resourceName={queue}&categoryName=ActiveMQ%20Queue&applicationName=Local&tab=&page=1&numberOfItems=10&reload=false&startPeekFrom=0", Key).Body);
                var message = list["Collection"]["Items"][0]["Data"]["Messages"].Single();
                // The listed body comes back as base64 of the UTF-8 text, so it is decoded before
                // it is compared.
                Assert.Equal("hello 49", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)message["Body"])));

                // The data is a JSON array of the listed message ids, sent as a string. Replace
                // adds an empty tab field by rewriting the closing brace; this works because Body
                // ends with its only brace and the ids here carry none.
                var delete = agent.Call("DeleteMessages", Key, Body(queue, "[\\\"" + (string)message["MessageId"] + "\\\"]").Replace("}", ",\"tab\":\"\"}"));
                Assert.Contains("Deleted '1' messages", delete.Body);
            }
        }

        [Fact]
        public void ActiveMQActionsAnswerWithATemplateForTheirData()
        {
            // One message gives ListMessages something to render in its template.
            Fill("view", 1);
            using (var agent = new Agent(Settings()))
            {
                var queue = _prefix + "view";
                ActionTemplate.NamesItsData(agent.Call($"ListMessages?resourceName={queue}&categoryName=ActiveMQ%20Queue&applicationName=Local&tab=&page=1&numberOfItems=10&reload=false&startPeekFrom=0", Key).Body);
                ActionTemplate.NamesItsData(agent.Call($"Edit?resourceName={queue}&categoryName=ActiveMQ%20Queue&applicationName=Local", Key).Body);
            }
        }

        /// <summary>
        /// MSMQ (Windows only), Service Bus (its management API answered here by a loopback listener;
        /// the namespace's SAS connection string is malformed) and Anypoint MQ (disabled: its API is
        /// on the internet) are joined up to their clients and answer with the code's error states.
        /// </summary>
        [Fact]
        public void JoinedUpQueuesAnswerWithTheirErrorStates()
        {
            // ManagementApi starts first so that its Url can be written as both the management
            // endpoint and the authority host. The client id reuses the tenant constant. All
            // single quotes become double quotes once the whole settings string is built.
            using (var azure = new ManagementApi())
            using (var agent = new Agent(("{'Environment':'Test','Version':'3.1','PollingInterval':60,'ActiveMQs':[],'AnypointMQs':[{'Name':'Anypoint','Enabled':false," + Limits + ",'SpecificQueues':[],'ExcludeFilters':[]}]," +
                "'MSMQs':[{'Name':'Msmq','Enabled':true,'ConnectionString':'127.0.0.1','ListPrivateQueues':true," + Limits + ",'SpecificQueues':[],'ExcludedQueues':[],'ExcludeFilters':[]}]," +
                "'ServiceBuses':[{'Name':'Bus','Enabled':true,'EnabledQueueMonitoring':true,'TenantId':'" + ManagementApi.Tenant + "','SubscriptionId':'" + ManagementApi.Subscription + "','ClientId':'" + ManagementApi.Tenant + "','ClientSecret':'secret'," +
                "'ManagementEndpoint':'" + azure.Url + "','AuthorityHost':'" + azure.Url + "','UseSASKeys':true,'SASKeys':[{'NamespaceName':'ns1','ConnectionString':'no connection string'}],'ResourceGroups':[{'Name':'rg1','Enabled':true}]," +
                "'SpecificQueues':[],'SpecificTopics':[],'QueueExcludeFilter':[],'TopicExcludeFilter':[]," + Limits + "}]}").Replace('\'', '"')))
            {
                // An empty data string posted to the MSMQ source must come back with a conversion
                // error that names the data argument.
                Assert.Contains("Failed to convert argument 'data'", agent.Call("PostMessage", Key, "{\"resourceName\":\"q\",\"categoryName\":\"MSMQ Private Queue\",\"applicationName\":\"Msmq\",\"data\":\"\"}").Body);
                ActionTemplate.NamesItsData(agent.Call("Edit?resourceName=q&categoryName=AnypointMQ%20Queue&applicationName=Anypoint", Key).Body);

                // Resources are keyed by name, so two resources with the same name would fail the
                // test here.
                var resources = JObject.Parse(agent.Source())["Resources"].ToDictionary(r => (string)r["Name"]);
                Assert.Equal(2, (int)resources["MSMQ Service"]["StatusCode"]);
                Assert.Equal(2, (int)resources["ns1"]["StatusCode"]);
                // The ns1 namespace reports the connection failure of the Bus configuration, not
                // of the namespace itself.
                Assert.Equal("Can't connect to the Azure Service Bus for configuration: 'Bus'", (string)resources["ns1"]["LogText"]);

                // The application name is Sub49/rg1/ns1 with the slashes escaped as %2F. The
                // malformed SAS connection string is expected to make the list fail with status
                // 500 and the parse message.
                var list = agent.Call("ListMessages?resourceName=q1&categoryName=Service%20Bus%20Queue&applicationName=Sub49%2Frg1%2Fns1&tab=&page=1&numberOfItems=10&reload=false&startPeekFrom=0", Key);
                Assert.Equal(HttpStatusCode.InternalServerError, list.Status);
                Assert.Contains("The connection string could not be parsed", list.Body);

                // Details are checked at each level that ManagementApi describes: the namespace,
                // the resource group and the subscription.
                ActionTemplate.NamesItsData(agent.Call("Details?resourceName=ns1&categoryName=Service%20Bus&applicationName=Sub49%2Frg1%2Fns1", Key).Body);
                ActionTemplate.NamesItsData(agent.Call("Details?resourceName=rg1&categoryName=Resource%20Group&applicationName=Sub49", Key).Body);
                ActionTemplate.NamesItsData(agent.Call("Details?resourceName=Sub49&categoryName=Azure%20Subscription&applicationName=Sub49", Key).Body);
            }
        }

        /// <summary>
        /// Shared by the MSMQ, Service Bus and Anypoint entries of the joined-up test. It stays in
        /// single quotes because the whole settings string is converted afterwards.
        /// </summary>
        private const string Limits = "'EvaluationType':1,'WarningLimit':2,'ErrorLimit':4,'WarningTimeSpan':'01:00:00','ErrorTimeSpan':'02:00:00'";

        /// <summary>
        /// Inserts data as a JSON string value without escaping it, so callers must pass data that
        /// is already escaped for that position.
        /// </summary>
        private static string Body(string queue, string data) =>
            "{\"resourceName\":\"" + queue + "\",\"categoryName\":\"ActiveMQ Queue\",\"applicationName\":\"Local\",\"data\":\"" + data + "\"}";

        /// <summary>
        /// Returns a started connection; each caller disposes it.
        /// </summary>
        private IConnection Connect()
        {
            var connection = new ConnectionFactory(new Uri(Broker)).CreateConnection();
            connection.Start();
            return connection;
        }

        /// <summary>
        /// Fills the queue named by the prefix and name with count text messages.
        /// </summary>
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
                    // Message i carries the text "message i", so a count of 3 sends message 0 to
                    // message 2 and a count of 0 sends nothing.
                    for (var i = 0; i < count; i++)
                        producer.Send(queue, session.CreateTextMessage("message " + i));
                }
            }
        }

        /// <summary>
        /// xUnit calls this after each test. For each queue it receives until no message arrives
        /// within 300 ms.
        /// </summary>
        public void Dispose()
        {
            using (var connection = Connect())
            using (var session = connection.CreateSession())
            {
                // This list must name every queue that Fill is given, or those queues keep their
                // messages for later runs.
                foreach (var name in new[] { "one", "three", "five", "posts", "view" })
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

            /// <summary>
            /// Takes a free loopback port and writes the settings into a fresh folder. It then
            /// creates HostRunner in a new domain with a WCF config that binds the service API to
            /// that port over webHttpBinding. Start runs inside that domain because HostRunner is
            /// reached through a proxy.
            /// </summary>
            public Agent(string settings)
            {
                _url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                var folder = ClassicDomain.NewFolder();
                var settingsFile = Path.Combine(folder, "settings.json");
                File.WriteAllText(settingsFile, settings);
                _runner = ClassicDomain.Create<HostRunner>(folder, settingsFile,
                    $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.MessageQueue.ServiceApi\"><endpoint address=\"{_url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.MessageQueue.Base.Contracts.IMessageQueueContract\"/></service></services></system.serviceModel>");
                _runner.Start();
            }

            /// <summary>
            /// Sends a GET when body is null and a JSON POST otherwise. A status other than success
            /// is read from the WebException's response so tests can assert it. A failure that has
            /// no response, such as a timeout, still throws. The 90 s timeout leaves room for the
            /// slow first Source.
            /// </summary>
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

            /// <summary>
            /// The first Source waits for the Service Bus worker's first run, 60 s after the start, for
            /// at most 60 s; when the two meet, the second call answers.
            /// </summary>
            public string Source()
            {
                var source = Call("Source", Key);
                // Any answer other than OK gets exactly one retry, and the retry's body is
                // returned whatever its status.
                return (source.Status == HttpStatusCode.OK ? source : Call("Source", Key)).Body;
            }

            public void Dispose() => _runner.Stop();
        }

        /// <summary>
        /// The Azure management API and its token endpoint for one subscription "Sub49" with
        /// resource group rg1 and Service Bus namespace ns1.
        /// </summary>
        private sealed class ManagementApi : IDisposable
        {
            public const string Tenant = "11111111-1111-1111-1111-111111111111";
            public const string Subscription = "22222222-2222-2222-2222-222222222222";
            private readonly HttpListener _listener = new HttpListener();

            /// <summary>
            /// A background task answers each request with a body chosen by the lowercased path.
            /// The checks run in order, so a path such as
            /// /resourcegroups/rg1/providers/x/namespaces matches namespaces before it can reach
            /// the single-group case, and any path not matched gets the Sub49 subscription.
            /// </summary>
            public ManagementApi()
            {
                Url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                Task.Run(() =>
                {
                    while (_listener.IsListening)
                    {
                        var context = _listener.GetContext();
                        var path = context.Request.Url.AbsolutePath.ToLowerInvariant();
                        var body = path.EndsWith("/token") ? "{'access_token':'t49','expires_in':3600}"
                            : path.EndsWith("/namespaces") ? "{'value':[{'name':'ns1'}]}"
                            : path.EndsWith("/locations") ? "{'value':[{'name':'westeurope','displayName':'West Europe'}]}"
                            : path.EndsWith("/resourcegroups") ? "{'value':[{'name':'rg1','location':'westeurope'}]}"
                            : path.Contains("/resourcegroups/") ? "{'name':'rg1','location':'westeurope','tags':{'team':'49'}}"
                            : $"{{'subscriptionId':'{Subscription}','tenantId':'{Tenant}','displayName':'Sub49','state':'Enabled','subscriptionPolicies':{{'quotaId':'q'}}}}";
                        // The bodies are written with single quotes and turned into double-quoted
                        // JSON just before they are sent.
                        var bytes = Encoding.UTF8.GetBytes(body.Replace('\'', '"'));
                        context.Response.ContentType = "application/json";
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
            }

            public string Url { get; }

            public void Dispose() => _listener.Close();
        }

        /// <summary>
        /// Derives from MarshalByRefObject so the test domain can call Start and Stop through a
        /// proxy while the host stays in its own domain. Stop expects Start to have run.
        /// </summary>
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

    public class ServiceBusOptionComparerTests
    {
        [Fact]
        public void OptionsOfTwoSubscriptionsWithTheSameClientAreNotEqual()
        {
            // The two options differ only in SubscriptionId; tenant, client and secret are the
            // same.
            ServiceBusOption Option(string subscription) => new ServiceBusOption { TenantId = "t", ClientId = "c", ClientSecret = "s", SubscriptionId = subscription, Enabled = true, ResourceGroups = new System.Collections.Generic.List<ResourceGroupSettings>() };

            Assert.False(new Gallerel.MonitoringAgent.MessageQueue.Helpers.ServiceBus.ServiceBusOptionComparer().Equals(Option("sub1"), Option("sub2")));
        }

        [Fact]
        public void OptionsWithoutResourceGroupsAreEqual()
        {
            ServiceBusOption Option() => new ServiceBusOption { TenantId = "t", ClientId = "c", ClientSecret = "s", SubscriptionId = "sub1" };

            // Both comparer types, in their two namespaces, must agree that options with
            // ResourceGroups left unset compare as equal.
            Assert.True(new Gallerel.MonitoringAgent.MessageQueue.ServiceBusOptionComparer().Equals(Option(), Option()));
            Assert.True(new Gallerel.MonitoringAgent.MessageQueue.Helpers.ServiceBus.ServiceBusOptionComparer().Equals(Option(), Option()));
        }

        [Fact]
        public void SavedTopicSubscriptionsTakeTheNamesOfTheirTopic()
        {
            var subscription = new SpecificTopicSubscription { SubscriptionName = "s1" };
            var model = new Gallerel.MonitoringAgent.MessageQueue.Models.SettingsModel { ServiceBuses = new System.Collections.Generic.List<ServiceBusOption> { new ServiceBusOption { SpecificTopics = new System.Collections.Generic.List<SpecificTopic> { new SpecificTopic { ServiceBusName = "ns1", TopicName = "t1", SpecificTopicSubscriptions = { subscription } } } } } };

            // The private static helper is found by name. If it is renamed, GetMethod returns null
            // and the call fails with a NullReferenceException.
            typeof(Gallerel.MonitoringAgent.MessageQueue.ServiceApi).GetMethod("SetSpecificSubscriptionsDefaultDetails", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { model });

            // The subscription starts without a namespace or topic and must take both from the
            // SpecificTopic that holds it.
            Assert.Equal(("ns1", "t1"), (subscription.ServiceBusName, subscription.TopicName));
        }
    }
}
