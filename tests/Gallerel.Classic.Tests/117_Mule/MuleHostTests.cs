/*
 * Runs the Mule service host in a separate AppDomain against FakeMule, a loopback HTTP listener
 * that serves fixed Mule 3 agent and Anypoint answers and records each request it gets. Each host
 * test writes settings that point both source kinds at that listener and starts an Agent. It then
 * polls Source until the background work items have produced the resources it needs. After that it
 * drives action or details routes and checks both the answers and the requests FakeMule saw. Some
 * tests call the service's static helpers directly, with no host. Dispose closes the listener
 * after each test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gallerel.Classic.Tests.Service;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.Mule;
using Gallerel.MonitoringAgent.Mule.Helpers;
using Gallerel.MonitoringAgent.Mule.Models;
using Gallerel.MonitoringAgent.Mule.Models.Settings;
using Gallerel.MonitoringAgent.MuleHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.Mule
{
    /// <summary>
    /// Each test starts the Mule service host (119 over 117) on its own port. A loopback listener
    /// answers as the agent application of a Mule 3.x runtime (under /mule3/) and as the Anypoint
    /// control plane (under /anypoint/: sign-in, CloudHub, hybrid and monitoring APIs) and records
    /// what the agent sends.
    /// </summary>
    public class MuleHostTests : IDisposable
    {
        /// <summary>
        /// Value sent as the X-ApiKey header to the guarded routes.
        /// </summary>
        private const string Key = "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// A new listener for each test instance, so recorded requests and registered failures do
        /// not carry over between tests.
        /// </summary>
        private readonly FakeMule _mule = new FakeMule();

        /// <summary>
        /// Defines one Mule 3 source at /mule3/ and one Anypoint source at /anypoint/ with a single
        /// Sandbox environment, env-1. extraMule4 is appended inside the Mules4 array, so it must
        /// start with a comma.
        /// </summary>
        private string Settings(string extraMule4 = "") =>
            "{\"Environment\":\"Test\",\"Version\":\"1.8\",\"CultureInfo\":\"en-US\"," +
            $"\"Mules\":[{{\"Enabled\":true,\"Name\":\"Mule3\",\"Address\":\"{_mule.Url}mule3/\"}}]," +
            $"\"Mules4\":[{{\"Enabled\":true,\"Name\":\"Anypoint\",\"Address\":\"{_mule.Url}anypoint/\",\"UserName\":\"monitor\",\"Password\":\"secret\",\"OrganizationId\":\"org-1\"," +
            "\"Environments\":[{\"Enabled\":true,\"Environment\":\"Sandbox\",\"EnvironmentId\":\"env-1\"}]}" + extraMule4 + "]}";

        [Fact]
        public void BaseRoutesAnswerOnlyWithTheApiKey()
        {
            using (var agent = new Agent(Settings()))
            {
                Assert.Equal("true", agent.Call("IsAlive", null).Body);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Source", null).Status);
                // A random GUID key must be refused just as a missing key is.
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Information", Guid.NewGuid().ToString()).Status);
                Assert.Equal(HttpStatusCode.OK, agent.Call("Information", Key).Status);

                // Init wrote the settings back with the Anypoint password protected.
                Assert.NotNull(JObject.Parse(File.ReadAllText(agent.SettingsFile))["Mules4"][0]["Password"]["Protected"]);
            }
        }

        [Fact]
        public void SourceRatesTheRuntimeCloudHubAndHybridResources()
        {
            // A second organization at a port taken from TestPorts where no listener is started,
            // so its requests cannot be answered.
            var unreachable = $",{{\"Enabled\":true,\"Name\":\"Offline\",\"Address\":\"http://127.0.0.1:{FakeMule.ClosedPort()}/\",\"UserName\":\"u\",\"Password\":\"p\",\"OrganizationId\":\"org-2\"," +
                              "\"Environments\":[{\"Enabled\":true,\"Environment\":\"Prod\",\"EnvironmentId\":\"env-9\"}]}";

            using (var agent = new Agent(Settings(unreachable)))
            {
                // The runtime, CloudHub and hybrid work items fill the source each on its own.
                var source = agent.WaitForSource(s => s.Resources.Count(r => r.Name.StartsWith("Offline")) == 2 && s.Resources.Any(r => r.Name.EndsWith("srv-b"))
                                                      && s.Resources.Any(r => r.Name.EndsWith("Cloud Hub/shop-api")) && s.Resources.Any(r => r.Name == "ordersFlow"));
                // Each resource becomes a tuple of CategoryId, status as an int and LogText or
                // empty, so each assert compares all three. ToDictionary fails the test on a
                // duplicate name.
                var resources = source.Resources.ToDictionary(r => r.Name, r => (r.CategoryId, (int)r.StatusCode, r.LogText ?? ""));

                // Mule 3.x: applications, endpoints, connectors and flows from the runtime's agent.
                Assert.Equal((2, 0, ""), resources["orders"]);
                // billing comes from FakeMule's Stopped:true entry and jms-out from
                // Connected:false; the connected http-in is not asserted.
                Assert.Equal((2, 2, "Stopped"), resources["billing"]);
                Assert.Equal((4, 2, "Disconnected"), resources["jms-out"]);
                Assert.Equal((3, 0, ""), resources["HTTP"]);
                Assert.Equal((5, 0, ""), resources["ordersFlow"]);
                Assert.Equal((1, 0, ""), resources["Mule3"]);

                // CloudHub applications by their status.
                Assert.Equal((6, 0, ""), resources["Anypoint/Sandbox/Cloud Hub/shop-api"]);
                Assert.Equal((6, 2, "UNDEPLOYED"), resources["Anypoint/Sandbox/Cloud Hub/crm-sync"]);

                // Hybrid applications, their flows (all in error under a stopped application) and servers.
                Assert.Equal((6, 0, ""), resources["Anypoint/Sandbox/srv-a/inventory"]);
                // payments is desired STOPPED with lastReportedStatus DEPLOYMENT_FAILED, which
                // rates as Deployment failed, the same case the rating test checks directly.
                Assert.Equal((6, 2, "Deployment failed"), resources["Anypoint/Sandbox/srv-a/payments"]);
                Assert.Equal((8, 0, ""), resources["Anypoint/Sandbox/srv-a/inventory/inventoryFlow"]);
                // syncFlow is STOPPED in its own entry. payFlow is desired STARTED, but it is
                // still expected as STOPPED because its application payments is not running.
                Assert.Equal((8, 2, "STOPPED"), resources["Anypoint/Sandbox/srv-a/inventory/syncFlow"]);
                Assert.Equal((8, 2, "STOPPED"), resources["Anypoint/Sandbox/srv-a/payments/payFlow"]);
                Assert.Equal((7, 0, ""), resources["Anypoint/Sandbox/srv-a"]);
                // srv-b's DISCONNECTED status from the servers list is carried into the log text.
                Assert.Equal((7, 2, "DISCONNECTED"), resources["Anypoint/Sandbox/srv-b"]);

                // An organization that does not answer is unavailable, for CloudHub and hybrids alike.
                Assert.Equal(3, resources["Offline/Prod/Cloud Hub"].Item2);
                Assert.Equal(3, resources["Offline"].Item2);

                // Every resource belongs to an application of the source.
                Assert.All(source.Resources.Where(r => r.CategoryId != 7), r => Assert.Contains(source.Applications, a => a.ApplicationId == r.ApplicationId));
                // The servers request carries the sign-in token tok-1 and the env-1 environment
                // header, as FakeMule records them.
                Assert.Contains(_mule.Requests, r => r == "GET /anypoint/hybrid/api/v1/servers Bearer tok-1 env-1");
            }
        }

        [Fact]
        public void RuntimeActionsPostToTheMuleAgent()
        {
            using (var agent = new Agent(Settings()))
            {
                // Actions are posted only after the Mule 3 application appears, so the host
                // already knows the runtime.
                agent.WaitForSource(s => s.Resources.Any(r => r.Name == "orders"));

                agent.Action("StartMuleApplication", "billing", "Application", "Mule3/billing");
                agent.Action("DisconnectMuleEndPoint", "http-in", "Endpoint", "Mule3/orders");
                agent.Action("StopMuleConnector", "HTTP", "Connector", "Mule3/orders");
                agent.Action("ClearFlowStatistics", "ordersFlow", "Flow", "Mule3/orders");
                agent.Action("RestartMuleServer", "Mule3", "Server", "");

                // Each action becomes one POST on the agent path under its application, in the
                // order posted; the last field is the credential FakeMule recorded.
                // RestartMuleServer has no application, so it posts to the server path.
                Assert.Equal(new[]
                {
                    "POST /mule3/application/billing/start 1337",
                    "POST /mule3/application/orders/endpoint/http-in/disconnect 1337",
                    "POST /mule3/application/orders/connector/HTTP/stop 1337",
                    "POST /mule3/application/orders/flow/ordersFlow/clearStatistics 1337",
                    "POST /mule3/server/restart 1337"
                }, _mule.Requests.Where(r => r.StartsWith("POST /mule3/")).ToArray());
            }
        }

        [Fact]
        public void AnypointActionsSetTheDesiredStatus()
        {
            using (var agent = new Agent(Settings()))
            {
                agent.WaitForSource(s => s.Resources.Any(r => r.Name.EndsWith("payFlow")) && s.Resources.Any(r => r.Name.EndsWith("shop-api")));

                // shop-api is a CloudHub app, so stopping it posts a status body for its domain.
                // The hybrid app and flow changes are PATCHes by the ids 42, 41 and 501 from
                // FakeMule's lists, and srv-b is restarted by its id 8.
                Assert.Contains("is now stopped", agent.Action("StopAction", "Anypoint/Sandbox/Cloud Hub/shop-api", "Mule Application", "shop-api"));
                agent.Action("StartAction", "Anypoint/Sandbox/srv-a/payments", "Mule Application", "payments");
                agent.Action("StopHybridMuleFlow", "Anypoint/Sandbox/srv-a/inventory/inventoryFlow", "Mule Flow", "inventory");
                agent.Action("RestartHybridMuleServer", "Anypoint/Sandbox/srv-b", "Mule Server", "");

                // A flow already started is not started again.
                Assert.Contains("must be stopped", agent.Action("StartHybridMuleFlow", "Anypoint/Sandbox/srv-a/inventory/inventoryFlow", "Mule Flow", "inventory"));

                // An answer other than 200 is shown with its status.
                _mule.Fail("PATCH /anypoint/hybrid/api/v1/applications/41", 409, "{\"message\":\"busy\"}");
                var refused = agent.Action("StopAction", "Anypoint/Sandbox/srv-a/inventory", "Mule Application", "inventory");
                Assert.Contains("Conflict", refused);
                Assert.Contains("busy", refused);

                // Sign-in posts are left out. The refused PATCH is still recorded because FakeMule
                // logs before it picks an answer, and the refused flow start sent nothing. The
                // server restart has an empty body, hence the trailing space.
                Assert.Equal(new[]
                {
                    "POST /anypoint/cloudhub/api/v2/applications/shop-api/status {\"status\":\"stop\"}",
                    "PATCH /anypoint/hybrid/api/v1/applications/42 {\"desiredStatus\":\"STARTED\"}",
                    "PATCH /anypoint/hybrid/api/v1/applications/41/flows/501 {\"desiredStatus\":\"STOPPED\"}",
                    "POST /anypoint/hybrid/api/v1/servers/8/restart ",
                    "PATCH /anypoint/hybrid/api/v1/applications/41 {\"desiredStatus\":\"STOPPED\"}"
                }, _mule.Bodies.Where(r => !r.StartsWith("POST /anypoint/accounts")).ToArray());
            }
        }

        [Fact]
        public void AHybridApplicationInTwoEnvironmentsReportsTheFlowsOfBoth()
        {
            // Adds a Prod environment, env-2, after Sandbox. FakeMule answers by method and path
            // only, so both environments get the same hybrid apps and flows.
            using (var agent = new Agent(Settings().Replace("\"env-1\"}]", "\"env-1\"},{\"Enabled\":true,\"Environment\":\"Prod\",\"EnvironmentId\":\"env-2\"}]")))
            {
                var source = agent.WaitForSource(s => s.Resources.Any(r => r.Name == "Anypoint/Prod/srv-a/payments"));

                Assert.Contains(source.Resources, r => r.Name == "Anypoint/Sandbox/srv-a/payments/payFlow");
                Assert.Contains(source.Resources, r => r.Name == "Anypoint/Prod/srv-a/payments/payFlow");
            }
        }

        [Fact]
        public void DetailsShowLogsNewestFirstAndTheApplicationMetrics()
        {
            using (var agent = new Agent(Settings()))
            {
                agent.WaitForSource(s => s.Resources.Any(r => r.Name.EndsWith("payFlow")) && s.Resources.Any(r => r.Name.EndsWith("shop-api")));

                // WorkersAmount 2 comes from the fake app. FakeMule sends the log first, which is
                // 60 s older, before second, so the expected order shows the newest first.
                var cloudHub = agent.Details("Details", "Anypoint/Sandbox/Cloud Hub/shop-api", "Mule Application", "shop-api");
                Assert.Equal(2, (int)cloudHub["Data"]["WorkersAmount"]);
                Assert.Equal(new[] { "second", "first" }, cloudHub["Data"]["Logs"].Select(l => (string)l["Message"]).ToArray());
                Assert.Contains("{{#Logs}}", (string)cloudHub["Template"]);

                var hybrid = agent.Details("Details", "Anypoint/Sandbox/srv-a/inventory", "Mule Application", "inventory");
                Assert.Equal("srv-a", (string)hybrid["Data"]["ServerName"]);
                Assert.Equal(2, hybrid["Data"]["Flows"].Count());
                // The metrics are read from the monitoring answer for app id 41, which the request
                // check after this confirms was asked for by id.
                Assert.Equal((120, 21.5), ((int)hybrid["Data"]["Metrics"]["MessageCount"]["Aggregate"]["Count"], (double)hybrid["Data"]["Metrics"]["ResponseTime"]["Aggregate"]["Avg"]));
                Assert.Contains(_mule.Requests, r => r.StartsWith("GET /anypoint/monitoring/query/api/v1/organizations/org-1/environments/env-1/applications?appIds=41&"));

                // An application CloudHub no longer knows.
                var missing = agent.Details("Details", "Anypoint/Sandbox/Cloud Hub/crm-sync", "Mule Application", "crm-sync");
                Assert.Contains("is not exists", (string)missing["Data"]["Message"]);
            }
        }

        [Fact]
        public void SavedConfigurationIsCheckedBeforeItIsWritten()
        {
            using (var agent = new Agent(Settings()))
            {
                var mule3 = $"{{\"Enabled\":true,\"Name\":\"Mule3\",\"Address\":\"{_mule.Url}mule3/\"}}";
                var duplicated = "{\"Environment\":\"Test\",\"Mules\":[" + mule3 + "," + mule3 + "],\"Mules4\":[]}";
                // JsonConvert.ToString turns the settings into a JSON string literal, so the route
                // receives the settings as one string argument.
                var refused = agent.Call("SaveConfiguration", Key, "PUT", JsonConvert.ToString(duplicated));
                Assert.Equal(HttpStatusCode.BadRequest, refused.Status);
                Assert.Contains("Name and Address must be unique", refused.Body);
                // The refused save must leave the file as Init wrote it, still holding its one
                // Anypoint source.
                Assert.Single(JObject.Parse(File.ReadAllText(agent.SettingsFile))["Mules4"]);

                var saved = "{\"Environment\":\"Test\",\"Mules\":[" + mule3 + "],\"Mules4\":[]}";
                // A valid save with an empty Mules4 array is written through to the file.
                Assert.Equal(HttpStatusCode.OK, agent.Call("SaveConfiguration", Key, "PUT", JsonConvert.ToString(saved)).Status);
                Assert.Empty(JObject.Parse(File.ReadAllText(agent.SettingsFile))["Mules4"]);
            }
        }

        [Fact]
        public void AnAnypointSourceLeftOutOfTheModelLeavesTheSettings()
        {
            // Runs the static update twice on the same settings object to see what remains when a
            // source leaves the model.
            var settings = new ExtendedServiceSettings();
            Mule4Object Source(string name) => new Mule4Object { Name = name, Environments = new List<AnypointEnvironment> { new AnypointEnvironment { Environment = "Sandbox" } } };
            var model = new Gallerel.MonitoringAgent.Mule.Models.SettingsModel { Mules = new List<MuleObject>(), Mules4 = new List<Mule4Object> { Source("Kept"), Source("Removed") } };
            ServiceApi.UpdateServiceSettingsFromModel(ref settings, model);
            // The first update adds one hybrid entry for each Mules4 source, in model order.
            Assert.Equal(new[] { "Kept", "Removed" }, settings.MuleHybrids.Select(m => m.Name).ToArray());

            var kept = settings.MuleHybrids[0];
            model.Mules4.RemoveAt(1);
            ServiceApi.UpdateServiceSettingsFromModel(ref settings, model);
            // After Removed leaves the model, the remaining hybrid entry must be the same object
            // as before and not a rebuilt one, and the CloudHub list holds only Kept.
            Assert.Same(kept, settings.MuleHybrids.Single());
            Assert.Equal("Kept", settings.MuleCloudHubs.Single().Name);
        }

        [Fact]
        public void ApplicationStatesAreRatedByTheirLastReport()
        {
            (ResourceStatusCode, string) Rate(string state, string lastReported = "")
            {
                // Starting from Success and a placeholder text shows when a state leaves both
                // values as they were passed in.
                var status = ResourceStatusCode.Success;
                var text = "unchanged";
                MuleResourcesStatus.GetMuleApplicationStatus(state, ref status, ref text, lastReported);
                return (status, text);
            }

            Assert.Equal((ResourceStatusCode.Error, "Deployment failed"), Rate("STOPPED", "DEPLOYMENT_FAILED"));
            Assert.Equal((ResourceStatusCode.Error, "STOPPED"), Rate("STOPPED", "STOPPED"));
            Assert.Equal((ResourceStatusCode.Initializing, "Deploying"), Rate("Deploying"));
            // The lowercase started still rates Ok with an empty text.
            Assert.Equal((ResourceStatusCode.Ok, ""), Rate("started"));
            // An unknown state leaves both values unchanged.
            Assert.Equal((ResourceStatusCode.Success, "unchanged"), Rate("SOMETHING_NEW"));
        }

        public void Dispose() => _mule.Dispose();

        /// <summary>
        /// Answers as the Mule 3.x agent application and as Anypoint; a POST or PATCH with no answer
        /// of its own gets 200 and {}. Requests holds "METHOD path credential [environment]",
        /// Bodies "METHOD path body" of the POST and PATCH requests.
        /// </summary>
        private sealed class FakeMule : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            /// <summary>
            /// Keyed by method and path without the query string. It is filled before the listener
            /// starts and only read afterwards.
            /// </summary>
            private readonly Dictionary<string, string> _answers = new Dictionary<string, string>();
            /// <summary>
            /// Concurrent because the test thread writes it through Fail while the serving thread
            /// reads it.
            /// </summary>
            private readonly ConcurrentDictionary<string, (int, string)> _failures = new ConcurrentDictionary<string, (int, string)>();
            private readonly ConcurrentQueue<string> _requests = new ConcurrentQueue<string>();
            private readonly ConcurrentQueue<string> _bodies = new ConcurrentQueue<string>();

            public FakeMule()
            {
                // Current Unix time in milliseconds. It stamps shop-api's last update and the two
                // log events, which are 60 000 ms apart.
                var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                _answers["GET /mule3/applications"] = "[{\"Name\":\"orders\",\"Stopped\":false},{\"Name\":\"billing\",\"Stopped\":true}]";
                _answers["GET /mule3/application/orders/endpoints"] = "[{\"Name\":\"http-in\",\"Connected\":true},{\"Name\":\"jms-out\",\"Connected\":false}]";
                _answers["GET /mule3/application/orders/connectors"] = "[{\"Name\":\"HTTP\",\"Started\":true}]";
                _answers["GET /mule3/application/orders/flows"] = "[{\"name\":\"ordersFlow\",\"processedEvents\":9}]";
                _answers["GET /mule3/application/billing/endpoints"] = "[]";
                _answers["GET /mule3/application/billing/connectors"] = "[]";
                _answers["GET /mule3/application/billing/flows"] = "[]";
                _answers["POST /anypoint/accounts/login"] = "{\"access_token\":\"tok-1\"}";
                var shop = "{\"domain\":\"shop-api\",\"status\":\"STARTED\",\"workers\":{\"amount\":2},\"lastUpdateTime\":" + now + "}";
                _answers["GET /anypoint/cloudhub/api/v2/applications"] = "[" + shop + ",{\"domain\":\"crm-sync\",\"status\":\"UNDEPLOYED\"}]";
                _answers["GET /anypoint/cloudhub/api/v2/applications/shop-api"] = shop;
                _answers["GET /anypoint/cloudhub/api/v2/applications/shop-api/logs"] =
                    $"[{{\"event\":{{\"timestamp\":{now - 60000},\"message\":\"first\",\"priority\":\"INFO\"}}}},{{\"event\":{{\"timestamp\":{now},\"message\":\"second\",\"priority\":\"WARN\"}}}}]";
                _answers["GET /anypoint/hybrid/api/v1/applications"] = "{\"data\":[" +
                    "{\"id\":41,\"name\":\"inventory\",\"desiredStatus\":\"STARTED\",\"lastReportedStatus\":\"STARTED\",\"target\":{\"name\":\"srv-a\"}}," +
                    "{\"id\":42,\"name\":\"payments\",\"desiredStatus\":\"STOPPED\",\"lastReportedStatus\":\"DEPLOYMENT_FAILED\",\"target\":{\"name\":\"srv-a\"}}]}";
                _answers["GET /anypoint/hybrid/api/v1/applications/41/flows"] = "{\"data\":[{\"id\":501,\"name\":\"inventoryFlow\",\"desiredStatus\":\"STARTED\"},{\"id\":502,\"name\":\"syncFlow\",\"desiredStatus\":\"STOPPED\"}]}";
                _answers["GET /anypoint/hybrid/api/v1/applications/42/flows"] = "{\"data\":[{\"id\":503,\"name\":\"payFlow\",\"desiredStatus\":\"STARTED\"}]}";
                _answers["GET /anypoint/hybrid/api/v1/servers"] = "{\"data\":[{\"id\":7,\"name\":\"srv-a\",\"status\":\"RUNNING\"},{\"id\":8,\"name\":\"srv-b\",\"status\":\"DISCONNECTED\"}]}";
                _answers["GET /anypoint/monitoring/query/api/v1/organizations/org-1/environments/env-1/applications"] =
                    "{\"applications\":[{\"id\":41,\"metrics\":{\"messageCount\":{\"aggregate\":{\"count\":120}},\"responseTime\":{\"aggregate\":{\"min\":5,\"max\":80,\"avg\":21.5}}}}]}";

                // The prefix is registered before Start. The serving thread is a background
                // thread, so it does not keep the process alive.
                Url = $"http://127.0.0.1:{ClosedPort()}/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public string Url { get; }

            /// <summary>
            /// Snapshots in arrival order, safe to read while the serving thread adds to them.
            /// </summary>
            public string[] Requests => _requests.ToArray();

            public string[] Bodies => _bodies.ToArray();

            /// <summary>
            /// Returns the port from TestPorts.FreePort; it serves for listeners that bind it and
            /// for the offline source that nothing binds.
            /// </summary>
            public static int ClosedPort()
            {
                var port = TestPorts.FreePort();
                return port;
            }

            /// <summary>
            /// From now on, a request with exactly this method and path gets this status and body
            /// instead of any canned answer.
            /// </summary>
            public void Fail(string request, int status, string body) => _failures[request] = (status, body);

            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once Dispose closes the listener, and the catch ends the
                    // thread.
                    try { context = _listener.GetContext(); }
                    catch { return; }

                    var request = context.Request;
                    var key = request.HttpMethod + " " + request.Url.AbsolutePath;
                    string body;
                    using (var reader = new StreamReader(request.InputStream))
                        body = reader.ReadToEnd();

                    // Uses the X-ApiKey header, or else Authorization with a lowercase bearer
                    // rewritten as Bearer, so the records read Bearer tok-1.
                    var credential = request.Headers["X-ApiKey"] ?? request.Headers["Authorization"]?.Replace("bearer", "Bearer");
                    // The record uses PathAndQuery, so query strings such as appIds=41& stay
                    // visible. TrimEnd drops the trailing spaces left when the credential or
                    // environment header is missing.
                    _requests.Enqueue($"{request.HttpMethod} {request.Url.PathAndQuery} {credential} {request.Headers["X-ANYPNT-ENV-ID"]}".TrimEnd());
                    // Every request other than a GET is logged with its body, even when the body
                    // is empty or a failure answers it.
                    if (request.HttpMethod != "GET")
                        _bodies.Enqueue($"{key} {body}");

                    var status = 200;
                    // A registered failure takes precedence, then a canned answer. An unknown GET
                    // gets 404 and any other unknown request gets 200 with {}.
                    if (_failures.TryGetValue(key, out var failure))
                        (status, body) = failure;
                    else if (!_answers.TryGetValue(key, out body))
                        (status, body) = request.HttpMethod == "GET" ? (404, "{\"message\":\"not found\"}") : (200, "{}");

                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }

            public void Dispose() => _listener.Close();
        }

        /// <summary>
        /// The 119 host in its own AppDomain, with the host kit (app.config, settings file) written
        /// for the test.
        /// </summary>
        private sealed class Agent : IDisposable
        {
            private readonly HostRunner _runner;
            private readonly string _url;

            public Agent(string settings)
            {
                // The host's own port also comes from ClosedPort.
                _url = $"http://127.0.0.1:{FakeMule.ClosedPort()}/";
                var folder = ClassicDomain.NewFolder();
                SettingsFile = Path.Combine(folder, "settings.json");
                File.WriteAllText(SettingsFile, settings);
                _runner = ClassicDomain.Create<HostRunner>(folder, SettingsFile,
                    $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.Mule.ServiceApi\"><endpoint address=\"{_url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.Mule.Contracts.IMuleContract\"/></service></services></system.serviceModel>");
                _runner.Start();
            }

            /// <summary>
            /// Tests read this file back to see what Init and SaveConfiguration wrote.
            /// </summary>
            public string SettingsFile { get; }

            /// <summary>
            /// The Source once done says so, within tries quarter seconds.
            /// </summary>
            public Source WaitForSource(Func<Source, bool> done, int tries = 240)
            {
                // The predicate is checked before the limit, so a source that is done on the last
                // try still passes. On failure the message lists the resource names from the last
                // read.
                for (var tried = 0; ; tried++)
                {
                    var source = JsonConvert.DeserializeObject<Source>(Call("Source", Key).Body);
                    if (done(source))
                        return source;
                    Assert.True(tried < tries, "The agent did not read the Mule sources: " + string.Join("; ", source.Resources.Select(r => r.Name)));
                    Thread.Sleep(250);
                }
            }

            /// <summary>
            /// Posts an action and returns the message it answers with.
            /// </summary>
            public string Action(string name, string resourceName, string categoryName, string applicationName)
            {
                // Sends the three identifying fields as JSON. A status other than 200 fails the
                // test, so refused actions are seen only through the Title and Message in Data.
                var body = new JObject { ["resourceName"] = resourceName, ["categoryName"] = categoryName, ["applicationName"] = applicationName };
                var answer = Call(name, Key, "POST", body.ToString());
                Assert.Equal(HttpStatusCode.OK, answer.Status);
                var data = JObject.Parse(answer.Body)["Collection"]["Items"][0]["Data"];
                return data["Title"] + ": " + data["Message"];
            }

            /// <summary>
            /// The item of a details route with its template.
            /// </summary>
            public JObject Details(string name, string resourceName, string categoryName, string applicationName)
            {
                // Each query value is escaped, so names with slashes and spaces, such as
                // Anypoint/Sandbox/Cloud Hub/shop-api, arrive intact.
                var answer = Call($"{name}?resourceName={Uri.EscapeDataString(resourceName)}&categoryName={Uri.EscapeDataString(categoryName)}&applicationName={Uri.EscapeDataString(applicationName)}", Key);
                Assert.Equal(HttpStatusCode.OK, answer.Status);
                var collection = JObject.Parse(answer.Body)["Collection"];
                // Pairs the first item's Data with the first entry of the collection's template
                // data.
                return new JObject { ["Data"] = collection["Items"][0]["Data"], ["Template"] = collection["Template"]["data"][0] };
            }

            /// <summary>
            /// The method is set even when there is no body, so the same call serves GET, POST and
            /// PUT. Error statuses are taken from the WebException's response, as in the message
            /// queue tests.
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
        /// Derives from MarshalByRefObject so the test domain can drive the host through a proxy
        /// while it runs in its own domain. Stop expects Start to have run.
        /// </summary>
        public class HostRunner : MarshalByRefObject
        {
            private MuleHost _host;

            public void Start()
            {
                _host = new MuleHost();
                _host.Init();
            }

            public void Stop() => _host.Stop();
        }
    }
}
