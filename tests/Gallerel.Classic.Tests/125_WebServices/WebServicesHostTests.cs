/*
 * Tests the Web Services host end to end. Each test writes a settings file of web services and
 * starts the host in its own AppDomain through Agent and HostRunner. The host then polls endpoints
 * served by Endpoints on a loopback HttpListener. The tests read Source, Graph, Edit and
 * SaveConfiguration over HTTP and retry until the background polling has produced the ratings they
 * wait for. xUnit creates a new instance per test, so each test has its own listener, closed in
 * Dispose, and each Agent is stopped at the end of its using block; one test feeds ValueMetrics
 * directly with made samples.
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
using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.MonitoringAgent.WebServices.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WebServices.Models.Metrics;
using Gallerel.MonitoringAgent.WebServicesHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Statistic = Gallerel.MonitoringAgent.WebServices.Models.Data.ResponseTimeStatistic;

namespace Gallerel.Classic.Tests.WebServices
{
    /// <summary>
    /// Each test starts the Web Services service host (127 over 125) on its own port, polling the
    /// endpoints of a loopback server that the test runs.
    /// </summary>
    public class WebServicesHostTests : IDisposable
    {
        private const string Key = "00000000-0000-0000-0000-000000000000";

        private readonly Endpoints _endpoints = new Endpoints();

        /// <summary>
        /// JSON of one web service, polled every second at a path on the loopback server and
        /// expecting 200. The response and request texts start with a comma and are spliced in as
        /// extra properties at the end of the Response and Request objects.
        /// </summary>
        private string Service(string name, string path, string response = "", string request = "") =>
            $"{{\"Enabled\":true,\"Name\":\"{name}\",\"Uri\":\"{_endpoints.Url}{path}\",\"ApplicationId\":1,\"PollingInterval\":1," +
            $"\"Request\":{{\"Method\":\"GET\",\"Timeout\":5{request}}},\"Response\":{{\"ExpectedHttpStatusCodes\":[{{\"HttpStatusCode\":200}}]{response}}}}}";

        /// <summary>
        /// A body check that $.status reads up, which the /json answer meets.
        /// </summary>
        private const string BodyIsUp = ",\"BodyEvaluations\":[{\"ExpressionType\":3,\"Expression\":\"$.status\",\"ExpectedResult\":\"up\"}]";

        [Fact]
        public void BaseRoutesAnswerOnlyWithTheApiKey()
        {
            using (var agent = new Agent(Service("ok", "json")))
            {
                Assert.Equal("true", agent.Call("IsAlive", null).Body);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Source", null).Status);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Information", Guid.NewGuid().ToString()).Status);
                // Graph is refused without a key too, even with a body.
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Graph", null, "POST", "\"{}\"").Status);
                Assert.Equal(HttpStatusCode.OK, agent.Call("Information", Key).Status);
            }
        }

        [Fact]
        public void EndpointsAreRatedByStatusBodyAndTimeout()
        {
            int closedPort;
            // The test never listens on this port, so requests to it fail to connect.
            closedPort = TestPorts.FreePort();

            // One service per rating: /json with the body check, /missing for the status, a body
            // check expecting down, /slow against a one-second timeout, /missing with retries, and
            // the closed port. The timeout service carries Timeout twice, and the assertion
            // expects the later value, 1 second.
            var services = string.Join(",",
                Service("ok", "json", BodyIsUp),
                Service("wrong status", "missing"),
                Service("wrong body", "json", ",\"BodyEvaluations\":[{\"ExpressionType\":3,\"Expression\":\"$.status\",\"ExpectedResult\":\"down\"}]"),
                Service("timeout", "slow", request: ",\"Timeout\":1"),
                Service("retrying", "missing", request: ",\"AllowRetries\":true,\"RetryCount\":100,\"RetryStatusCode\":1"),
                $"{{\"Enabled\":true,\"Name\":\"no server\",\"Uri\":\"http://127.0.0.1:{closedPort}/\",\"ApplicationId\":1,\"PollingInterval\":1}}");

            using (var agent = new Agent(services))
            {
                // A poll that times out also rates 2, so the wait is for each rating's own text.
                var resources = agent.WaitForResources(r => (int)r["ok"]["StatusCode"] == 0 && ((string)r["wrong status"]["LogText"]).StartsWith("Last response")
                    && ((string)r["wrong body"]["LogText"]).StartsWith("Response body") && (int)r["timeout"]["ErrorCode"] == -2 && (string)r["retrying"]["LogText"] == "Retrying" && (int)r["no server"]["ErrorCode"] == -1);

                // A clean pass has status 0 and empty text.
                Assert.Equal((0, ""), ((int)resources["ok"]["StatusCode"], (string)resources["ok"]["LogText"]));
                Assert.Equal("Last response HTTP status code: 'NotFound (404)', expected: 'OK (200)'.", (string)resources["wrong status"]["LogText"]);
                Assert.StartsWith("Response body evaluation fails: JsonPath: '$.status' does not match the expected value 'down'.", (string)resources["wrong body"]["LogText"]);
                Assert.Equal((2, "Could not get any response from the Web Service within the timeout threshold of 1 second"), ((int)resources["timeout"]["StatusCode"], (string)resources["timeout"]["LogText"]));
                // While retries remain, up to 100 of them, the /missing service stays at status 1
                // with the text Retrying.
                Assert.Equal(1, (int)resources["retrying"]["StatusCode"]);
                // A port with no server gives status 3 with error code -1, while the timeout gave
                // -2.
                Assert.Equal(3, (int)resources["no server"]["StatusCode"]);
            }
        }

        [Fact]
        public void GraphShowsTheRecordedResponseTimes()
        {
            using (var agent = new Agent(Service("ok", "json", BodyIsUp)))
            {
                // Three labels stand for three polls, at one per second.
                var data = agent.WaitForGraph("ok", 3);

                var points = data["Datasets"].Single()["data"].Select(p => (double)p).ToList();
                // There is one point per label.
                Assert.Equal(data["Labels"].Count(), points.Count);
                // Each response time lies within 0 to 5000 ms, the request timeout of five
                // seconds.
                Assert.All(points, p => Assert.InRange(p, 0, 5000));
            }
        }

        /// <summary>
        /// A minute slot averages the samples from 90 to 30 seconds before the minute the last
        /// sample is in; the slots back to an hour before are filled from the samples around them,
        /// or as gaps, and a second push in the same minute adds nothing.
        /// </summary>
        [Fact]
        public void MetricsAverageTheResponseTimesIntoMinuteSlots()
        {
            // A fixed UTC start keeps the minute boundaries exact, with samples at 10:00:00 to
            // 10:03:20.
            var start = new DateTime(2030, 1, 1, 10, 0, 0, DateTimeKind.Utc);
            var history = new FixedSizedQueue<IStatistic>(100);
            // 21 samples ten seconds apart, each with as many milliseconds as seconds after start;
            // the queue of 100 holds them all.
            for (var seconds = 0; seconds <= 200; seconds += 10)
            {
                history.Enqueue(new Statistic { LogDateTime = start.AddSeconds(seconds), Milliseconds = seconds });
            }

            var metrics = new ValueMetrics();
            // The last sample, at 200 s, falls in minute 10:03, so the newest slot is 10:02.
            metrics.PushData(history, start.AddSeconds(200));
            // 205 s still falls in minute 10:03, so this push adds nothing.
            metrics.PushData(history, start.AddSeconds(205));

            var hour = metrics.PastHour.GetData().Cast<Statistic>().ToList();
            Assert.Equal(60, hour.Count);
            // 125 is the mean of the samples at 100 to 150 s (750 over 6), and 65 the mean of
            // those at 40 to 90 s (390 over 6).
            Assert.Equal((start.AddMinutes(2), 125d), (hour.Last().LogDateTime, hour.Last().Milliseconds));
            Assert.Equal((start.AddMinutes(1), 65d), (hour[hour.Count - 2].LogDateTime, hour[hour.Count - 2].Milliseconds));
            // The oldest slot, an hour back, has no samples near it and is a gap.
            Assert.True(double.IsNaN(hour[0].Milliseconds));
            // LastUpdated is 10:03, the minute of both pushes.
            Assert.Equal(start.AddMinutes(3), metrics.LastUpdated);
        }

        [Fact]
        public void SavedConfigurationReplacesTheMonitoredServices()
        {
            using (var agent = new Agent(Service("ok", "json")))
            {
                // The first poll shows that the agent has taken in its settings.
                agent.WaitForGraph("ok", 1);

                // The new settings keep the Local application and list only the wrong-status
                // service.
                var saved = "{\"Environment\":\"Test\",\"Applications\":[{\"ApplicationId\":1,\"Name\":\"Local\"}],\"WebServices\":[" + Service("wrong status", "missing") + "]}";
                // The settings travel as a JSON string literal that holds the JSON text.
                Assert.Equal(HttpStatusCode.OK, agent.Call("SaveConfiguration", Key, "PUT", JsonConvert.ToString(saved)).Status);

                // Waits until ok is gone and the new service is rated 2.
                var resources = agent.WaitForResources(r => !r.ContainsKey("ok") && r.ContainsKey("wrong status") && (int)r["wrong status"]["StatusCode"] == 2);
                Assert.Single(resources);

                // An application id that no application has is refused, and the file keeps the last
                // saved services.
                var invalid = saved.Replace("\"ApplicationId\":1,\"PollingInterval\"", "\"ApplicationId\":7,\"PollingInterval\"");
                // The replaced pattern occurs only in the web service, where ApplicationId is
                // followed by PollingInterval; the Applications entry has Name after it, so only
                // the service gets the unknown id 7.
                var refused = agent.Call("SaveConfiguration", Key, "PUT", JsonConvert.ToString(invalid));
                Assert.Equal(HttpStatusCode.BadRequest, refused.Status);
                Assert.Contains("there is no Application with this ID", refused.Body);
                // The file still holds id 1, so the refused save wrote nothing.
                Assert.Equal(1, (int)JObject.Parse(File.ReadAllText(agent.SettingsFile))["WebServices"][0]["ApplicationId"]);
            }
        }

        [Fact]
        public void SavedThresholdsAreShownByEdit()
        {
            using (var agent = new Agent(Service("ok", "json")))
            {
                // The thresholds go as a JSON string in data, beside the three names of the
                // resource.
                var thresholds = "{\"Description\":\"orders\",\"PollingInterval\":30,\"RequestTimeout\":20,\"WarningTimeEnabled\":true,\"WarningTime\":800,\"WarningSamplesCount\":3,\"WarningLimit\":21,\"ErrorLimit\":5}";
                var body = new JObject { ["resourceName"] = "ok", ["categoryName"] = "Web Service", ["applicationName"] = "Local", ["data"] = thresholds };
                Assert.True((bool)JObject.Parse(agent.Call("Save", Key, "POST", body.ToString()).Body)["Collection"]["Items"][0]["Data"]["StatusOk"]);

                // Edit takes the same names in the query, with Web Service escaped as
                // Web%20Service.
                var edit = JObject.Parse(agent.Call("Edit?resourceName=ok&categoryName=Web%20Service&applicationName=Local", Key).Body)["Collection"];
                var data = edit["Items"][0]["Data"];
                Assert.Equal(("orders", 30, 20, 800, 21, 5), ((string)data["Description"], (int)data["PollingInterval"], (int)data["RequestTimeout"], (int)data["WarningTime"], (int)data["WarningLimit"], (int)data["ErrorLimit"]));
                // The edit names Save as the route that takes the changed values.
                Assert.Equal("Save", (string)data["CallbackOperationName"]);
                // The template data holds markup with a field named WarningTime.
                Assert.Contains("name=\"WarningTime\"", (string)edit["Template"]["data"][0]);
            }
        }

        /// <summary>
        /// Closing the listener makes GetContext throw, which ends the Serve loop.
        /// </summary>
        public void Dispose() => _endpoints.Dispose();

        /// <summary>
        /// The loopback endpoints: /json answers {"status":"up"}, /missing 404 and /slow after 3
        /// seconds.
        /// </summary>
        private sealed class Endpoints : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();

            public Endpoints()
            {
                // Each test's listener takes its own free port.
                Url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // A background thread accepts the requests, so the constructor returns at once and
                // the thread doesn't keep the process alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public string Url { get; }

            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once the listener is closed, and the loop ends there.
                    try { context = _listener.GetContext(); }
                    catch { return; }

                    // A thread per request, so that /slow holds up no other answer.
                    new Thread(() =>
                    {
                        var path = context.Request.Url.AbsolutePath;
                        if (path == "/slow")
                            Thread.Sleep(3000);
                        // Every path gets the same body, and only /missing gets 404.
                        context.Response.StatusCode = path == "/missing" ? 404 : 200;
                        var body = Encoding.UTF8.GetBytes("{\"status\":\"up\"}");
                        try
                        {
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                        }
                        catch
                        {
                            // The agent gave up on the request.
                        }
                    }) { IsBackground = true }.Start();
                }
            }

            public void Dispose() => _listener.Close();
        }

        /// <summary>
        /// The 127 host in its own AppDomain, with the host kit (app.config, settings file) written
        /// for the test.
        /// </summary>
        private sealed class Agent : IDisposable
        {
            private readonly HostRunner _runner;
            private readonly string _url;

            public Agent(string webServices)
            {
                // The host's own endpoint, on a free port apart from the loopback server's.
                _url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                var folder = ClassicDomain.NewFolder();
                SettingsFile = Path.Combine(folder, "settings.json");
                // Settings with the single application Local, id 1, and the given service JSON
                // placed into the WebServices array.
                File.WriteAllText(SettingsFile, "{\"Environment\":\"Test\",\"Version\":\"1.6\",\"Applications\":[{\"ApplicationId\":1,\"Name\":\"Local\"}],\"WebServices\":[" + webServices + "]}");
                // The XML binds the Web Services ServiceApi to the agent's URL over
                // webHttpBinding.
                _runner = ClassicDomain.Create<HostRunner>(folder, SettingsFile,
                    $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.WebServices.ServiceApi\"><endpoint address=\"{_url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.WebServices.Contracts.IWebServicesContract\"/></service></services></system.serviceModel>");
                _runner.Start();
            }

            public string SettingsFile { get; }

            /// <summary>
            /// The Source resources by name once done says so, within 20 seconds.
            /// </summary>
            public Dictionary<string, JToken> WaitForResources(Func<Dictionary<string, JToken>, bool> done)
            {
                // Reads Source every 250 ms; the 81st read without success fails the assertion and
                // lists the resources last seen.
                for (var tries = 0; ; tries++)
                {
                    // ToDictionary throws if two resources share a name.
                    var resources = JObject.Parse(Call("Source", Key).Body)["Resources"].ToDictionary(r => (string)r["Name"], r => r);
                    if (done(resources))
                        return resources;
                    Assert.True(tries < 80, "The agent did not rate the web services: " + string.Join("; ", resources.Values));
                    Thread.Sleep(250);
                }
            }

            /// <summary>
            /// The "last" graph of the web service once it holds count samples, within 15 seconds.
            /// </summary>
            public JToken WaitForGraph(string name, int count)
            {
                // The graph request is a JSON string literal holding the JSON text, and asks for
                // the last time range of one Web Service resource of Local.
                var graph = JsonConvert.ToString(new JObject
                {
                    ["Resources"] = new JArray(new JObject { ["Name"] = name, ["CategoryName"] = "Web Service", ["ApplicationName"] = "Local" }),
                    ["Options"] = new JObject { ["TimeRange"] = "last" }
                }.ToString());

                for (var tries = 0; ; tries++)
                {
                    var data = JObject.Parse(Call("Graph", Key, "POST", graph).Body)["Collection"]["Items"][0]["Data"];
                    // Each label stands for one recorded poll, so count labels mean count samples.
                    if (data["Labels"].Count() >= count)
                        return data;
                    // The 61st read without enough labels fails.
                    Assert.True(tries < 60, $"The agent did not record {count} response times of '{name}'");
                    Thread.Sleep(250);
                }
            }

            /// <summary>
            /// A null apiKey leaves out the header; 4xx and 5xx answers are returned from the
            /// WebException rather than thrown.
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

            /// <summary>
            /// Stops the host inside its AppDomain.
            /// </summary>
            public void Dispose() => _runner.Stop();
        }

        /// <summary>
        /// Created in the agent's AppDomain and, as a MarshalByRefObject, called from the test
        /// through a proxy, so the WebServicesHost runs there.
        /// </summary>
        public class HostRunner : MarshalByRefObject
        {
            private WebServicesHost _host;

            public void Start()
            {
                _host = new WebServicesHost();
                _host.Init();
            }

            public void Stop() => _host.Stop();
        }
    }
}
