/*
 * Checks the Logic Apps agent from outside. Each test writes a settings file whose management,
 * authority and Log API endpoints all point at the loopback fake Azure, starts the agent in
 * another AppDomain through Create, and then drives it. Agent hosts the WCF service at a free
 * loopback port and talks to it over HTTP, while LogRunner runs the log work item once per call
 * against the same settings file. The assertions look at three places: the agent's answers, the
 * requests and log events the fake Azure recorded, and the settings file the agent writes back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Gallerel.Agent.LogicApps;
using Gallerel.Agent.LogicApps.Models;
using Gallerel.Agent.LogicApps.WorkerItems;
using Gallerel.Agent.LogicAppsHost;
using Gallerel.Classic.Tests.Service;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Newtonsoft.Json.Linq;
using FakeAzure = Gallerel.Classic.Tests.LogicApps.LogicAppsHostTests.FakeAzure;
using static Gallerel.Classic.Tests.LogicApps.LogicAppsHostTests;

namespace Gallerel.Classic.Tests.AgentLogicApps
{
    /// <summary>
    /// The Logic Apps agent 089 in its service host 033, each in its own AppDomain, against the
    /// loopback Azure of the 113 tests. The agent keeps runs.json and status.json in LogicApps
    /// beside the entry assembly, here the test's own folder, so each test starts without them.
    /// </summary>
    public class LogicAppsAgentTests : IDisposable
    {
        /// <summary>
        /// Call sends this as X-ApiKey; the first test shows that Source and Configuration answer
        /// 401 to another key or to none.
        /// </summary>
        private const string Key = "00000000-0000-0000-0000-000000000000";
        private const string Sub = "11111111-2222-3333-4444-555555555555";
        /// <summary>
        /// The resource path of the group's workflows, which prefixes every request to a Logic App
        /// below; it repeats Sub and the integration-rg group of the default settings.
        /// </summary>
        private const string Workflows = "/subscriptions/" + Sub + "/resourceGroups/integration-rg/providers/Microsoft.Logic/workflows";

        /// <summary>
        /// Records each request as one string of method, path with query, then the bearer token or
        /// form body, in the form the assertions match; Answer replaces the reply for a method and
        /// path.
        /// </summary>
        private readonly FakeAzure _azure = new FakeAzure();

        public LogicAppsAgentTests()
        {
            // xUnit builds a new instance for each test, so this delete runs before every one; it
            // is recursive because the folder holds files.
            var storage = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogicApps");
            if (Directory.Exists(storage))
                Directory.Delete(storage, true);
        }

        /// <summary>
        /// groups is spliced in verbatim as one or more properties of the subscription, so a caller
        /// can pass the 1.3 ResourceGroups array or the older single ResourceGroup string. Doubled
        /// braces are literal braces of the JSON. Every endpoint is _azure.Url, and log only
        /// switches Log.Enabled for the log work item.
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
                // IsAlive needs no key; a null key sends no header at all.
                Assert.Equal("true", agent.Call("IsAlive", null).Body);
                // Without the key, or with a random one, protected paths answer 401; with Key the
                // same host answers 200.
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Source", null).Status);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Configuration", Guid.NewGuid().ToString()).Status);
                Assert.Equal(HttpStatusCode.OK, agent.Call("Information", Key).Status);

                var configuration = agent.Call("Configuration", Key);
                Assert.Equal(HttpStatusCode.OK, configuration.Status);
                Assert.Contains("Azure Subscriptions", configuration.Body);

                // Version 1.1 named one resource group a subscription; the start rewrote it as 1.3.
                var saved = JObject.Parse(File.ReadAllText(agent.SettingsFile));
                Assert.Equal("1.3", (string)saved["Version"]);
                // The single ResourceGroup string of 1.1 became the first entry of a
                // ResourceGroups array.
                Assert.Equal("integration-rg", (string)saved["Subscriptions"][0]["ResourceGroups"][0]["Name"]);
            }
        }

        [Fact]
        public void SourceRatesEachLogicAppByItsStateAndItsFailedRuns()
        {
            // Only orders has a clear time, which becomes the lower bound of its failed-runs
            // filter checked below; empty-rg is the group named on the subscription's own entry.
            var groups = "\"ResourceGroups\":[{\"Name\":\"integration-rg\",\"LogicAppsSettings\":[{\"Name\":\"orders\",\"ClearDateTime\":\"2024-03-01T09:00:00Z\"}]},{\"Name\":\"legacy-rg\"},{\"Name\":\"empty-rg\"}]";
            using (var agent = new Agent(Settings(groups: groups)))
            {
                var source = agent.Source();
                // The key joins name and category, so each app has two entries: category 1 for its
                // state and 2 for its failed runs, while the subscription's checks come under 4.
                // ToDictionary throws on a repeated key, so a resource reported twice fails the
                // test.
                var resources = source["Resources"].ToDictionary(r => (string)r["Name"] + "#" + (int)r["CategoryId"], r => ((int)r["StatusCode"], (string)r["LogText"]));

                // Status 0 with empty text is the healthy case; the failed runs since the clear
                // time raise orders' category 2 to 2.
                Assert.Equal((0, ""), resources["orders#1"]);
                Assert.Equal((2, "One or more runs have failed."), resources["orders#2"]);
                // A disabled app and one in state NotSpecified both rate 2 on category 1, each
                // with its own text.
                Assert.Equal((2, "Disabled"), resources["billing#1"]);
                Assert.Equal((0, ""), resources["billing#2"]);
                Assert.Equal((2, "Logic app state is NotSpecified"), resources["broken#1"]);
                // Its runs could not be read.
                Assert.Equal((1, "Logic app does not yet have a run."), resources["broken#2"]);
                // A resource group without Logic Apps is reported on the subscription.
                Assert.Equal(3, resources["Integration Sub#4"].Item1);
                Assert.Contains("'empty-rg'", resources["Integration Sub#4"].Item2);
                // Applications are named subscription/group/app, the form the actions below must
                // use.
                Assert.Contains("Integration Sub/integration-rg/orders", source["Applications"].Select(a => (string)a["Name"]));

                // The failed runs are read from the clear time on, with the bearer token of the sign-in.
                Assert.Contains(_azure.Requests, r => r == $"GET {Workflows}/orders/runs?$filter=status%20eq%20%27Failed%27%20and%20startTime%20ge%202024-03-01T09%3A00%3A00.0000000Z&api-version=2016-06-01 Bearer tok-1");
                // The sign-in posts the client id and secret from the settings to the tenant's
                // v2.0 token path on the authority host.
                Assert.Contains(_azure.Requests, r => r == "POST /contoso/oauth2/v2.0/token client_id=monitor&client_secret=secret");
            }
        }

        [Fact]
        public void ActionsReachTheWorkflowInAzure()
        {
            using (var agent = new Agent(Settings()))
            {
                // Waits for the first monitor run, so the agent has read the apps before any
                // action names one.
                agent.Source();
                const string app = "Integration Sub/integration-rg/orders";

                // Action gives "Title: Message" from the first item of the answer's collection.
                Assert.Equal("Success: The Logic App 'orders' is now disabled", agent.Action("DisableLogicApp", "orders", app).Message);
                Assert.Contains(_azure.Requests, r => r == $"POST {Workflows}/orders/disable?api-version=2016-06-01 Bearer tok-1");

                // Resubmitting names the run's history under the manual trigger and uses a
                // different api-version from disable.
                Assert.Equal("Success: The Logic App Run 'r2' in Logic App 'orders' has been resubmitted", agent.Action("ResubmitLogicAppRun", "orders", app, "r2").Message);
                Assert.Contains(_azure.Requests, r => r == $"POST {Workflows}/orders/triggers/manual/histories/r2/resubmit?api-version=2016-10-01 Bearer tok-1");

                // From here the fake answers enabling with 409 and a Conflict error; the agent
                // still answers 200, but with an Error title and a template styled text-danger.
                _azure.Answer($"POST {Workflows}/orders/enable", 409, "{\"error\":{\"code\":\"Conflict\"}}");
                var refused = agent.Action("EnableLogicApp", "orders", app);
                Assert.StartsWith("Error: Unknown error", refused.Message);
                Assert.Contains("text-danger", refused.Template);

                // A raw Call with a body POSTs it: an empty or unknown applicationName is refused
                // with 400 rather than an Error item.
                Assert.Equal(HttpStatusCode.BadRequest, agent.Call("EnableLogicApp", Key, new JObject { ["resourceName"] = "orders", ["applicationName"] = "" }.ToString()).Status);
                Assert.Equal(HttpStatusCode.BadRequest, agent.Call("EnableLogicApp", Key, new JObject { ["resourceName"] = "orders", ["applicationName"] = "Integration Sub/integration-rg/unknown" }.ToString()).Status);

                // The failed-runs list is a GET with its parameters in the query string and the
                // application path escaped.
                var runs = JObject.Parse(agent.Call("ListFailedLogicAppRuns?resourceName=orders&categoryName=x&applicationName=" + Uri.EscapeDataString(app), Key).Body)["Collection"];
                // The first failed run is r2, the same run resubmitted above.
                Assert.Equal("r2", (string)runs["Items"][0]["Data"]["runs"][0]["Name"]);
                Assert.Contains("failed runs", (string)runs["Template"]["data"][0]);

                // Clearing keeps the time in the settings file, from which the next monitor run reads the failed runs.
                Assert.Equal("Clearing Logic App Runs", agent.Action("ClearLogicAppRuns", "orders", app).Message.Split(':')[0]);
                // The first LogicAppsSettings entry of the first group of the first subscription,
                // where clearing wrote orders.
                var cleared = JObject.Parse(File.ReadAllText(agent.SettingsFile))["Subscriptions"][0]["ResourceGroups"][0]["LogicAppsSettings"][0];
                Assert.Equal("orders", (string)cleared["Name"]);
                // DateTime.Parse turns a time ending in Z into local time, so ToUniversalTime
                // brings it back before it is compared with UtcNow.
                Assert.True(DateTime.UtcNow - DateTime.Parse((string)cleared["ClearDateTime"]).ToUniversalTime() < TimeSpan.FromMinutes(1));
            }
        }

        [Fact]
        public void LogWorkItemLogsEachFinishedRunOnceInOrder()
        {
            var folder = ClassicDomain.NewFolder();
            var settingsFile = Path.Combine(folder, "settings.json");
            File.WriteAllText(settingsFile, Settings(log: true));
            // The log work item needs only the settings file and no WCF endpoint, so Create gets
            // an empty service model.
            var runner = Create<LogRunner>(folder, settingsFile, "");

            // The Log API refuses r2 at first; r3 is still running. Runs older than a month are not logged.
            _azure.Answer($"GET {Workflows}/orders/runs", 200, Runs(Recent("r3", "Running", 10, null), Recent("r2", "Failed", 20, 19), Recent("r1", "Succeeded", 30, 29), Recent("r0", "Succeeded", 50000, 49999)));
            _azure.Answer("POST /api/LogEvent#track-r2", 500, "{}");
            // First run: r1 is accepted, and r2's event is answered with 500.
            runner.Run();
            _azure.Answer("POST /api/LogEvent#track-r2", 200, "{}");
            // Second run: r2 is sent again and accepted, while r1, already logged, is not sent
            // again.
            runner.Run();
            // r3 now has an end time, and r0 has left the list.
            _azure.Answer($"GET {Workflows}/orders/runs", 200, Runs(Recent("r3", "Succeeded", 10, 9), Recent("r2", "Failed", 20, 19), Recent("r1", "Succeeded", 30, 29)));
            // The third run sends only r3.
            runner.Run();

            // LogEvents keeps every post, refused ones too, so r2 appears twice; r1 goes before r2
            // although the list gives it after, so the older run comes first. LogStatus is 0 for
            // succeeded runs and -1 for failed ones.
            Assert.Equal(new[] { "track-r1 0", "track-r2 -1", "track-r2 -1", "track-r3 0" }, _azure.LogEvents.Select(e => $"{e["ApplicationInterchangeId"]} {e["LogStatus"]}").ToArray());
            Assert.Equal("orders", (string)_azure.LogEvents[0]["EndPointName"]);
            // The failed run's error code and message make its LogText.
            Assert.Equal("Run Failed. Code: ActionFailed. Message: An action failed.", (string)_azure.LogEvents[1]["LogText"]);
        }

        /// <summary>
        /// Runs after the test body, when each Agent's using block has already stopped its host.
        /// </summary>
        public void Dispose() => _azure.Dispose();

        /// <summary>
        /// Read once when the class is first used, so every Recent time counts back from the same
        /// instant.
        /// </summary>
        private static readonly DateTime Now = DateTime.UtcNow;

        /// <summary>
        /// Starts from Run of the shared host tests and replaces its fixed times with times
        /// relative to Now, to the second, with a literal Z. Example: startMinutesAgo 20 and
        /// endMinutesAgo 19 give a run started 20 minutes before Now and ended a minute later; a
        /// null end passes null to Run and sets no endTime.
        /// </summary>
        private static string Recent(string name, string status, int startMinutesAgo, int? endMinutesAgo)
        {
            var run = JObject.Parse(Run(name, status, "10:00", endMinutesAgo.HasValue ? "10:01" : null));
            run["properties"]["startTime"] = Now.AddMinutes(-startMinutesAgo).ToString("yyyy-MM-ddTHH:mm:ssZ");
            if (endMinutesAgo.HasValue)
                run["properties"]["endTime"] = Now.AddMinutes(-endMinutesAgo.Value).ToString("yyyy-MM-ddTHH:mm:ssZ");
            return run.ToString();
        }

        private sealed class Agent : IDisposable
        {
            private readonly HostRunner _runner;
            private readonly string _url;

            public Agent(string settings)
            {
                // The free loopback port becomes the WCF endpoint address in the service model
                // below and the base of every Call.
                _url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                var folder = ClassicDomain.NewFolder();
                SettingsFile = Path.Combine(folder, "settings.json");
                File.WriteAllText(SettingsFile, settings);
                // The serviceModel section binds ServiceApi with webHttpBinding at _url under
                // ILogicAppsContract; Create hands it to the new domain together with the settings
                // file.
                _runner = Create<HostRunner>(folder, SettingsFile,
                    $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.Agent.LogicApps.ServiceApi\"><endpoint address=\"{_url}\" binding=\"webHttpBinding\" contract=\"Gallerel.Agent.LogicApps.Contracts.ILogicAppsContract\"/></service></services></system.serviceModel>");
                // Builds the host and calls Init inside the new domain; Source then waits for the
                // monitor's first run.
                _runner.Start();
            }

            public string SettingsFile { get; }

            /// <summary>
            /// The Source, which answers once the monitor work item's first run is done.
            /// </summary>
            public JObject Source()
            {
                var answer = Call("Source", Key);
                Assert.Equal(HttpStatusCode.OK, answer.Status);
                return JObject.Parse(answer.Body);
            }

            public (string Message, string Template) Action(string name, string resourceName, string applicationName, string identifier = null)
            {
                // categoryName is fixed; identifier, naming the run for a resubmit, is sent only
                // when given.
                var body = new JObject { ["resourceName"] = resourceName, ["categoryName"] = "Logic App", ["applicationName"] = applicationName };
                if (identifier != null)
                    body["identifier"] = identifier;
                var answer = Call(name, Key, body.ToString());
                // Actions answer 200 even when they failed in Azure; the outcome is in the item's
                // Title.
                Assert.Equal(HttpStatusCode.OK, answer.Status);
                var collection = JObject.Parse(answer.Body)["Collection"];
                // Returns Title and Message joined by ": ", and the first line of the template
                // data.
                return (collection["Items"][0]["Data"]["Title"] + ": " + collection["Items"][0]["Data"]["Message"], (string)collection["Template"]["data"][0]);
            }

            public (HttpStatusCode Status, string Body) Call(string path, string apiKey, string body = null)
            {
                // The request is a GET unless a body is given.
                var request = WebRequest.CreateHttp(_url + path);
                // Sixty seconds, because Source answers only after the monitor's first run.
                request.Timeout = 60000;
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
                    // GetResponse throws WebException for 4xx and 5xx answers; the filter keeps
                    // those so their status reaches the caller, while a failure with no response,
                    // such as a refused connection, still throws.
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    response = (HttpWebResponse)ex.Response;
                }

                // Disposes the response whether it came from GetResponse or from the exception.
                using (response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return (response.StatusCode, reader.ReadToEnd());
            }

            public void Dispose() => _runner.Stop();
        }

        /// <summary>
        /// As ClassicDomain.Create, with the host then started there as its program, so the agent's
        /// storage lies beside the entry assembly (outside mono-service the service path only says
        /// so and returns). Started from inside, the host takes the assemblies the test already loaded.
        /// </summary>
        private static T Create<T>(string folder, string settingsFile, string serviceModel) where T : InHostDomain
        {
            var runner = ClassicDomain.Create<T>(folder, settingsFile, serviceModel);
            runner.StartHostProgram();
            return runner;
        }

        /// <summary>
        /// MarshalByRefObject: the test holds a proxy, and Start, Run and Stop execute inside the
        /// runner's own domain.
        /// </summary>
        public abstract class InHostDomain : MarshalByRefObject
        {
            /// <summary>
            /// ExecuteAssembly runs the host executable's entry point in the current domain, the
            /// runner's, and returns when that entry point returns.
            /// </summary>
            public void StartHostProgram() => AppDomain.CurrentDomain.ExecuteAssembly(typeof(LogicAppsHost).Assembly.Location);
        }

        public class HostRunner : InHostDomain
        {
            /// <summary>
            /// Set by Start; Stop needs a Start first.
            /// </summary>
            private LogicAppsHost _host;

            public void Start()
            {
                _host = new LogicAppsHost();
                _host.Init();
            }

            public void Stop() => _host.Stop();
        }

        /// <summary>
        /// Runs the log work item once over the settings file, as its timer does (it logs only while
        /// running).
        /// </summary>
        public class LogRunner : InHostDomain
        {
            public void Run()
            {
                // Filled by ref from the settings model that ReadFromSettingsFileJson reads.
                var settings = new ExtendedServiceSettings();
                ServiceApi.UpdateServiceSettingsFromModel(ref settings, ServiceApiBase.ReadFromSettingsFileJson<Gallerel.Agent.LogicApps.Models.SettingsModel>());
                IServiceSettings serviceSettings = settings;
                // An interval of an hour keeps the timer from starting a second run during the
                // test; RunNow starts the one run.
                var workItem = new LogicAppsLogWorkItem(3600000, "test", ref serviceSettings);
                // Registered with the controller before Start and removed after the run.
                workItem.workItemController.AddWorkItem(workItem);
                workItem.Start();
                workItem.RunNow();
                // Fails the test if the run has not completed within 60 seconds.
                Assert.True(workItem.CompletedRun.WaitOne(60000));
                workItem.workItemController.RemoveWorkItem(workItem);
                // Its thread ends after the stop and signals the controller's events; the next run adds to them.
                Assert.True(workItem.workItemController.StopEvent.Wait(60000));
            }
        }
    }
}
