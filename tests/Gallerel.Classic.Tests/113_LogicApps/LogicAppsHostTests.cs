/*
 * Tests the Logic Apps host end to end against FakeAzure, an HttpListener on a free loopback port
 * that answers the sign-in, management and Log API requests. Settings points every endpoint at it;
 * the fake replies from a table of canned answers and records each request and each posted log
 * event for the tests to check. Agent starts the host in a new AppDomain through the local Create
 * and calls its routes with the X-ApiKey header. The log test skips the host and runs the log work
 * item directly three times, changing answers between runs. xUnit builds a new instance per test,
 * so each test has its own FakeAzure.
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
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.LogicApps;
using Gallerel.MonitoringAgent.LogicApps.Models;
using Gallerel.MonitoringAgent.LogicApps.WorkerItems;
using Gallerel.MonitoringAgent.LogicAppsHost;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.LogicApps
{
    /// <summary>
    /// The Logic Apps service host (057 over 113) in its own AppDomain, against a loopback listener
    /// that answers as the Azure sign-in, the management API and the Log API.
    /// </summary>
    public class LogicAppsHostTests : IDisposable
    {
        private const string Key = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Subscription id used both in the settings and in every management path the fake answers.
        /// </summary>
        private const string Sub = "11111111-2222-3333-4444-555555555555";
        /// <summary>
        /// Workflow list path of integration-rg; the other groups' paths are made by replacing the
        /// group name.
        /// </summary>
        private const string Workflows = "/subscriptions/" + Sub + "/resourceGroups/integration-rg/providers/Microsoft.Logic/workflows";

        private readonly FakeAzure _azure = new FakeAzure();

        /// <summary>
        /// ManagementEndpoint, AuthorityHost and LogAPI all point at the fake. groups is inserted
        /// as raw JSON, so a test can pass the single ResourceGroup form, and log switches on the
        /// Log section read by the log work item.
        /// </summary>
        private string Settings(string version = "1.3", string groups = "\"ResourceGroups\":[{\"Name\":\"integration-rg\"}]", bool log = false) =>
            $"{{\"Environment\":\"Test\",\"Version\":\"{version}\",\"CultureInfo\":\"en-US\",\"Subscriptions\":[{{\"Name\":\"Integration\",\"SubscriptionId\":\"{Sub}\",\"TenantId\":\"contoso\"," +
            $"\"ClientId\":\"monitor\",\"ClientSecret\":\"secret\",\"ManagementEndpoint\":\"{_azure.Url}\",\"AuthorityHost\":\"{_azure.Url}\",{groups}," +
            $"\"Log\":{{\"Enabled\":{(log ? "true" : "false")},\"LogAPI\":\"{_azure.Url}\",\"LogAgentId\":5}},\"Monitor\":{{\"Enabled\":true}}}}]}}";

        [Fact]
        public void HostStartsFromAnOlderSettingsFileAndAnswersOnlyWithTheApiKey()
        {
            using (var agent = new Agent(Settings("1.1", "\"ResourceGroup\":\"integration-rg\"")))
            {
                Assert.Equal("true", agent.Call("IsAlive", null).Body);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Source", null).Status);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Information", Guid.NewGuid().ToString()).Status);
                Assert.Equal(HttpStatusCode.OK, agent.Call("Information", Key).Status);

                // Version 1.1 named one resource group a subscription; the start rewrote it as 1.3.
                var saved = JObject.Parse(File.ReadAllText(agent.SettingsFile));
                Assert.Equal("1.3", (string)saved["Version"]);
                Assert.Equal("integration-rg", (string)saved["Subscriptions"][0]["ResourceGroups"][0]["Name"]);
            }
        }

        [Fact]
        public void SourceRatesEachLogicAppByItsStateAndItsFailedRuns()
        {
            // orders gets a clear time of 09:00, so its failed-run query starts there; legacy-rg
            // holds broken, and empty-rg has no workflows.
            var groups = "\"ResourceGroups\":[{\"Name\":\"integration-rg\",\"LogicAppsSettings\":[{\"Name\":\"orders\",\"ClearDateTime\":\"2024-03-01T09:00:00Z\"}]},{\"Name\":\"legacy-rg\"},{\"Name\":\"empty-rg\"}]";
            using (var agent = new Agent(Settings(groups: groups)))
            {
                var source = agent.WaitForSource();
                // Keyed as name#CategoryId; as the pairs below show, category 1 rates the
                // workflow's state and category 2 its runs.
                var resources = source["Resources"].ToDictionary(r => (string)r["Name"] + "#" + (int)r["CategoryId"], r => ((int)r["StatusCode"], (string)r["LogText"]));

                Assert.Equal((0, ""), resources["orders#1"]);
                // The fake answers the orders failed-run query with r2, started at 10:05, after
                // the 09:00 clear time, so the runs are an error.
                Assert.Equal((2, "One or more runs have failed."), resources["orders#2"]);
                Assert.Equal((2, "Disabled"), resources["billing#1"]);
                Assert.Equal((0, ""), resources["billing#2"]);
                // NotSpecified is neither Enabled nor Disabled and is reported as an error naming
                // the state.
                Assert.Equal((2, "Logic app state is NotSpecified"), resources["broken#1"]);
                // Its runs could not be read.
                Assert.Equal((1, "Logic app does not yet have a run."), resources["broken#2"]);
                // A resource group without Logic Apps is reported under the subscription's error application.
                Assert.Equal(3, resources["Logic Apps in Integration Sub#1"].Item1);
                Assert.Contains("'empty-rg'", resources["Logic Apps in Integration Sub#1"].Item2);
                // The error application's name is built from the subscription id, the group names
                // joined by commas, and Unknown. Regular ones use the subscription's display name,
                // the group and the workflow.
                Assert.Contains($"{Sub}/integration-rg,legacy-rg,empty-rg/Unknown", source["Applications"].Select(a => (string)a["Name"]));
                Assert.Contains("Integration Sub/integration-rg/orders", source["Applications"].Select(a => (string)a["Name"]));

                // The failed runs are read from the clear time on, with the bearer token of the sign-in.
                Assert.Contains(_azure.Requests, r => r == $"GET {Workflows}/orders/runs?$filter=status%20eq%20%27Failed%27%20and%20startTime%20ge%202024-03-01T09%3A00%3A00.0000000Z&api-version=2016-06-01 Bearer tok-1");
                // The token request is recorded with only its client_ form fields; the token it
                // returns, tok-1, is the bearer on the management calls.
                Assert.Contains(_azure.Requests, r => r == "POST /contoso/oauth2/v2.0/token client_id=monitor&client_secret=secret");
            }
        }

        [Fact]
        public void ResubmitPostsTheRunToTheWorkflowsTrigger()
        {
            using (var agent = new Agent(Settings()))
            {
                // Waits for the monitor's first run before acting on one of the runs.
                agent.WaitForSource();

                var done = agent.Action("ResubmitLogicAppRun", "orders", "Integration Sub/integration-rg/orders", "r2");
                Assert.Equal("Success: The Logic App Run 'r2' in Logic App 'orders' has been resubmitted", done.Message);
                // The path uses manual, the only trigger the fake lists for orders.
                Assert.Contains(_azure.Requests, r => r == $"POST {Workflows}/orders/triggers/manual/histories/r2/resubmit?api-version=2016-10-01 Bearer tok-1");

                // Keys ignore the query string, so this 409 answers the r9 resubmit URL whatever
                // its api-version.
                _azure.Answer($"POST {Workflows}/orders/triggers/manual/histories/r9/resubmit", 409, "{\"error\":{\"code\":\"Conflict\"}}");
                var refused = agent.Action("ResubmitLogicAppRun", "orders", "Integration Sub/integration-rg/orders", "r9");
                // The refusal is reported as an unknown error, and the template switches to its
                // danger style.
                Assert.StartsWith("Error: Unknown error", refused.Message);
                Assert.Contains("text-danger", refused.Template);
            }
        }

        [Fact]
        public void LogWorkItemLogsEachFinishedRunOnceInOrder()
        {
            // No host here: a separate domain runs only the log work item over this settings file,
            // with Log enabled.
            var folder = ClassicDomain.NewFolder();
            var settingsFile = Path.Combine(folder, "settings.json");
            File.WriteAllText(settingsFile, Settings(log: true));
            var runner = ClassicDomain.Create<LogRunner>(folder, settingsFile);

            // The Log API refuses r2 at first; r3 is still running.
            _azure.Answer("POST /api/LogEvent#track-r2", 500, "{}");
            // Run 1: r1 is posted with status 0 and r2's post is refused with 500; r3 has no end
            // time and is not posted.
            runner.Run();
            _azure.Answer("POST /api/LogEvent#track-r2", 200, "{}");
            // Run 2: the Log API now accepts r2, which is posted again; r1 is not posted a second
            // time, although each Run builds a fresh work item.
            runner.Run();
            // Run 3: r3 has now finished with Succeeded, so it is the only new run.
            _azure.Answer($"GET {Workflows}/orders/runs", 200, Runs(Run("r3", "Succeeded", "10:10", "10:11"), Run("r2", "Failed", "10:05", "10:06"), Run("r1", "Succeeded", "10:00", "10:01")));
            runner.Run();

            // Failed runs post LogStatus -1 and succeeded runs 0; track-r2 appears twice because
            // its first post was refused.
            Assert.Equal(new[] { "track-r1 0", "track-r2 -1", "track-r2 -1", "track-r3 0" }, _azure.LogEvents.Select(e => $"{e["ApplicationInterchangeId"]} {e["LogStatus"]}").ToArray());
            Assert.Equal("orders", (string)_azure.LogEvents[0]["EndPointName"]);
            Assert.Equal("Run Failed. Code: ActionFailed. Message: An action failed.", (string)_azure.LogEvents[1]["LogText"]);
        }

        public void Dispose() => _azure.Dispose();

        /// <summary>
        /// One run as the management API lists it. A null end leaves out endTime, as for a run
        /// still going, and Failed adds the error that becomes the log text. The clientTrackingId
        /// track-name is what the log events carry as ApplicationInterchangeId, for example
        /// track-r2 for r2.
        /// </summary>
        internal static string Run(string name, string status, string start, string end) =>
            $"{{\"id\":\"{Workflows}/orders/runs/{name}\",\"name\":\"{name}\",\"properties\":{{\"status\":\"{status}\",\"startTime\":\"2024-03-01T{start}:00Z\"" +
            (end == null ? "" : $",\"endTime\":\"2024-03-01T{end}:00Z\"") + $",\"correlation\":{{\"clientTrackingId\":\"track-{name}\"}}" +
            (status == "Failed" ? ",\"error\":{\"code\":\"ActionFailed\",\"message\":\"An action failed.\"}" : "") + "}}";

        internal static string Runs(params string[] runs) => "{\"value\":[" + string.Join(",", runs) + "]}";

        /// <summary>
        /// One workflow under the given group, carrying the state the monitor rates.
        /// </summary>
        private static string Workflow(string group, string name, string state) =>
            $"{{\"id\":\"/subscriptions/{Sub}/resourceGroups/{group}/providers/Microsoft.Logic/workflows/{name}\",\"name\":\"{name}\",\"location\":\"westeurope\",\"properties\":{{\"state\":\"{state}\",\"createdTime\":\"2024-01-01T10:00:00Z\"}}}}";

        /// <summary>
        /// Answers "METHOD path" (a runs list with a status filter as "path?Failed", a log event as
        /// "POST /api/LogEvent#ApplicationInterchangeId"); any other GET gets 404, any other POST 200.
        /// Requests holds "METHOD path?query credential" (the token request with its client).
        /// </summary>
        internal sealed class FakeAzure : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            /// <summary>
            /// Canned answers, keyed as the summary describes. Answer overwrites an entry, so a
            /// test can replace a default or change it between runs.
            /// </summary>
            private readonly ConcurrentDictionary<string, (int, string)> _answers = new ConcurrentDictionary<string, (int, string)>();
            /// <summary>
            /// Concurrent collections, because the listener thread writes while the test thread
            /// reads.
            /// </summary>
            private readonly ConcurrentQueue<string> _requests = new ConcurrentQueue<string>();
            private readonly ConcurrentQueue<JObject> _logEvents = new ConcurrentQueue<JObject>();

            public FakeAzure()
            {
                // Defaults: one subscription, orders and billing in integration-rg, broken in
                // legacy-rg, nothing in empty-rg, run lists for orders and billing, and the manual
                // trigger of orders.
                Answer("GET /subscriptions", 200, "{\"value\":[{\"subscriptionId\":\"" + Sub + "\",\"displayName\":\"Integration Sub\"}]}");
                Answer($"GET {Workflows}", 200, "{\"value\":[" + Workflow("integration-rg", "orders", "Enabled") + "," + Workflow("integration-rg", "billing", "Disabled") + "]}");
                Answer($"GET {Workflows.Replace("integration-rg", "legacy-rg")}", 200, "{\"value\":[" + Workflow("legacy-rg", "broken", "NotSpecified") + "]}");
                Answer($"GET {Workflows.Replace("integration-rg", "empty-rg")}", 200, "{\"value\":[]}");
                Answer($"GET {Workflows}/orders/runs?Failed", 200, Runs(Run("r2", "Failed", "10:05", "10:06")));
                Answer($"GET {Workflows}/orders/runs", 200, Runs(Run("r3", "Running", "10:10", null), Run("r2", "Failed", "10:05", "10:06"), Run("r1", "Succeeded", "10:00", "10:01")));
                Answer($"GET {Workflows}/billing/runs?Failed", 200, Runs());
                Answer($"GET {Workflows}/billing/runs", 200, Runs());
                Answer($"GET {Workflows}/orders/triggers", 200, "{\"value\":[{\"name\":\"manual\"}]}");

                // The answers are in place before Start, so the first request already finds them.
                Url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // A background thread, so it does not keep the test process alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public string Url { get; }

            /// <summary>
            /// Snapshots in arrival order.
            /// </summary>
            public string[] Requests => _requests.ToArray();

            public JObject[] LogEvents => _logEvents.ToArray();

            public void Answer(string request, int status, string body) => _answers[request] = (status, body);

            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // Close in Dispose makes GetContext throw, which ends this thread.
                    try { context = _listener.GetContext(); }
                    catch { return; }

                    var request = context.Request;
                    string body;
                    using (var reader = new StreamReader(request.InputStream))
                        body = reader.ReadToEnd();

                    // The key keeps the path and drops the query, except that any query containing
                    // Failed becomes ?Failed. This gives the full run list and the failed-run
                    // query separate answers.
                    var key = request.HttpMethod + " " + request.Url.AbsolutePath + (request.Url.Query.Contains("Failed") ? "?Failed" : "");
                    // Sign-in requests end in /oauth2/v2.0/token after the tenant. Only the
                    // client_ fields of the form body are recorded, and every one gets tok-1 for
                    // an hour.
                    if (key.EndsWith("/oauth2/v2.0/token"))
                    {
                        _requests.Enqueue($"{key} {string.Join("&", body.Split('&').Where(p => p.StartsWith("client_")))}");
                        Reply(context, 200, "{\"access_token\":\"tok-1\",\"expires_in\":3600}");
                        continue;
                    }

                    // TrimEnd drops the trailing space left when there is no Authorization header.
                    _requests.Enqueue($"{request.HttpMethod} {request.Url.PathAndQuery} {request.Headers["Authorization"]}".TrimEnd());
                    if (key == "POST /api/LogEvent")
                    {
                        var logEvent = JObject.Parse(body);
                        _logEvents.Enqueue(logEvent);
                        // The ApplicationInterchangeId suffix lets a test answer one run's log
                        // event on its own, as with track-r2.
                        key += "#" + logEvent["ApplicationInterchangeId"];
                    }

                    // Unregistered GETs get 404 and other methods 200, both with an empty JSON
                    // object.
                    var (status, answer) = _answers.TryGetValue(key, out var found) ? found : (request.HttpMethod == "GET" ? 404 : 200, "{}");
                    Reply(context, status, answer);
                }
            }

            private static void Reply(HttpListenerContext context, int status, string body)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                // The length is set before the body is written, then Close ends the response.
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }

            public void Dispose() => _listener.Close();
        }

        private sealed class Agent : IDisposable
        {
            private readonly HostRunner _runner;
            private readonly string _url;

            public Agent(string settings)
            {
                _url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                var folder = ClassicDomain.NewFolder();
                SettingsFile = Path.Combine(folder, "settings.json");
                File.WriteAllText(SettingsFile, settings);
                // Uses the local Create, which runs the host assembly in the new domain before
                // creating the runner.
                _runner = Create<HostRunner>(folder, SettingsFile,
                    $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.LogicApps.ServiceApi\"><endpoint address=\"{_url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.LogicApps.Contracts.ILogicAppsContract\"/></service></services></system.serviceModel>");
                _runner.Start();
            }

            public string SettingsFile { get; }

            /// <summary>
            /// The Source, which answers once the monitor work item's first run is done.
            /// </summary>
            public JObject WaitForSource()
            {
                var answer = Call("Source", Key);
                Assert.Equal(HttpStatusCode.OK, answer.Status);
                return JObject.Parse(answer.Body);
            }

            public (string Message, string Template) Action(string name, string resourceName, string applicationName, string identifier)
            {
                // categoryName and identifier pick one run; applicationName is the
                // subscription/group/workflow name that Source lists.
                var body = new JObject { ["resourceName"] = resourceName, ["categoryName"] = "Logic App - Runs", ["applicationName"] = applicationName, ["identifier"] = identifier };
                var answer = Call(name, Key, body.ToString());
                Assert.Equal(HttpStatusCode.OK, answer.Status);
                var collection = JObject.Parse(answer.Body)["Collection"];
                // Joins Title and Message, for example Success and the resubmitted text; the
                // template is returned so a test can check its styling.
                return (collection["Items"][0]["Data"]["Title"] + ": " + collection["Items"][0]["Data"]["Message"], (string)collection["Template"]["data"][0]);
            }

            public (HttpStatusCode Status, string Body) Call(string path, string apiKey, string body = null)
            {
                var request = WebRequest.CreateHttp(_url + path);
                // Allows 60 s, since Source waits for the monitor's first run.
                request.Timeout = 60000;
                if (apiKey != null)
                    request.Headers.Add("X-ApiKey", apiKey);
                if (body != null)
                {
                    // A body turns the call into a POST; calls without one stay GET.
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

        /// <summary>
        /// As ClassicDomain.Create, with the host started there first as its program: the agent keeps
        /// its result file beside the entry assembly. Outside mono-service the service path only says
        /// so and returns.
        /// </summary>
        private static T Create<T>(string folder, string settingsFile, string serviceModel) where T : MarshalByRefObject
        {
            var config = Path.Combine(folder, "app.config");
            // The settings path goes into appSettings as SettingsFile, beside the endpoint and
            // ClassicDomain's binding redirects.
            File.WriteAllText(config, $"<configuration><appSettings><add key=\"SettingsFile\" value=\"{settingsFile}\"/></appSettings>{serviceModel}{ClassicDomain.BindingRedirects}</configuration>");
            // The new domain loads assemblies from the test's own directory but reads this
            // app.config.
            var domain = AppDomain.CreateDomain(folder, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // ExecuteAssembly runs the host assembly's entry point and returns when it does.
            domain.ExecuteAssembly(typeof(LogicAppsHost).Assembly.Location);
            // The instance is created in the new domain and returned as a proxy.
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        public class HostRunner : MarshalByRefObject
        {
            private LogicAppsHost _host;

            public void Start()
            {
                _host = new LogicAppsHost();
                _host.Init();
            }

            public void Stop() => _host.Stop();
        }

        /// <summary>
        /// Runs the log work item once over the settings file, as its timer does.
        /// </summary>
        public class LogRunner : MarshalByRefObject
        {
            public void Run()
            {
                var settings = new ExtendedServiceSettings();
                // Reads the settings model from the file and maps it onto a fresh
                // ExtendedServiceSettings.
                ServiceApi.UpdateServiceSettingsFromModel(ref settings, ServiceApiBase.ReadFromSettingsFileJson<Gallerel.MonitoringAgent.LogicApps.Models.SettingsModel>());
                // A ref argument must be a variable of the parameter's exact type, so the settings
                // are held in an IServiceSettings local first.
                IServiceSettings serviceSettings = settings;
                new LogNow(ref serviceSettings).RunOnce();
            }
        }

        private sealed class LogNow : LogicAppsLogWorkItem
        {
            public LogNow(ref IServiceSettings settings) : base(60000, "test", ref settings)
            {
            }

            /// <summary>
            /// Exposes the base work item's Run for a single pass, without waiting for its timer.
            /// </summary>
            public void RunOnce() => Run();
        }
    }
}
