/*
 * Integration tests that start the Azure agent's service host in a separate AppDomain and drive
 * its HTTP routes, while a loopback HttpListener stands in for the sign-in, management, storage,
 * Application Insights and gateway endpoints. Each test first registers canned answers on
 * FakeAzure. It then builds an Agent from settings JSON whose endpoints point at that listener,
 * and calls routes through Agent.Action or Agent.Call. Finally it checks the answer bodies, the
 * requests FakeAzure recorded and the settings file the host rewrites. Apart from HostRunner, a
 * MarshalByRefObject living in the host's domain for Start, RunNow and Stop, the tests reach the
 * host only over HTTP. xUnit builds a new instance of the test class for every test, so each test
 * gets its own FakeAzure, closed again in Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gallerel.Classic.Tests.Service;
using Gallerel.Agent.Azure.WorkerItems;
using Gallerel.Agent.AzureHost;
using Gallerel.Libraries.Service.WorkItems;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.AzureAgent
{
    /// <summary>
    /// The storage listing calls Azure.Core with a ReadOnlySpan signature; the host's domain runs from binaries of its own
    /// (ClassicDomain.Create, ownBinaries), so no other domain's bindings of System.Memory reach it.
    /// </summary>
    [CollectionDefinition(nameof(AzureHostTests), DisableParallelization = true)]
    public class AzureHostDomain
    {
    }

    /// <summary>
    /// The classic Azure agent's service host (087 over 036/Classic) in its own AppDomain, against a
    /// loopback listener that answers as the Azure sign-in and management API.
    /// </summary>
    [Collection(nameof(AzureHostTests))]
    public class AzureHostTests : IDisposable
    {
        /// <summary>
        /// API key the tests send in the X-ApiKey header. The first test shows that Source and
        /// Information answer Unauthorized without it or with a random GUID, and an action route
        /// called without a key is refused the same way.
        /// </summary>
        private const string Key = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Subscription id written into the settings and echoed back by FakeAzure's subscription
        /// list and its resource group id, so the host can match what Azure lists to what it is
        /// configured for.
        /// </summary>
        private const string Sub = "11111111-2222-3333-4444-555555555555";
        /// <summary>
        /// Resource group id built from Sub, which FakeAzure reports for the group named
        /// integration-rg. Most registered answer paths start with it. In action routes the same
        /// group is addressed as Integration/integration-rg, that is, the subscription's
        /// DisplayName from the settings and then the group name.
        /// </summary>
        private const string Group = "/subscriptions/" + Sub + "/resourceGroups/integration-rg";

        /// <summary>
        /// Created per test instance and closed in Dispose, so answers registered by one test never
        /// reach another. Its Url must exist before Settings can be built, because both endpoints
        /// in the settings point at it.
        /// </summary>
        private readonly FakeAzure _azure = new FakeAzure();

        /// <summary>
        /// Settings JSON with one subscription and one resource group, with ManagementEndpoint and
        /// AuthorityHost both set to the fake's Url so token and management calls land on the
        /// loopback listener. Tests extend it as text: Replace inserts keys before "AuthorityHost"
        /// or "ResourceGroups". Cutting the last three characters (the closing }]} of subscription,
        /// list and root) leaves the subscription open after its ResourceGroups array, so a
        /// Storages member can be appended with its own closing brackets.
        /// </summary>
        private string Settings() =>
            $"{{\"Environment\":\"Test\",\"Version\":\"2.0\",\"CultureInfo\":\"en-US\",\"Subscriptions\":[{{\"DisplayName\":\"Integration\",\"SubscriptionId\":\"{Sub}\",\"TenantId\":\"contoso\"," +
            $"\"ClientId\":\"monitor\",\"ClientSecret\":\"secret\",\"ManagementEndpoint\":\"{_azure.Url}\",\"AuthorityHost\":\"{_azure.Url}\",\"ResourceGroups\":[{{\"Name\":\"integration-rg\"}}]}}]}}";

        /// <summary>
        /// Only IsAlive may be called anonymously; every other call checked here needs the
        /// configured key.
        /// </summary>
        [Fact]
        public void HostAnswersIsAliveAndTheRestOnlyWithTheApiKey()
        {
            // Each Agent writes these settings into a fresh folder and starts a host on its own
            // port; leaving the using block stops that host.
            using (var agent = new Agent(Settings()))
            {
                // IsAlive is called with no key at all, and its body is the bare text true.
                Assert.Equal("true", agent.Call("IsAlive", null).Body);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Source", null).Status);
                // A well-formed GUID that is not the configured key is refused just like a missing
                // key.
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Information", Guid.NewGuid().ToString()).Status);
                // With the configured key the same route answers OK, so the refusals above come
                // from the key check alone.
                Assert.Equal(HttpStatusCode.OK, agent.Call("Information", Key).Status);
            }
        }

        /// <summary>
        /// The monitor work item reads the data factories from Azure, and Source then reports the
        /// factory as not operational.
        /// </summary>
        [Fact]
        public void SourceShowsTheDataFactoryReadFromAzureWithoutPipelines()
        {
            using (var agent = new Agent(Settings()))
            {
                // The work items run every 300 s; the first run is asked for as the service does.
                agent.RunNow(nameof(AzureResourceMonitorWorkItem));
                // No factory answer is registered, so df-036 comes from FakeAzure's fallback for a
                // path ending in /Microsoft.DataFactory/factories.
                var answer = agent.Call("Source", Key);
                Assert.Equal(HttpStatusCode.OK, answer.Status);
                // Single throws unless exactly one resource named df-036 is listed, so a duplicate
                // entry would fail the test here.
                var factory = JObject.Parse(answer.Body)["Resources"].Single(r => (string)r["Name"] == "df-036");

                Assert.Equal(23, (int)factory["CategoryId"]);
                Assert.Equal(1, (int)factory["StatusCode"]);
                // Every pipeline GET falls through to the fake's empty list. The host reports the
                // factory with status 1 and a log text starting with this phrase.
                Assert.StartsWith("Bad Configuration - Not operational", (string)factory["LogText"]);
                // Each recorded request ends with its Authorization header. This proves the
                // factory list was fetched with the token that the fake's token endpoint issued.
                Assert.Contains(_azure.Requests, r => r.StartsWith($"GET /subscriptions/{Sub}/providers/Microsoft.DataFactory/factories") && r.EndsWith("Bearer tok-036"));
                // The token request is recorded with only its client_ pairs, in the order they
                // were sent. An exact match therefore pins both credential values from the
                // settings and their order.
                Assert.Contains(_azure.Requests, r => r == "POST /contoso/oauth2/v2.0/token client_id=monitor&client_secret=secret");
            }
        }

        /// <summary>
        /// Resource details are read live from the management API. The subscription's Details merge
        /// Azure's groups with the monitored ones, and saving flips them in the settings file.
        /// </summary>
        [Fact]
        public void DetailsReadTheResourceFromAzureAndTheSubscriptionSavesItsMonitoredGroups()
        {
            // Topic answer with tags and an endpoint property; the host is expected to list these
            // properties as key/value pairs.
            _azure.Answer("GET", $"{Group}/providers/Microsoft.EventGrid/topics/orders",
                "{\"id\":\"" + Group + "/providers/Microsoft.EventGrid/topics/orders\",\"name\":\"orders\",\"location\":\"westeurope\",\"tags\":{\"team\":\"integration\"}," +
                "\"properties\":{\"endpoint\":\"https://orders.westeurope-1.eventgrid.azure.net/api/events\",\"provisioningState\":\"Succeeded\"}}");
            // A 404 with an error body, used to check that a missing resource surfaces as NotFound
            // rather than a server error.
            _azure.Answer("GET", $"{Group}/providers/Microsoft.EventGrid/topics/missing", "{\"error\":{\"code\":\"ResourceNotFound\"}}", 404);
            _azure.Answer("GET", $"/subscriptions/{Sub}", "{\"id\":\"/subscriptions/" + Sub + "\",\"subscriptionId\":\"" + Sub + "\",\"displayName\":\"Integration (Azure)\",\"state\":\"Enabled\"}");
            // Registered answers are looked up before the fallbacks, so this list with the extra
            // group other-rg replaces the fallback list of integration-rg alone.
            _azure.Answer("GET", $"/subscriptions/{Sub}/resourcegroups", "{\"value\":[{\"id\":\"" + Group + "\",\"name\":\"integration-rg\",\"location\":\"westeurope\"},{\"name\":\"other-rg\",\"location\":\"northeurope\"}]}");

            using (var agent = new Agent(Settings()))
            {
                // Details of a resource are routed by name, category and application; here the
                // application is subscription display name plus group.
                var topic = agent.Action("orders", "Event Grid Topic", "Integration/integration-rg", "Details");
                Assert.Equal(HttpStatusCode.OK, topic.Status);
                // Answers to action routes wrap their payload as Collection.Items[0].Data, which
                // every test below reads the same way.
                var data = JObject.Parse(topic.Body)["Collection"]["Items"][0]["Data"];
                Assert.Equal("orders", (string)data["Name"]);
                Assert.Contains(data["Properties"], p => (string)p["Key"] == "endpoint" && ((string)p["Value"]).StartsWith("https://orders."));
                // Besides the data, the page ships its template, whose first data entry iterates
                // over the Properties list.
                Assert.Contains("{{#Properties}}", (string)JObject.Parse(topic.Body)["Collection"]["Template"]["data"][0]);
                // The StartsWith ending in '?' shows that a query string, such as the api-version,
                // follows the resource path and that the call carried the bearer token.
                Assert.Contains(_azure.Requests, r => r.StartsWith($"GET {Group}/providers/Microsoft.EventGrid/topics/orders?") && r.EndsWith("Bearer tok-036"));
                Assert.Equal(HttpStatusCode.NotFound, agent.Action("missing", "Event Grid Topic", "Integration/integration-rg", "Details").Status);
                // Elsewhere matches no subscription DisplayName in the settings, so the route is
                // rejected before any call to Azure.
                Assert.Equal(HttpStatusCode.BadRequest, agent.Action("orders", "Event Grid Topic", "Elsewhere/integration-rg", "Details").Status);

                // A subscription is addressed by its display name alone, both as resource name and
                // as application.
                var groups = JObject.Parse(agent.Action("Integration", "Azure Subscription", "Integration", "Details").Body)["Collection"]["Items"][0]["Data"]["ResourceGroups"];
                // Only integration-rg is in the settings, so it alone is marked monitored.
                // other-rg comes only from Azure's list and is shown unmonitored.
                Assert.Equal(new[] { "integration-rg:True", "other-rg:False" }, groups.Select(g => $"{g["Name"]}:{g["IsMonitored"]}"));

                // An empty list of group names is refused with BadRequest.
                Assert.Equal(HttpStatusCode.BadRequest, agent.Action("Integration", "Azure Subscription", "Integration", "SaveMonitoredResourceGroups", "{\"ResourceGroupNames\":[]}").Status);
                var save = agent.Action("Integration", "Azure Subscription", "Integration", "SaveMonitoredResourceGroups", "{\"ResourceGroupNames\":[\"other-rg\"]}");
                // The body is passed as the assertion message, so a failed save shows the host's
                // error text.
                Assert.True(save.Status == HttpStatusCode.OK, save.Body);
                var saved = JObject.Parse(File.ReadAllText(agent.SettingsFile))["Subscriptions"][0]["ResourceGroups"];
                // After saving other-rg alone, the file keeps both groups but swaps their Enabled
                // flags: integration-rg false, other-rg true.
                Assert.Equal(new[] { "integration-rg:False", "other-rg:True" }, saved.Select(g => $"{g["Name"]}:{g["Enabled"]}"));
                // Action escapes the application name twice; this call escapes only the category.
                // Without a key it is still refused with Unauthorized before any routing result.
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call($"Azure/orders/Event%20Grid%20Topic/Integration/Details", null).Status);
            }
        }

        /// <summary>
        /// Web sites and web jobs are started, stopped or run through Azure, and triggered jobs
        /// show their history and output logs read from the fake.
        /// </summary>
        [Fact]
        public void WebSitesAndWebJobsStartStopRunAndShowTheirHistoryAndOutputFromAzure()
        {
            // Site path shared by the stop, web job and history answers below.
            var site = $"{Group}/providers/Microsoft.Web/sites/shop";
            _azure.Answer("POST", $"{site}/stop", "{}");
            _azure.Answer("POST", $"{site}/continuouswebjobs/feeder/start", "{}");
            // The run answer uses 202 rather than 200; the host still reports the run as asked
            // for.
            _azure.Answer("POST", $"{site}/triggeredwebjobs/nightly/run", "{}", 202);
            // The triggered job's metadata provides run_command, which the history page shows as
            // Command.
            _azure.Answer("GET", $"{site}/triggeredwebjobs/nightly", "{\"id\":\"" + site + "/triggeredwebjobs/nightly\",\"name\":\"shop/nightly\",\"properties\":{\"name\":\"nightly\",\"run_command\":\"run.cmd\",\"status\":\"Ready\"}}");
            // Two runs, the older one listed first, each with an output_url pointing back at the
            // fake so the log download also hits the listener.
            _azure.Answer("GET", $"{site}/triggeredwebjobs/nightly/history", "{\"value\":[" +
                "{\"properties\":{\"id\":\"201\",\"name\":\"201\",\"status\":\"Success\",\"start_time\":\"2026-05-01T01:00:00Z\",\"end_time\":\"2026-05-01T01:02:00Z\",\"output_url\":\"" + _azure.Url + "scm/nightly/201/output_log.txt\"}}," +
                "{\"properties\":{\"id\":\"202\",\"name\":\"202\",\"status\":\"Failed\",\"start_time\":\"2026-05-02T01:00:00Z\",\"end_time\":\"2026-05-02T01:00:30Z\",\"output_url\":\"" + _azure.Url + "scm/nightly/202/output_log.txt\"}}]}");
            // Answer lower-cases its path and Serve lower-cases the request path, so these keys
            // match however the host spells the path.
            _azure.Answer("GET", "/scm/nightly/201/output_log.txt", "copied 12 orders");
            _azure.Answer("GET", "/scm/nightly/202/output_log.txt", "database timeout");

            using (var agent = new Agent(Settings()))
            {
                // The stop POST gets the registered 200, and the host answers with a confirmation
                // text.
                Assert.Contains("was asked to stop", agent.Action("shop", "Web Site - Web App", "Integration/integration-rg", "Stop", post: true).Body);
                // Azure answers 404 for the start of a site it does not know: the Exception template says so.
                Assert.Contains("could not start", agent.Action("gone", "Web Site - Web App", "Integration/integration-rg", "Start", post: true).Body);
                // Start is not offered for an Event Grid topic, so the route answers BadRequest.
                Assert.Equal(HttpStatusCode.BadRequest, agent.Action("orders", "Event Grid Topic", "Integration/integration-rg", "Start", post: true).Status);

                // Web job operations are top-level routes, not Action routes. They take a JSON
                // body naming the job, its category and an application whose third segment is the
                // site.
                string WebJob(string operation, string name, string category) => agent.Call(operation, Key, "POST",
                    new JObject { ["resourceName"] = name, ["categoryName"] = category, ["applicationName"] = "Integration/integration-rg/shop" }.ToString()).Body;
                Assert.Contains("was asked to start", WebJob("StartWebJob", "feeder", "Web Job - Continuous"));
                Assert.Contains("was asked to run", WebJob("RunWebJob", "nightly", "Web Job - Triggered"));
                // An empty resourceName is rejected with an argument message before any request
                // reaches Azure.
                Assert.Contains("Argument for", WebJob("StopWebJob", "", "Web Job - Continuous"));

                var history = JObject.Parse(agent.Action("nightly", "Web Job - Triggered", "Integration/integration-rg/shop", "History/Page/1").Body)["Collection"]["Items"][0]["Data"];
                Assert.Equal("run.cmd", (string)history["Command"]);
                // Rows come out newest first (202 before 201), although the fake lists 201 first.
                Assert.Equal(new[] { "202:Failed", "201:Success" }, history["Rows"].Select(r => $"{r["Name"]}:{r["Status"]}"));

                // Row index 1 is run 201 in that order; its FullPath, escaped into the query
                // string, picks that run's output, which comes back Base64-encoded in Content.
                var output = agent.Call($"DownloadWebJobOutput?resourceName=nightly&categoryName=Web%20Job%20-%20Triggered&applicationName=Integration%2Fintegration-rg%2Fshop&identifier={Uri.EscapeDataString((string)history["Rows"][1]["FullPath"])}", Key);
                Assert.Equal("copied 12 orders", Encoding.UTF8.GetString(Convert.FromBase64String((string)JObject.Parse(output.Body)["Collection"]["Items"][0]["Data"]["Content"])));
                var all = agent.Call("DownloadAllWebJobOutput?resourceName=nightly&categoryName=Web%20Job%20-%20Triggered&applicationName=Integration%2Fintegration-rg%2Fshop", Key);
                var text = Encoding.UTF8.GetString(Convert.FromBase64String((string)JObject.Parse(all.Body)["Collection"]["Items"][0]["Data"]["Content"]));
                // The combined output follows the history order, so the failed run's text precedes
                // the successful run's.
                Assert.True(text.IndexOf("database timeout") < text.IndexOf("copied 12 orders"), text);
                // The exact record shows the stop went to the site path with an api-version query
                // and the bearer token.
                Assert.Contains(_azure.Requests, r => r == $"POST {site}/stop?api-version=2024-04-01 Bearer tok-036");
            }
        }

        /// <summary>
        /// Function actions: switching off, execution history from Application Insights, key
        /// management, a test invocation and clearing failed executions.
        /// </summary>
        [Fact]
        public void FunctionsAreSwitchedTestedAndTheirExecutionsKeysAndFailuresShownFromAzure()
        {
            var site = $"{Group}/providers/Microsoft.Web/sites/fn-036";
            // The disable call is a PUT on the function's state property, whose body is checked
            // below.
            _azure.Answer("PUT", $"{site}/functions/ingest/properties/state", "{}");
            // The app settings and the component list share the instrumentation key. The queries
            // then go to the component's AppId path, app-036.
            _azure.Answer("POST", $"{site}/config/appsettings/list", "{\"properties\":{\"APPINSIGHTS_INSTRUMENTATIONKEY\":\"ik-036\"}}");
            _azure.Answer("GET", $"/subscriptions/{Sub}/providers/Microsoft.Insights/components", "{\"value\":[{\"id\":\"" + Group + "/providers/Microsoft.Insights/components/ai-036\",\"name\":\"ai-036\",\"properties\":{\"AppId\":\"app-036\",\"InstrumentationKey\":\"ik-036\"}}]}");
            // Query result in table form: named columns and string rows, newest first, which the
            // host maps to history rows.
            _azure.Answer("POST", "/v1/apps/app-036/query", "{\"tables\":[{\"name\":\"PrimaryResult\",\"columns\":[{\"name\":\"timestamp\"},{\"name\":\"id\"},{\"name\":\"success\"},{\"name\":\"resultCode\"},{\"name\":\"duration\"},{\"name\":\"operation_Id\"},{\"name\":\"invocationId\"}]," +
                "\"rows\":[[\"2026-05-02T10:00:00Z\",\"r2\",\"False\",\"500\",\"812\",\"op-2\",\"inv-2\"],[\"2026-05-02T09:00:00Z\",\"r1\",\"True\",\"200\",\"95\",\"op-1\",\"inv-1\"]]}]}");
            _azure.Answer("POST", $"{site}/functions/ingest/listkeys", "{\"default\":\"key-1\",\"ops\":\"key-2\"}");
            _azure.Answer("DELETE", $"{site}/functions/ingest/keys/ops", "{}");
            // The invoke_url_template points at the fake, so the test invocation lands on
            // /api/ingest; test_data is a JSON string the Execute page shows.
            _azure.Answer("GET", $"{site}/functions/ingest", "{\"id\":\"" + site + "/functions/ingest\",\"name\":\"fn-036/ingest\",\"properties\":{\"name\":\"ingest\",\"invoke_url_template\":\"" + _azure.Url + "api/ingest\"," +
                "\"test_data\":\"{\\\"orders\\\":3}\",\"config\":{\"bindings\":[{\"type\":\"httpTrigger\",\"authLevel\":\"function\",\"methods\":[\"post\"]}]}}}");
            _azure.Answer("POST", "/api/ingest", "accepted 3 orders");
            const string App = "Integration/integration-rg/fn-036";

            // Adds an ApplicationInsightsEndpoint pointing at the fake by inserting it before
            // AuthorityHost; without it the query calls would not reach the listener.
            using (var agent = new Agent(Settings().Replace("\"AuthorityHost\"", $"\"ApplicationInsightsEndpoint\":\"{_azure.Url}\",\"AuthorityHost\"")))
            {
                Assert.Contains("to disable the function 'ingest'", agent.Action("ingest", "Function", App, "Disable", post: true).Body);
                // Bodies holds method, path without query, and body, so this checks that the PUT
                // carried the disabled state.
                Assert.Contains(_azure.Bodies, b => b.StartsWith($"PUT {site}/functions/ingest/properties/state ") && b.Contains("disabled"));

                var history = JObject.Parse(agent.Action("ingest", "Function", App, "History/Page/1").Body)["Collection"]["Items"][0]["Data"];
                Assert.Equal(new[] { "inv-2:False:500", "inv-1:True:200" }, history["Rows"].Select(r => $"{r["InvocationId"]}:{r["Status"]}:{r["StatusCode"]}"));
                // The history query looks back 15 minutes and filters by operation name with a
                // case-insensitive =~ match.
                Assert.Contains(_azure.Bodies, b => b.StartsWith("POST /v1/apps/app-036/query ") && b.Contains("ago(15m)") && b.Contains("operation_Name =~ 'ingest'"));

                var keys = JObject.Parse(agent.Action("ingest", "Function", App, "AzureFunctionApp/ManageFunctionKeys").Body)["Collection"]["Items"][0]["Data"]["Keys"];
                // Both key names from listkeys are listed in the order Azure returned them.
                Assert.Equal(new[] { "default", "ops" }, keys.Select(k => (string)k["Name"]));
                Assert.Contains("delete the key 'ops'", agent.Action("ingest", "Function", App, "AzureFunctionApp/DeleteFunctionKey", "{\"keyName\":\"ops\"}").Body);

                // Called without data this is a GET that only shows the function's test data for
                // editing.
                var test = JObject.Parse(agent.Action("ingest", "Function", App, "AzureFunctionApp/Execute/Invoke").Body)["Collection"]["Items"][0]["Data"];
                Assert.Equal("{\"orders\":3}", (string)test["TestData"]);
                // With data it posts the chosen method, body and key, and the host invokes the
                // function URL.
                var run = JObject.Parse(agent.Action("ingest", "Function", App, "AzureFunctionApp/Execute/Invoke", "{\"HttpMethod\":\"POST\",\"Body\":\"{\\\"orders\\\":3}\",\"FunctionKey\":\"key-1\"}").Body)["Collection"]["Items"][0]["Data"];
                Assert.Equal("200:accepted 3 orders", $"{run["StatusCode"]}:{run["Body"]}");
                // An exact match: the body is forwarded unchanged to the invoke URL.
                Assert.Contains(_azure.Bodies, b => b == "POST /api/ingest {\"orders\":3}");

                Assert.Contains("no longer counts failed executions", agent.Action("ingest", "Function - Failed Execution", App, "ExecuteClearAllFailedFunctions", "{}").Body);
                var cleared = JObject.Parse(File.ReadAllText(agent.SettingsFile))["Subscriptions"][0]["Functions"]["SpecificFunctions"][0];
                // Clearing failed executions writes a SpecificFunctions entry naming function,
                // site and group in the settings file.
                Assert.Equal("ingest/fn-036/integration-rg", $"{cleared["Name"]}/{cleared["WebSite"]}/{cleared["ResourceGroupName"]}");
                // The clear time is set, and it drives the shortened lookback checked next.
                Assert.NotNull((DateTime?)cleared["ClearDateTimeUTC"]);
                var failed = JObject.Parse(agent.Action("ingest", "Function - Failed Execution", App, "AzureFunctionApp/ListFailedFunctions/Page/1").Body)["Collection"]["Items"][0]["Data"];
                // Right after the clear the failed list looks back only 1 minute, and the query
                // matches: ago(1m) with a success =~ 'false' filter.
                Assert.Equal(1, (int)failed["SelectedLookBackTimeSpanValue"]);
                Assert.Contains(_azure.Bodies, b => b.StartsWith("POST /v1/apps/app-036/query ") && b.Contains("ago(1m)") && b.Contains("success =~ 'false'"));

                // Answer replaces the earlier query answer under the same key, so requests from
                // here on get log lines instead of executions.
                _azure.Answer("POST", "/v1/apps/app-036/query", "{\"tables\":[{\"columns\":[{\"name\":\"timestamp\"},{\"name\":\"message\"},{\"name\":\"logLevel\"}],\"rows\":[[\"2026-05-02T10:00:01Z\",\"Order 17 rejected\",\"Error\"]]}]}");
                // The run log is addressed by operation and invocation ids in the route.
                var log = JObject.Parse(agent.Action("ingest", "Function", App, "AzureFunctionApp/GetFunctionRunLog/operation_Id/op-2/invocation_Id/inv-2/Page/1").Body)["Collection"]["Items"][0]["Data"];
                Assert.Equal("Error:Order 17 rejected", $"{log["Lines"][0]["Level"]}:{log["Lines"][0]["Message"]}");
            }
        }

        /// <summary>
        /// Blob containers are listed with age-based status, blobs deleted, queue messages posted,
        /// and container and queue thresholds saved to the settings.
        /// </summary>
        [Fact]
        public void StorageListsRatesDeletesPostsAndSavesTheItemsOfItsContainersAndQueues()
        {
            // Both times use the "R" (RFC 1123) format that storage listings carry, one 3 days old
            // and one 5 minutes old.
            var old = DateTime.UtcNow.AddDays(-3).ToString("R");
            var fresh = DateTime.UtcNow.AddMinutes(-5).ToString("R");
            // One blob entry of a list answer, with the given time as both creation and
            // last-modified time.
            string Blob(string name, string modified) => $"<Blob><Name>{name}</Name><Properties><Creation-Time>{modified}</Creation-Time><Last-Modified>{modified}</Last-Modified><Etag>0x1</Etag><Content-Length>42</Content-Length><BlobType>BlockBlob</BlobType></Properties></Blob>";
            // Requests without a comp query match plain path keys, so a GET of the container
            // itself gets 200 with an empty body.
            _azure.Answer("GET", "/st036/inbox", "");
            // Matched by the comp=list key that Serve tries first. late.json precedes new.json
            // here, and the empty NextMarker ends the listing.
            _azure.Answer("GET", "/st036/inbox?comp=list", $"<?xml version=\"1.0\" encoding=\"utf-8\"?><EnumerationResults ServiceEndpoint=\"{_azure.Url}st036/\" ContainerName=\"inbox\"><Blobs>{Blob("late.json", old)}{Blob("new.json", fresh)}</Blobs><NextMarker /></EnumerationResults>");
            // The delete of late.json answers 202; the DELETE for gone.json has no answer and gets
            // the fake's 404.
            _azure.Answer("DELETE", "/st036/inbox/late.json", "", 202);
            // A metadata GET on the queue gets 200 with an empty body.
            _azure.Answer("GET", "/st036/orders?comp=metadata", "");
            // The enqueue answer is a 201 with a message list, which the queue client reads after
            // posting.
            _azure.Answer("POST", "/st036/orders/messages", "<?xml version=\"1.0\" encoding=\"utf-8\"?><QueueMessagesList><QueueMessage><MessageId>m-1</MessageId><InsertionTime>" + fresh + "</InsertionTime><ExpirationTime>" + fresh + "</ExpirationTime><PopReceipt>p-1</PopReceipt><TimeNextVisible>" + fresh + "</TimeNextVisible></QueueMessage></QueueMessagesList>", 201);
            _azure.Answer("GET", $"{Group}/providers/Microsoft.Storage/storageAccounts/st036", "{\"id\":\"" + Group + "/providers/Microsoft.Storage/storageAccounts/st036\",\"name\":\"st036\",\"location\":\"westeurope\"}");
            // Both storage endpoints point at the fake under /st036. The container warns after 1
            // hour (01:00:00) and errors after 1 day (1.00:00:00).
            var storage = $",\"Storages\":[{{\"Enabled\":true,\"Name\":\"st036\",\"ConnectionString\":\"DefaultEndpointsProtocol=http;AccountName=st036;AccountKey=aTU1;BlobEndpoint={_azure.Url}st036;QueueEndpoint={_azure.Url}st036\"," +
                "\"BlobContainers\":[{\"DisplayName\":\"Inbox\",\"Name\":\"inbox\",\"Filter\":\".*\",\"WarningTimeSpan\":\"01:00:00\",\"ErrorTimeSpan\":\"1.00:00:00\"}]}]}]}";
            const string App = "Integration/integration-rg/st036";

            // Cuts the closing }]} of Settings and appends the Storages member, which closes
            // subscription, list and root itself.
            using (var agent = new Agent(Settings().Substring(0, Settings().Length - 3) + storage))
            {
                var inbox = agent.Action("Inbox", "Storage - Blob Container", App, "AzureStorage/Files/Page/1");
                Assert.True(inbox.Status == HttpStatusCode.OK, inbox.Body);
                var blobs = JObject.Parse(inbox.Body)["Collection"]["Items"][0]["Data"]["Blobs"];
                // Worked case: new.json is 5 minutes old, under the 1-hour warning, so status 0.
                // late.json is 3 days old, past the 1-day error, so status 2. The listing order is
                // reversed, so newest comes first.
                Assert.Equal(new[] { "/st036/inbox/new.json:0", "/st036/inbox/late.json:2" }, blobs.Select(b => $"{b["FullPath"]}:{b["StatusCode"]}"));

                // blobs[1] is late.json in that order; its FullPathEncoded value serves as the
                // identifier of the item to delete.
                var deleted = agent.Action("Inbox", "Storage - Blob Container", App, "AzureStorage/DeleteStorageItem", new JObject { ["identifier"] = blobs[1]["FullPathEncoded"] }.ToString()).Body;
                Assert.True(deleted.Contains("was deleted"), deleted);
                // Here the data is the bare name, not JSON. The DELETE finds no answer, gets 404,
                // and the host reports that the item could not be deleted.
                Assert.Contains("could not be deleted", agent.Action("Inbox", "Storage - Blob Container", App, "AzureStorage/DeleteStorageItem", "gone.json").Body);

                Assert.Contains("was posted", agent.Action("orders", "Storage - Queue", App, "AzureEventHub/PostMessage", "{\"message\":\"hello 036\"}").Body);
                // The posted message travels as XML with its text in MessageText.
                Assert.Contains(_azure.Bodies, b => b.StartsWith("POST /st036/orders/messages ") && b.Contains("<MessageText>hello 036</MessageText>"));

                // The C# literal \\\\.json$ becomes \\.json$ in JSON and the regex \.json$ as a
                // value, which is what the saved file shows below.
                Assert.Equal(HttpStatusCode.OK, agent.Action("Inbox", "Storage - Blob Container", App, "AzureStorage/SaveSpecificBlob", "{\"Name\":\"inbox\",\"Filter\":\"\\\\.json$\",\"WarningTimeSpan\":\"00:30:00\",\"ErrorTimeSpan\":\"02:00:00\"}").Status);
                Assert.Equal(HttpStatusCode.OK, agent.Action("orders", "Storage - Queue", App, "ServiceBus/SaveSpecificQueue", "{\"Enabled\":true,\"WarningLimit\":5,\"ErrorLimit\":10}").Status);
                // Data that is not JSON is refused with BadRequest.
                Assert.Equal(HttpStatusCode.BadRequest, agent.Action("orders", "Storage - Queue", App, "ServiceBus/SaveSpecificQueue", "not json").Status);
                var saved = JObject.Parse(File.ReadAllText(agent.SettingsFile))["Subscriptions"][0]["Storages"][0];
                Assert.Equal("Inbox:\\.json$:00:30:00", $"{saved["BlobContainers"][0]["DisplayName"]}:{saved["BlobContainers"][0]["Filter"]}:{saved["BlobContainers"][0]["WarningTimeSpan"]}");
                // Saving a queue creates a SpecificQueues entry under Queue with the given limits.
                Assert.Equal("orders:5:10", $"{saved["Queue"]["SpecificQueues"][0]["Name"]}:{saved["Queue"]["SpecificQueues"][0]["WarningLimit"]}:{saved["Queue"]["SpecificQueues"][0]["ErrorLimit"]}");
            }
        }

        /// <summary>
        /// An ErrorLimit of -1 on the queue settings means no error state: the detail page reports
        /// status 0.
        /// </summary>
        [Fact]
        public void AQueueWhoseErrorLimitIsOffIsNoErrorOnItsDetailPage()
        {
            _azure.Answer("GET", "/st036/orders?comp=metadata", "");
            _azure.Answer("GET", $"{Group}/providers/Microsoft.Storage/storageAccounts/st036", "{\"id\":\"" + Group + "/providers/Microsoft.Storage/storageAccounts/st036\",\"name\":\"st036\",\"location\":\"westeurope\"}");
            // Queue thresholds at storage level, warning at 10 and error limit -1, with no blob
            // containers configured.
            var storage = $",\"Storages\":[{{\"Enabled\":true,\"Name\":\"st036\",\"ConnectionString\":\"DefaultEndpointsProtocol=http;AccountName=st036;AccountKey=aTU1;BlobEndpoint={_azure.Url}st036;QueueEndpoint={_azure.Url}st036\",\"Queue\":{{\"WarningLimit\":10,\"ErrorLimit\":-1}}}}]}}]}}";

            using (var agent = new Agent(Settings().Substring(0, Settings().Length - 3) + storage))
            {
                var page = agent.Action("orders", "Storage - Queue", "Integration/integration-rg/st036", "AzureStorage/Files/Page/1");
                Assert.True(page.Status == HttpStatusCode.OK, page.Body);
                // With the error limit off and no messages in the fake, the page's status stays 0.
                Assert.Equal(0, (int)JObject.Parse(page.Body)["Collection"]["Items"][0]["Data"]["StatusCode"]);
            }
        }

        /// <summary>
        /// Pipeline history, rerun of a failed run, ignoring earlier failures and saving
        /// per-pipeline thresholds.
        /// </summary>
        [Fact]
        public void DataFactoryPipelinesShowTheirRunsRerunAndIgnoreTheFailedOnes()
        {
            var factory = $"{Group}/providers/Microsoft.DataFactory/factories/df-036";
            // One run as JSON. It started minutesAgo minutes before now and ended one minute
            // later, matching durationInMs 60000; times use the round-trip "o" format.
            string Run(string id, string status, int minutesAgo) => "{\"runId\":\"" + id + "\",\"runGroupId\":\"" + id + "\",\"pipelineName\":\"copy\",\"status\":\"" + status + "\",\"message\":\"" + status + " run\"," +
                "\"runStart\":\"" + DateTime.UtcNow.AddMinutes(-minutesAgo).ToString("o") + "\",\"runEnd\":\"" + DateTime.UtcNow.AddMinutes(1 - minutesAgo).ToString("o") + "\",\"durationInMs\":60000,\"lastUpdated\":\"" + DateTime.UtcNow.ToString("o") + "\",\"invokedBy\":{\"name\":\"Manual\"}}";
            // run-2 succeeded 5 minutes ago and run-1 failed 10 minutes ago, both inside the
            // 15-minute lookback shown below.
            var runs = "{\"value\":[" + Run("run-2", "Succeeded", 5) + "," + Run("run-1", "Failed", 10) + "]}";
            // The same runs are answered on both the double-slash and the single-slash spelling of
            // the factory path, so either request form gets them.
            _azure.Answer("POST", $"{Group}/providers//Microsoft.DataFactory/factories/df-036/queryPipelineRuns", runs);
            _azure.Answer("POST", $"{factory}/queryPipelineRuns", runs);
            // The rerun answer names run-3, which the host echoes in its message.
            _azure.Answer("POST", $"{factory}/pipelines/copy/createRun", "{\"runId\":\"run-3\"}");
            const string App = "Integration/integration-rg/df-036";

            using (var agent = new Agent(Settings()))
            {
                var history = agent.Action("copy", "Data Factory Pipeline", App, "History/Page/1");
                Assert.True(history.Status == HttpStatusCode.OK, history.Body);
                var data = JObject.Parse(history.Body)["Collection"]["Items"][0]["Data"];
                Assert.Equal(new[] { "run-2:Succeeded", "run-1:Failed" }, data["Runs"].Select(r => $"{r["RunId"]}:{r["Status"]}"));
                // The note reflects the lookback used for the run query, here 15 minutes.
                Assert.Equal("Runs of the last 15 minutes", (string)data["LookBackInTimeNote"]);
                Assert.Contains(_azure.Bodies, b => b.Contains("queryPipelineRuns") && b.Contains("copy"));

                Assert.Contains("runs again as 'run-3'", agent.Action("copy", "Data Factory Pipeline - Failed Run", App, "AzureDataFactory/Rerun", "{\"runId\":\"run-1\"}").Body);
                // The rerun must reference the failed run and ask for recovery; isRecovery is
                // checked lower-cased so its casing may vary. All requests are joined as the
                // failure message.
                Assert.True(_azure.Requests.Any(r => r.StartsWith($"POST {factory}/pipelines/copy/createRun?") && r.Contains("referencePipelineRunId=run-1") && r.ToLowerInvariant().Contains("isrecovery=true")), string.Join("\n", _azure.Requests));

                Assert.Contains("no longer counts runs before", agent.Action("copy", "Data Factory Pipeline - Failed Run", App, "AzureDataFactory/IgnorePreviousFailedRuns", "{}").Body);
                Assert.Equal(HttpStatusCode.OK, agent.Action("copy", "Data Factory Pipeline", App, "AzureDataFactory/SaveSpecificDataFactoryPipeline", "{\"UseGlobalThresholds\":false,\"DurationWarning\":30000}").Status);
                // Single: ignoring failures and saving thresholds share one SpecificPipelines
                // entry for copy in df-036, so a second entry would fail here.
                var saved = JObject.Parse(File.ReadAllText(agent.SettingsFile))["Subscriptions"][0]["DataFactories"]["SpecificPipelines"].Single();
                Assert.Equal("copy/df-036/integration-rg/False/30000", $"{saved["Name"]}/{saved["DataFactoryName"]}/{saved["ResourceGroupName"]}/{saved["UseGlobalThresholds"]}/{saved["DurationWarning"]}");
                // The clear time written by IgnorePreviousFailedRuns survives the later thresholds
                // save.
                Assert.NotNull((DateTime?)saved["ClearDateTimeUTC"]);

                // The failed runs are looked for since they were ignored, not over the pipeline's lookback.
                var failed = JObject.Parse(agent.Action("copy", "Data Factory Pipeline - Failed Run", App, "History/Page/1").Body)["Collection"]["Items"][0]["Data"];
                // The clear was just set, so whole minutes since then round to 0 in the note.
                Assert.Equal("Runs of the last 0 minutes", (string)failed["LookBackInTimeNote"]);
                Assert.Contains(_azure.Bodies, b => b.Contains("queryPipelineRuns") && b.Contains("Failed"));
            }
        }

        /// <summary>
        /// A pipeline with no runs inside the lookback, under a global minimum of one run, is
        /// reported as an error by the monitor.
        /// </summary>
        [Fact]
        public void APipelineWithFewerRunsThanTheGlobalMinimumAndNoClearTimeIsAnError()
        {
            var factory = $"{Group}/providers/Microsoft.DataFactory/factories/df-036";
            // One pipeline, copy, with a single Wait activity; so the factory now has a pipeline,
            // unlike in the Source test.
            var pipelines = "{\"value\":[{\"id\":\"" + factory + "/pipelines/copy\",\"name\":\"copy\",\"properties\":{\"activities\":[{\"name\":\"wait\",\"type\":\"Wait\"}]}}]}";
            // Both path spellings are registered for the pipeline list and the empty run query, as
            // in the pipeline test above.
            _azure.Answer("GET", $"{Group}/providers//Microsoft.DataFactory/factories/df-036/pipelines", pipelines);
            _azure.Answer("GET", $"{factory}/pipelines", pipelines);
            _azure.Answer("POST", $"{Group}/providers//Microsoft.DataFactory/factories/df-036/queryPipelineRuns", "{\"value\":[]}");
            _azure.Answer("POST", $"{factory}/queryPipelineRuns", "{\"value\":[]}");

            // Inserts DataFactories with MinExecutionCountError 1 before ResourceGroups, so the
            // subscription requires at least one run.
            using (var agent = new Agent(Settings().Replace("\"ResourceGroups\":", "\"DataFactories\":{\"MinExecutionCountError\":1},\"ResourceGroups\":")))
            {
                agent.RunNow(nameof(AzureResourceMonitorWorkItem));
                // CategoryId 24 picks the pipeline entry named copy among the listed resources.
                var pipeline = JObject.Parse(agent.Call("Source", Key).Body)["Resources"].Single(r => (string)r["Name"] == "copy" && (int)r["CategoryId"] == 24);

                Assert.Equal(2, (int)pipeline["StatusCode"]);
                // Zero runs against a minimum of 1 gives status 2 with this log text, since no
                // clear time is set.
                Assert.Equal("There are too few runs within the monitoring lookback period", (string)pipeline["LogText"]);
            }
        }

        /// <summary>
        /// Event hub pages read their properties from Azure, and Application Insights queries are
        /// listed, saved and run against the query endpoint.
        /// </summary>
        [Fact]
        public void EventHubsTakeMessagesAndApplicationInsightsRunTheirSavedQueries()
        {
            _azure.Answer("GET", $"{Group}/providers/Microsoft.EventHub/namespaces/ns-036/eventhubs/orders", "{\"id\":\"" + Group + "/providers/Microsoft.EventHub/namespaces/ns-036/eventhubs/orders\",\"name\":\"orders\",\"properties\":{\"partitionCount\":4,\"status\":\"Active\"}}");
            _azure.Answer("GET", $"{Group}/providers/Microsoft.Insights/components/ai-036", "{\"id\":\"" + Group + "/providers/Microsoft.Insights/components/ai-036\",\"name\":\"ai-036\",\"properties\":{\"AppId\":\"app-036\",\"InstrumentationKey\":\"ik-036\"}}");
            _azure.Answer("POST", "/v1/apps/app-036/query", "{\"tables\":[{\"name\":\"PrimaryResult\",\"columns\":[{\"name\":\"name\"},{\"name\":\"duration\"}],\"rows\":[[\"POST /orders\",\"1530\"]]}]}");
            // Adds the Application Insights endpoint and one saved query, Exceptions, before
            // AuthorityHost in the settings.
            var settings = Settings().Replace("\"AuthorityHost\"", $"\"ApplicationInsightsEndpoint\":\"{_azure.Url}\",\"ApplicationInsightsConfiguration\":{{\"Queries\":[{{\"DisplayName\":\"Exceptions\",\"ExecuteCommand\":\"exceptions | take 5\"}}]}},\"AuthorityHost\"");

            using (var agent = new Agent(settings))
            {
                // Without data this is a GET that shows the posting page along with the hub's
                // properties from Azure.
                var pageAnswer = agent.Action("orders", "Event Hub", "Integration/integration-rg/ns-036", "AzureEventHub/PostMessage");
                Assert.True(pageAnswer.Status == HttpStatusCode.OK, pageAnswer.Body);
                var page = JObject.Parse(pageAnswer.Body)["Collection"]["Items"][0]["Data"];
                // Numeric properties come out as strings: partitionCount 4 becomes "4".
                Assert.Contains(page["Properties"], p => (string)p["Key"] == "partitionCount" && (string)p["Value"] == "4");
                // An empty string is still data, so this is a POST with "data":"", and the host
                // refuses it as BadRequest.
                Assert.Equal(HttpStatusCode.BadRequest, agent.Action("orders", "Event Hub", "Integration/integration-rg/ns-036", "AzureEventHub/SendToEventHub", "").Status);

                const string App = "Integration/integration-rg";
                Assert.Equal(new[] { "Exceptions" }, JObject.Parse(agent.Action("ai-036", "Application Insights", App, "SaveEvents/Query").Body)["Collection"]["Items"][0]["Data"]["Queries"].Select(q => (string)q["DisplayName"]));
                // Saving adds the Slow query to the configured ones instead of replacing them, as
                // the next listing shows.
                Assert.Equal(HttpStatusCode.OK, agent.Action("ai-036", "Application Insights", App, "SaveEvents/Save", "{\"Description\":\"Order API\",\"Queries\":[{\"DisplayName\":\"Slow\",\"ExecuteCommand\":\"requests | where duration > 1000\"}]}").Status);
                Assert.Equal(new[] { "Exceptions", "Slow" }, JObject.Parse(agent.Action("ai-036", "Application Insights", App, "SaveEvents/Query").Body)["Collection"]["Items"][0]["Data"]["Queries"].Select(q => (string)q["DisplayName"]));

                var executed = agent.Action("ai-036", "Application Insights", App, "Slow/Execute", post: true);
                Assert.True(executed.Status == HttpStatusCode.OK, executed.Body);
                var result = JObject.Parse(executed.Body)["Collection"]["Items"][0]["Data"];
                // The query result's tables are passed through with Azure's own lower-case rows
                // key.
                Assert.Equal("POST /orders:1530", $"{result["Tables"][0]["rows"][0][0]}:{result["Tables"][0]["rows"][0][1]}");
                // The saved command text is sent unchanged in the query body.
                Assert.Contains(_azure.Bodies, b => b.StartsWith("POST /v1/apps/app-036/query ") && b.Contains("requests | where duration > 1000"));
                // A query name that is not saved answers BadRequest.
                Assert.Equal(HttpStatusCode.BadRequest, agent.Action("ai-036", "Application Insights", App, "Unknown/Execute", post: true).Status);
            }
        }

        /// <summary>
        /// API Management: APIs monitored on their own, listing and testing APIs through the
        /// gateway, logger save and delete, and certificate thresholds.
        /// </summary>
        [Fact]
        public void ApiManagementListsAndTestsItsApisKeepsItsLoggersAndTheApisMonitoredOnTheirOwn()
        {
            var service = $"{Group}/providers/Microsoft.ApiManagement/service/apim-036";
            // gatewayUrl points at the fake's /gw, so API test calls land on the listener.
            _azure.Answer("GET", service, "{\"id\":\"" + service + "\",\"name\":\"apim-036\",\"properties\":{\"gatewayUrl\":\"" + _azure.Url + "gw\"}}");
            _azure.Answer("GET", $"{service}/apis", "{\"value\":[{\"id\":\"" + service + "/apis/orders\",\"name\":\"orders\",\"properties\":{\"displayName\":\"Orders\",\"path\":\"orders\"}}," +
                "{\"id\":\"" + service + "/apis/billing\",\"name\":\"billing\",\"properties\":{\"displayName\":\"Billing\",\"path\":\"billing\"}}]}");
            _azure.Answer("GET", $"{service}/apis/orders", "{\"id\":\"" + service + "/apis/orders\",\"name\":\"orders\",\"properties\":{\"displayName\":\"Orders\",\"path\":\"orders\"}}");
            _azure.Answer("GET", $"{service}/apis/orders/operations", "{\"value\":[{\"name\":\"get-order\",\"properties\":{\"method\":\"GET\",\"urlTemplate\":\"/order/{id}\",\"templateParameters\":[{\"name\":\"id\",\"type\":\"string\"}]}}]}");
            // The gateway answer for the operation's template with id filled in as 17.
            _azure.Answer("GET", "/gw/orders/order/17", "order 17 shipped");
            _azure.Answer("PUT", $"{service}/loggers/ehlog", "{\"name\":\"ehlog\"}");
            _azure.Answer("DELETE", $"{service}/loggers/ehlog", "");
            const string App = "Integration/integration-rg/apim-036";

            using (var agent = new Agent(Settings()))
            {
                // Saving an API's config with empty data adds it to the APIs monitored on their
                // own.
                Assert.Contains("is monitored on its own", agent.Action("Orders (orders)", "API Management Service - API", App, "ApiManagement/ApiConfig/Save", "{}").Body);
                var apis = JObject.Parse(agent.Action("apim-036", "API Management Service", "Integration/integration-rg", "ApiManagement/APIDetailsOnPagination/Page/1/Apis").Body)["Collection"]["Items"][0]["Data"]["Apis"];
                // billing is listed before orders, although the fake lists orders first; only
                // orders was saved as monitored.
                Assert.Equal(new[] { "billing:False", "orders:True" }, apis.Select(a => $"{a["Name"]}:{a["IsMonitored"]}"));
                Assert.Contains("no longer monitored", agent.Action("Orders (orders)", "API Management Service - API", App, "ApiManagement/DeleteSpecificAPI/Api/orders").Body);
                // A second delete of the same API answers BadRequest, because it is no longer
                // monitored.
                Assert.Equal(HttpStatusCode.BadRequest, agent.Action("Orders (orders)", "API Management Service - API", App, "ApiManagement/DeleteSpecificAPI/Api/orders").Status);

                var operations = JObject.Parse(agent.Action("Orders (orders)", "API Management Service - API", App, "Test/1").Body)["Collection"]["Items"][0]["Data"]["Operations"];
                // The full URL is gateway plus API path plus URL template, with the template
                // parameter left unfilled.
                Assert.Equal($"get-order:{_azure.Url}gw/orders/order/{{id}}", $"{operations[0]["OperationName"]}:{operations[0]["FullRequestUrl"]}");
                var called = JObject.Parse(agent.Action("Orders (orders)", "API Management Service - API", App, "Test/Invoke",
                    "{\"OperationName\":\"get-order\",\"TemplateParameters\":[{\"Name\":\"id\",\"DefaultValue\":\"17\"}],\"Headers\":[{\"Name\":\"Ocp-Apim-Subscription-Key\",\"Value\":\"k-1\"}]}").Body)["Collection"]["Items"][0]["Data"];
                // TemplateParameters fill {id} with 17, so the call goes to /gw/orders/order/17
                // and returns the fake's 200 and text.
                Assert.Equal("200:order 17 shipped", $"{called["StatusCode"]}:{called["Body"]}");

                // The Create page proposes azureEventHub as the logger type.
                Assert.Equal("azureEventHub", (string)JObject.Parse(agent.Action("apim-036", "API Management Service", "Integration/integration-rg", "Create").Body)["Collection"]["Items"][0]["Data"]["LoggerType"]);
                Assert.Contains("'ehlog' of 'apim-036' was saved", agent.Action("apim-036", "API Management Service", "Integration/integration-rg", "ApiManagement/SaveLoggerConfig/Save",
                    "{\"Name\":\"ehlog\",\"Description\":\"to the hub\",\"CredentialName\":\"orders\",\"CredentialConnectionString\":\"Endpoint=sb://ns-036/\"}").Body);
                // The logger PUT carries that type and the connection string given in the save
                // data.
                Assert.Contains(_azure.Bodies, b => b.StartsWith($"PUT {service}/loggers/ehlog ") && b.Contains("\"loggerType\":\"azureEventHub\"") && b.Contains("\"connectionString\":\"Endpoint=sb://ns-036/\""));
                Assert.Contains("was deleted", agent.Action("ehlog", "API Management Service - Logger", App, "Delete", post: true).Body);

                Assert.Equal(HttpStatusCode.OK, agent.Action("apim-036", "API Management Service - Certificate", App, "ApiCertificate/SaveThresholds/Save", "{\"Enabled\":true,\"WarningLimit\":20,\"ErrorLimit\":5}").Status);
                var saved = JObject.Parse(File.ReadAllText(agent.SettingsFile))["Subscriptions"][0]["APIManagements"];
                // The service entry stays after the API delete but holds 0 specific
                // configurations, next to the saved certificate warning limit of 20.
                Assert.Equal("apim-036:0:20", $"{saved["Services"][0]["Name"]}:{saved["Services"][0]["SpecificConfigurations"].Count()}:{saved["Certificates"]["WarningLimit"]}");
            }
        }

        /// <summary>
        /// The Edit page lists a resource's monitoring fields with the route that saves them, and
        /// saves land in the category's own settings section.
        /// </summary>
        [Fact]
        public void EditShowsAResourcesMonitoringSettingsAndSaveWritesThemByCategory()
        {
            _azure.Answer("GET", $"{Group}/providers/Microsoft.Web/sites/shop", "{\"id\":\"" + Group + "/providers/Microsoft.Web/sites/shop\",\"name\":\"shop\",\"properties\":{\"state\":\"Running\"}}");

            using (var agent = new Agent(Settings()))
            {
                // Reads the Data of a resource's Edit page; the fields come as Key/Value pairs
                // with string values.
                JToken Fields(string name, string category, string app) => JObject.Parse(agent.Action(name, category, app, "Edit").Body)["Collection"]["Items"][0]["Data"];
                var certificates = Fields("Certificates", "Certificate", "Integration/integration-rg");
                Assert.Equal("Certificate/SaveThresholds/Save", (string)certificates["SaveRoute"]);
                // Before any save, the certificate warning limit shows 30.
                Assert.Contains(certificates["Fields"], f => (string)f["Key"] == "WarningLimit" && (string)f["Value"] == "30");

                // Limits given as numeric strings are accepted; the Edit page then shows 45.
                Assert.Equal(HttpStatusCode.OK, agent.Action("Certificates", "Certificate", "Integration/integration-rg", "Save", "{\"Enabled\":true,\"WarningLimit\":\"45\",\"ErrorLimit\":\"10\"}").Status);
                Assert.Contains(Fields("Certificates", "Certificate", "Integration/integration-rg")["Fields"], f => (string)f["Key"] == "WarningLimit" && (string)f["Value"] == "45");

                // Saving a triggered web job creates a SpecificWebJobs entry with the site name
                // and the given times.
                Assert.Equal(HttpStatusCode.OK, agent.Action("nightly", "Web Job - Triggered", "Integration/integration-rg/shop", "AzureAppService/SaveSpecificWebJob", "{\"WarningTimeSpan\":\"00:10:00\",\"DurationError\":600}").Status);
                Assert.Contains(Fields("nightly", "Web Job - Triggered", "Integration/integration-rg/shop")["Fields"], f => (string)f["Key"] == "DurationError" && (string)f["Value"] == "600");
                Assert.Equal(HttpStatusCode.OK, agent.Action("Registrations", "App Registration", "Integration", "AppRegistration/SaveThresholds/Save", "{\"Enabled\":true,\"WarningLimit\":21,\"ErrorLimit\":3}").Status);

                var saved = JObject.Parse(File.ReadAllText(agent.SettingsFile))["Subscriptions"][0];
                // One combined check: certificate warning 45, the web job entry for nightly on
                // shop with 00:10:00, and the app registration warning 21, while its nested
                // certificate thresholds keep their own value of 14.
                Assert.Equal("45/nightly:shop:00:10:00/21:14", $"{saved["Certificates"]["WarningLimit"]}/{saved["WebJobsTriggered"]["SpecificWebJobs"][0]["Name"]}:{saved["WebJobsTriggered"]["SpecificWebJobs"][0]["WebSite"]}:{saved["WebJobsTriggered"]["SpecificWebJobs"][0]["WarningTimeSpan"]}/{saved["AppRegistration"]["WarningLimit"]}:{saved["AppRegistration"]["CertificateThresholds"]["WarningLimit"]}");

                // The web site sync shares the AzureAppService/{eventName} route with the Web Job save.
                Assert.Equal("shop", (string)JObject.Parse(agent.Action("shop", "Web Site - Web App", "Integration/integration-rg", "AzureAppService/WebSiteDetailsOnSync", "{}").Body)["Collection"]["Items"][0]["Data"]["Name"]);
                // Event Grid topics have no monitoring settings to save, so Save answers
                // BadRequest.
                Assert.Equal(HttpStatusCode.BadRequest, agent.Action("orders", "Event Grid Topic", "Integration/integration-rg", "Save", "{}").Status);
                // A non-numeric limit is refused with BadRequest rather than saved.
                Assert.Equal(HttpStatusCode.BadRequest, agent.Action("Certificates", "Certificate", "Integration/integration-rg", "Save", "{\"WarningLimit\":\"many\"}").Status);
            }
        }

        /// <summary>
        /// Closing the listener makes GetContext throw in Serve, which ends the serving thread.
        /// </summary>
        public void Dispose() => _azure.Dispose();

        /// <summary>
        /// Answers the token request, the subscription's resource group and one data factory
        /// without pipelines; any other GET gets an empty list. Requests holds "METHOD path?query
        /// credential" (the token request with its client).
        /// </summary>
        private sealed class FakeAzure : IDisposable
        {
            /// <summary>
            /// Listener on a free loopback port; it serves every path under Url.
            /// </summary>
            private readonly HttpListener _listener = new HttpListener();
            /// <summary>
            /// Each entry is "METHOD path?query Authorization", or for token requests "METHOD path
            /// client-pairs".
            /// </summary>
            private readonly ConcurrentQueue<string> _requests = new ConcurrentQueue<string>();
            /// <summary>
            /// Each entry is "METHOD path body" for every request except token requests; the path
            /// has no query.
            /// </summary>
            private readonly ConcurrentQueue<string> _bodies = new ConcurrentQueue<string>();
            /// <summary>
            /// Keyed by upper-case method, a space and the lower-cased path, optionally with
            /// ?comp=value; the value is the status and body to reply with.
            /// </summary>
            private readonly ConcurrentDictionary<string, (int Status, string Body)> _answers = new ConcurrentDictionary<string, (int Status, string Body)>();

            public FakeAzure()
            {
                // Url must exist before the prefix is added; it ends with '/', as HttpListener
                // prefixes require.
                Url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // Background thread, so a listener left open never keeps the test process alive;
                // requests are served one at a time.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public string Url { get; }

            /// <summary>
            /// A snapshot copy, so tests can search it while the host keeps sending requests.
            /// </summary>
            public string[] Requests => _requests.ToArray();

            /// <summary>
            /// "METHOD path body" of each management request.
            /// </summary>
            public string[] Bodies => _bodies.ToArray();

            /// <summary>
            /// Answers METHOD on path (no query; "path?comp=X" for Azure Storage's comp) with the
            /// status and body from now on.
            /// </summary>
            public void Answer(string method, string path, string body, int status = 200) =>
                _answers[$"{method} {path.ToLowerInvariant()}"] = (status, body);

            /// <summary>
            /// Serving loop: records each request, then answers it from the registered answers or
            /// from the fixed fallbacks.
            /// </summary>
            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once Dispose closes the listener; returning then ends the
                    // thread.
                    try { context = _listener.GetContext(); }
                    catch { return; }

                    var request = context.Request;
                    string body;
                    // The whole body is read before replying, because it is both recorded and, for
                    // token requests, parsed for the client pairs.
                    using (var reader = new StreamReader(request.InputStream))
                        body = reader.ReadToEnd();

                    // AbsolutePath excludes the query, so answers are matched on the path alone.
                    var path = request.Url.AbsolutePath;
                    // Any path ending in the token suffix gets a bearer token, whatever tenant
                    // segment precedes it.
                    if (path.EndsWith("/oauth2/v2.0/token"))
                    {
                        // Only the client_ pairs are kept, so the record never depends on other
                        // form fields.
                        _requests.Enqueue($"{request.HttpMethod} {path} {string.Join("&", body.Split('&').Where(p => p.StartsWith("client_")))}");
                        // Fixed token tok-036, valid for 3600 seconds; management requests are
                        // checked for it as Bearer tok-036.
                        Reply(context, 200, "{\"token_type\":\"Bearer\",\"access_token\":\"tok-036\",\"expires_in\":3600}");
                        continue;
                    }

                    // TrimEnd drops the trailing space left when a request has no Authorization
                    // header.
                    _requests.Enqueue($"{request.HttpMethod} {request.Url.PathAndQuery} {request.Headers["Authorization"]}".TrimEnd());
                    _bodies.Enqueue($"{request.HttpMethod} {path} {body}");
                    var comp = request.QueryString["comp"];
                    // A comp key is tried first, then the plain path. For example, GET
                    // /st036/orders?comp=metadata matches "GET /st036/orders?comp=metadata".
                    // Without an answer, resource group, factory and subscription lists get fixed
                    // fallback answers, any other GET gets an empty value list, and other methods
                    // get 404.
                    if ((comp != null && _answers.TryGetValue($"{request.HttpMethod} {path.ToLowerInvariant()}?comp={comp}", out var answer))
                        || _answers.TryGetValue($"{request.HttpMethod} {path.ToLowerInvariant()}", out answer))
                        Reply(context, answer.Status, answer.Body);
                    else if (path.EndsWith("/resourcegroups", StringComparison.OrdinalIgnoreCase))
                        Reply(context, 200, "{\"value\":[{\"id\":\"" + Group + "\",\"name\":\"integration-rg\",\"location\":\"westeurope\"}]}");
                    else if (path.EndsWith("/Microsoft.DataFactory/factories", StringComparison.OrdinalIgnoreCase))
                        Reply(context, 200, "{\"value\":[{\"id\":\"" + Group + "/providers/Microsoft.DataFactory/factories/df-036\",\"name\":\"df-036\",\"location\":\"westeurope\",\"properties\":{\"provisioningState\":\"Succeeded\"}}]}");
                    else if (path == "/subscriptions" || path == "/subscriptions/")
                        Reply(context, 200, "{\"value\":[{\"id\":\"/subscriptions/" + Sub + "\",\"subscriptionId\":\"" + Sub + "\",\"displayName\":\"Integration\",\"state\":\"Enabled\"}]}");
                    else
                        Reply(context, request.HttpMethod == "GET" ? 200 : 404, request.HttpMethod == "GET" ? "{\"value\":[]}" : "{}");
                }
            }

            private static void Reply(HttpListenerContext context, int status, string body)
            {
                // Body as UTF-8 bytes; its length is set as the content length before writing.
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                // Bodies starting with '<' are sent as XML for the storage answers, and all
                // others, including empty ones, as JSON.
                context.Response.ContentType = body.StartsWith("<") ? "application/xml" : "application/json";
                // Azure Storage reads these of every answer.
                context.Response.Headers["ETag"] = "\"0x8D036\"";
                context.Response.Headers["Last-Modified"] = "Fri, 01 May 2026 10:00:00 GMT";
                // A new request id for each reply.
                context.Response.Headers["x-ms-request-id"] = Guid.NewGuid().ToString();
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Close ends the response and sends it to the client.
                context.Response.Close();
            }

            /// <summary>
            /// Closing stops listening and ends the Serve loop.
            /// </summary>
            public void Dispose() => _listener.Close();
        }

        /// <summary>
        /// One host per instance, with its own port, settings folder and AppDomain; disposing it
        /// stops the host.
        /// </summary>
        private sealed class Agent : IDisposable
        {
            /// <summary>
            /// Proxy to the HostRunner created inside the host's domain.
            /// </summary>
            private readonly HostRunner _runner;
            /// <summary>
            /// Base URL of the host's web endpoint, ending with '/'.
            /// </summary>
            private readonly string _url;

            public Agent(string settings)
            {
                // Own loopback port for the host's endpoint, distinct from the fake's port.
                _url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                var folder = ClassicDomain.NewFolder();
                SettingsFile = Path.Combine(folder, "settings.json");
                // The settings file is written before the domain is created, so the host reads it
                // on Init; tests read it back after saves.
                File.WriteAllText(SettingsFile, settings);
                // The configuration XML binds the service at _url over webHttpBinding with the
                // agent's contract; the domain runs from its own binaries.
                _runner = ClassicDomain.Create<HostRunner>(folder, SettingsFile,
                    $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.Agent.Azure.ServiceApi\"><endpoint address=\"{_url}\" binding=\"webHttpBinding\" contract=\"Gallerel.Agent.Azure.Contracts.IAzureContract\"/></service></services></system.serviceModel>", ownBinaries: true);
                // Start runs inside the host's domain, via the proxy, and returns after the host's
                // Init.
                _runner.Start();
            }

            /// <summary>
            /// Path of the settings file that the host rewrites on save actions.
            /// </summary>
            public string SettingsFile { get; }

            /// <summary>
            /// Fails the test if the work item does not finish within the 60 seconds HostRunner
            /// waits.
            /// </summary>
            public void RunNow(string workItem) => Assert.True(_runner.RunNow(workItem));

            /// <summary>
            /// An action route: Azure/{resourceName}/{categoryName}/{applicationName}/{route}, the
            /// names escaped as the web client sends them; a POST (with data, or when asked for)
            /// carries the data in its body.
            /// </summary>
            public (HttpStatusCode Status, string Body) Action(string resourceName, string categoryName, string applicationName, string route, string data = null, bool post = false) =>
                Call($"Azure/{Uri.EscapeDataString(resourceName)}/{Uri.EscapeDataString(categoryName)}/{Uri.EscapeDataString(Uri.EscapeDataString(applicationName))}/{route}", Key,
                    data != null || post ? "POST" : "GET", data != null || post ? new JObject { ["data"] = data }.ToString() : null);

            /// <summary>
            /// Sends one request to the host and returns its status and body; error statuses are
            /// returned, not thrown.
            /// </summary>
            public (HttpStatusCode Status, string Body) Call(string path, string apiKey, string method = "GET", string body = null)
            {
                var request = WebRequest.CreateHttp(_url + path);
                // 60 seconds, enough for a host call that makes several requests to the fake.
                request.Timeout = 60000;
                request.Method = method;
                // A null key sends no X-ApiKey header, which is how the refusal tests are built.
                if (apiKey != null)
                    request.Headers.Add("X-ApiKey", apiKey);

                // A body turns the request into a JSON upload, written before the response is
                // requested.
                if (body != null)
                {
                    request.ContentType = "application/json";
                    using (var writer = new StreamWriter(request.GetRequestStream()))
                        writer.Write(body);
                }

                HttpWebResponse response;
                try
                {
                    // GetResponse throws WebException for error statuses; those are caught below.
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    // Only WebExceptions with a response are caught, so a timeout or refused
                    // connection still fails the test.
                    response = (HttpWebResponse)ex.Response;
                }

                // Disposing the response releases the connection after the body is read.
                using (response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return (response.StatusCode, reader.ReadToEnd());
            }

            /// <summary>
            /// Stops the host inside its domain through the proxy.
            /// </summary>
            public void Dispose() => _runner.Stop();
        }

        /// <summary>
        /// MarshalByRefObject, so the test domain holds a proxy and every call runs in the host's
        /// domain, next to the host's own statics.
        /// </summary>
        public class HostRunner : MarshalByRefObject
        {
            /// <summary>
            /// Set by Start; Stop called before Start would hit a null host.
            /// </summary>
            private AzureHost _host;

            public void Start()
            {
                // Init starts the host, including its service endpoint and work items.
                _host = new AzureHost();
                _host.Init();
            }

            public bool RunNow(string workItem)
            {
                // The work item is found by type name in the controller's list; Single throws
                // unless exactly one item has that name.
                var item = WorkItemController.Instance.GetWorkItems().Single(w => w.GetType().Name == workItem);
                item.RunNow();
                // True if the run completed within 60 seconds, otherwise false.
                return item.CompletedRun.WaitOne(TimeSpan.FromSeconds(60));
            }

            /// <summary>
            /// Stops the host started in Start.
            /// </summary>
            public void Stop() => _host.Stop();
        }
    }
}
