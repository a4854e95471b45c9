/*
 * Runs the Non-Events host as a separate mono-service process and checks its HTTP routes from
 * outside. The fixture constructor seeds events per Log View, starts an HttpListener that imitates
 * the Web API and a token endpoint, and writes the settings file and the exe.config that point the
 * host at that listener and at its own endpoint. It then launches the process and polls IsAlive
 * until the host answers. The host's requests to the listener are recorded in Seen, so tests can
 * check what the host asked for. The tests share one fixture, so they share one host process and
 * one settings file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gallerel.Classic.Tests.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.NonEvents
{
    /// <summary>
    /// The Non-Events service host (078) started as the README starts it (mono-service, its
    /// exe.config naming the settings file and the endpoint), watching Log Views that an
    /// HttpListener on 127.0.0.1 serves in the Web API's reply shapes (api/LogViews/{id},
    /// api/LogViews/{id}/Fields, api/Search/FlowSearch counting the events of the window asked for)
    /// and an OAuth token endpoint that OAuthTokenService calls. Not a test AppDomain: once the
    /// agent's searches load System.Web, Mono reads appSettings from the exe.config in the working
    /// folder only, so the host runs in the folder of its exe.config, as the README starts it.
    /// </summary>
    public sealed class NonEventsHostFixture : IDisposable
    {
        /// <summary>
        /// Call sends this value as X-ApiKey unless told otherwise; the tests expect OK with it,
        /// and 401 with no key or with a random GUID.
        /// </summary>
        public const string Key = "00000000-0000-0000-0000-000000000000";

        private readonly HttpListener _listener = new HttpListener();
        private readonly Process _service;

        // Log View id -> events (log time, message type, group value).
        private readonly Dictionary<int, List<(DateTimeOffset Time, string MessageType, string Group)>> _events;

        public NonEventsHostFixture()
        {
            // Event times are fixed relative to one instant. View 1 gets two Orders within the
            // last day. View 2 gets none. View 3 gets Order A, acked two minutes later, and Order
            // B, which has no Ack.
            var now = DateTimeOffset.UtcNow;
            _events = new Dictionary<int, List<(DateTimeOffset, string, string)>>
            {
                [1] = new List<(DateTimeOffset, string, string)> { (now.AddMinutes(-5), "Order", null), (now.AddHours(-2), "Order", null) },
                [2] = new List<(DateTimeOffset, string, string)>(),
                [3] = new List<(DateTimeOffset, string, string)> { (now.AddMinutes(-30), "Order", "A"), (now.AddMinutes(-28), "Ack", "A"), (now.AddMinutes(-30), "Order", "B") },
            };

            // Two free ports: one for this listener, which plays the Web API, and one (Url) for
            // the endpoint the host itself serves.
            var api = $"http://127.0.0.1:{TestPorts.FreePort()}/";
            _listener.Prefixes.Add(api);
            _listener.Start();
            // A background thread, so the test process can exit even while Listen is blocked in
            // GetContext.
            new Thread(Listen) { IsBackground = true }.Start();

            Url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
            // The search JSON travels URL-encoded in the query string, and Listen parses it back
            // from searchJson. That lets the Ack/Nack view carry its GroupBy, while From and To
            // are read only when present.
            string Uri(int logView, string searchJson = "{}") => $"{api}api/Search/FlowSearch?logViewId={logView}&searchJson={WebUtility.UrlEncode(searchJson)}";
            object MinMax(int min) => new { Min = min, Max = -1, LogText = "" };
            // Orders alone is given AuthenticationType 2. The listener answers 401 for Log View 1
            // without the bearer token from its token route, so the Orders state depends on the
            // token exchange working.
            object View(string name, int logView, object[] monthly, int auth = 0) => new
            {
                Name = name, Enabled = true, URI = Uri(logView), FullIntervalEvaluationEnabled = true, AuthenticationType = auth,
                OAuthSettings = new { TokenUrl = api + "token", ClientId = "agent", ClientSecret = "s3cret", Scope = "" },
                TimeConfiguration = new { TimeSpan = "1.00:00:00", Warning = MinMax(-1), Error = MinMax(1), Intervals = new object[0], IgnoreDates = new object[0] },
                MonthlyIntervals = monthly
            };

            // The settings file lives in this folder. SaveFullInterval is checked by reading it
            // back, and the refused monthly save by comparing it before and after.
            var folder = ClassicDomain.NewFolder();
            SettingsFile = Path.Combine(folder, "settings.json");
            File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(new
            {
                Environment = "Test",
                Version = "2.5",
                NonEventViews = new[]
                {
                    View("Orders", 1, new object[0], auth: 2),
                    View("Invoices", 2, new object[] { new { StartDay = 1, EndDay = 31, Enabled = true, Warning = MinMax(-1), Error = MinMax(1) } })
                },
                AckNackViews = new[]
                {
                    new
                    {
                        // The view groups by field 1, the OrderId field the Fields route returns,
                        // and expects an Ack within ten minutes of an Order before raising an
                        // error.
                        Name = "Order acknowledgements", Enabled = true, URI = Uri(3, "{\"GroupBy\":[{\"Id\":1,\"Type\":3}]}"), SearchTimeSpan = "01:00:00", SearchMaxNumberOfGroups = 100,
                        MatchingEvents = new object[] { new { MessageType = "Order" }, new { MessageType = "Ack", WarningTimeSpan = "00:05:00", ErrorTimeSpan = "00:10:00" } }
                    }
                }
            }));

            // The config is written next to the exe in the test's base folder. It names the
            // settings file and the endpoint at Url, so it has to exist before the process starts.
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Gallerel.MonitoringAgent.NonEventsHost.exe");
            File.WriteAllText(exe + ".config",
                $"<configuration><appSettings><add key=\"SettingsFile\" value=\"{SettingsFile}\"/></appSettings><system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.NonEvents.ServiceApi\"><endpoint address=\"{Url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.NonEvents.Contracts.INonEventContract\"/></service></services></system.serviceModel></configuration>");
            // With --no-daemon the started process stays the service itself, so Dispose can kill
            // it. -d sets the working folder to the exe's folder, where the config is read from,
            // and -l keeps the lock file in the test folder.
            var start = new ProcessStartInfo("mono-service", $"--no-daemon -l:{Path.Combine(folder, "lock")} -d:{Path.GetDirectoryName(exe)} \"{exe}\"") { UseShellExecute = false };
            _service = Process.Start(start);

            // Polls IsAlive up to 120 times, 500 ms apart, which is about a minute. While nothing
            // listens, Call returns status 0, so the loop keeps waiting; if the host never
            // answers, the tests fail on their own calls.
            for (var i = 0; i < 120 && Call("IsAlive", null).Body != "true"; i++)
                Thread.Sleep(500);
        }

        public string Url { get; }

        public string SettingsFile { get; }

        /// <summary>
        /// One entry per request the listener gets, as "method path Authorization". Without an
        /// Authorization header the entry ends in a space. Listen and the tests both lock on it.
        /// </summary>
        public List<string> Seen { get; } = new List<string>();

        /// <summary>
        /// Sends a GET when there is no body and otherwise a POST with the body serialized as JSON;
        /// a null apiKey sends no key header. Error statuses are read from the WebException's
        /// response, so 400 and 401 bodies come back. A failure with no response gives status 0 and
        /// the WebException status name.
        /// </summary>
        public (HttpStatusCode Status, string Body) Call(string path, string apiKey = Key, object body = null)
        {
            var request = WebRequest.CreateHttp(Url + path);
            request.Method = body == null ? "GET" : "POST";
            if (apiKey != null)
                request.Headers.Add("X-ApiKey", apiKey);
            if (body != null)
            {
                request.ContentType = "application/json";
                using (var writer = new StreamWriter(request.GetRequestStream()))
                    writer.Write(JsonConvert.SerializeObject(body));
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
            catch (WebException ex)
            {
                return (0, ex.Status.ToString());
            }

            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return (response.StatusCode, reader.ReadToEnd());
        }

        /// <summary>
        /// The resources of Source by name.
        /// </summary>
        public Dictionary<string, JToken> Resources()
        {
            // Keyed by resource Name; ToDictionary throws if two resources share a name.
            return JObject.Parse(Call("Source").Body)["Resources"].ToDictionary(r => (string)r["Name"]);
        }

        /// <summary>
        /// Handles one request at a time on this single thread, so the host's requests are answered
        /// in order.
        /// </summary>
        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    // Closing the listener in Dispose makes GetContext throw, which ends this
                    // thread.
                    return;
                }

                var request = context.Request;
                var auth = request.Headers["Authorization"] ?? "";
                lock (Seen)
                    Seen.Add($"{request.HttpMethod} {request.Url.AbsolutePath} {auth}");

                // Lowercased so routes match regardless of case, e.g. "/api/LogViews/3/Fields"
                // becomes api, logviews, 3, fields.
                var path = request.Url.AbsolutePath.ToLowerInvariant().Trim('/').Split('/');
                // The logViewId query value is used first, as FlowSearch sends it. Otherwise the
                // third path segment is used, as in api/LogViews/3. Anything that does not parse
                // gives 0.
                var logView = int.TryParse(request.QueryString["logViewId"] ?? (path.Length > 2 ? path[2] : ""), out var id) ? id : 0;
                var status = 200;
                object body;

                // The token route is checked before the bearer check, so the token can be fetched
                // without one. Every other route for Log View 1 then needs exactly "Bearer
                // tok-120".
                if (path[0] == "token")
                    body = new { access_token = "tok-120", expires_in = 3600, token_type = "Bearer" };
                else if (logView == 1 && auth != "Bearer tok-120")
                    (status, body) = (401, new { });
                else if (path.Length == 3 && path[1] == "logviews")
                    body = Collection(new object[] { new { LogViewId = logView, Name = $"Log View {logView}" } });
                else if (path.Length == 4 && path[3] == "fields")
                    body = Collection(new object[] { new { DisplayFieldId = 1, Name = "OrderId", DisplayFieldType = 3, SearchField = new { SearchFieldId = 1, Name = "OrderId" } } });
                else if (path.Length == 3 && path[2] == "flowsearch")
                    body = Search(logView, JObject.Parse(request.QueryString["searchJson"]));
                else
                    (status, body) = (404, new { });

                // Close sends the status and the JSON body and ends this request.
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Wraps the items in the Web API's Collection, Items and Data envelope, with one page
        /// whose total equals the item count.
        /// </summary>
        private static object Collection(object[] data) =>
            new { Collection = new { Version = "6.0", Items = data.Select(d => new { Data = d }).ToList(), Pagination = new { TotalNumberOfItemsAvailable = data.Length, Page = 1, NumberOfItems = 100 } } };

        // The events of the Log View that lie in [From, To), as events or as groups when the search groups.
        private object Search(int logView, JObject searchJson)
        {
            // A missing From or To leaves that side of the range open. From is inclusive and To is
            // exclusive.
            var from = searchJson["From"]?.ToObject<DateTimeOffset>() ?? DateTimeOffset.MinValue;
            var to = searchJson["To"]?.ToObject<DateTimeOffset>() ?? DateTimeOffset.MaxValue;
            var hits = _events[logView].Where(e => e.Time >= from && e.Time < to)
                .Select(e => new { LogDateTime = e.Time, MessageTypeId = e.MessageType.Length, MessageType = new { MessageTypeId = e.MessageType.Length, Name = e.MessageType }, EndpointId = 1, e.Group })
                .ToList();

            if (searchJson["GroupBy"] == null)
                return Collection(hits.Cast<object>().ToArray());

            // Groups are numbered from 1 in the order their value is first seen. For View 3 within
            // the hour this gives group A with Order and Ack, and group B with Order only.
            // MessageTypeId is the name's length, so Order is 5 and Ack is 3.
            return Collection(hits.GroupBy(e => e.Group).Select((g, i) => (object)new { GroupNumber = i + 1, Values = new[] { g.Key }, Events = g.ToList() }).ToArray());
        }

        /// <summary>
        /// The process is killed and awaited before the listener closes, so the host does not keep
        /// calling a closed listener.
        /// </summary>
        public void Dispose()
        {
            _service.Kill();
            _service.WaitForExit();
            _listener.Close();
        }
    }

    /// <summary>
    /// All tests use one host and one settings file, so a save made by one test is still in place
    /// for the tests that run after it.
    /// </summary>
    public class NonEventsHostTests : IClassFixture<NonEventsHostFixture>
    {
        private readonly NonEventsHostFixture _host;

        public NonEventsHostTests(NonEventsHostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void BaseRoutesAnswerOnlyWithTheApiKey()
        {
            // IsAlive answers without a key, while Source and Information refuse a missing or
            // unknown key.
            Assert.Equal("true", _host.Call("IsAlive", null).Body);
            Assert.Equal(HttpStatusCode.Unauthorized, _host.Call("Source", null).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, _host.Call("Information", Guid.NewGuid().ToString()).Status);
            Assert.Equal(HttpStatusCode.OK, _host.Call("Information").Status);
        }

        [Fact]
        public void ArrivedEventsAreOkAndMissingOnesRaiseTheNonEventState()
        {
            var resources = _host.Resources();

            // Two orders in the last day, asked for with the OAuth token of the view's token endpoint.
            Assert.Equal(0, (int)resources["Orders"]["StatusCode"]);
            Assert.Equal("2 events.", (string)resources["Orders"]["LogText"]);
            lock (_host.Seen)
            {
                // The exact entry with a trailing space shows that a token request reached the
                // listener without an Authorization header. A later search then carried the token
                // it returned.
                Assert.Contains("POST /token ", _host.Seen);
                Assert.Contains(_host.Seen, s => s.StartsWith("GET /api/Search/FlowSearch Bearer tok-120"));
            }

            // No invoice in the last day: the non-event state; the month's window is still open, so
            // its too-few threshold waits for the month's end.
            Assert.Equal(2, (int)resources["Invoices"]["StatusCode"]);
            Assert.Equal(0, (int)resources["Invoices, Monthly Interval: '1:st - 31:st'"]["StatusCode"]);
            Assert.Equal("0 events.", (string)resources["Invoices, Monthly Interval: '1:st - 31:st'"]["LogText"]);

            // Order B has had no Ack for 30 minutes, past its 10 minutes.
            Assert.Equal(2, (int)resources["Order acknowledgements"]["StatusCode"]);
            Assert.Equal("1 transaction(s) are missing an expected event.", (string)resources["Order acknowledgements"]["LogText"]);

            // The missing group's value B comes from the grouped search, and its field name
            // OrderId comes from the listener's Fields route.
            var missing = JObject.Parse(_host.Call("ShowMissingAckNaks?resourceName=Order%20acknowledgements&categoryName=ACK%2FNAK&applicationName=").Body)["Collection"]["Items"][0]["Data"];
            Assert.Equal("B", (string)missing["Groups"].Single()["Values"]);
            Assert.Equal("OrderId", (string)missing["Groups"].Single()["Fields"]);
        }

        [Fact]
        public void FullIntervalIsEditedAndSaved()
        {
            // Edit reports the one-day TimeSpan the fixture wrote into the settings file.
            var edit = JObject.Parse(_host.Call("EditFullInterval?resourceName=Invoices&categoryName=Full%20Interval&applicationName=Invoices").Body)["Collection"]["Items"][0]["Data"];
            Assert.Equal("1.00:00:00", (string)edit["Configuration"]["TimeSpan"]);

            var data = new { Description = "Invoices, edited", TimeSpan = "2.00:00:00", WarningMin = -1, WarningMax = -1, ErrorMin = 2, ErrorMax = -1, ErrorLogText = "Too few invoices" };
            // data is a JSON string nested inside the JSON body, so it is serialized twice.
            var saved = _host.Call("SaveFullInterval", body: new { resourceName = "Invoices", categoryName = "Full Interval", applicationName = "Invoices", data = JsonConvert.SerializeObject(data) });

            Assert.Equal(HttpStatusCode.OK, saved.Status);
            // The save is checked in the settings file on disk, not through the host's routes.
            var view = JObject.Parse(File.ReadAllText(_host.SettingsFile))["NonEventViews"].Single(v => (string)v["Name"] == "Invoices");
            Assert.Equal("Invoices, edited", (string)view["Description"]);
            Assert.Equal("2.00:00:00", (string)view["TimeConfiguration"]["TimeSpan"]);
            Assert.Equal(2, (int)view["TimeConfiguration"]["Error"]["Min"]);
        }

        [Fact]
        public void FieldOfAnotherJsonTypeIsAnsweredBadRequestAndTheHostKeepsServing()
        {
            // resourceName is sent as an object where a string is expected. The host must answer
            // 400 with the code in Collection.Error and still answer IsAlive afterwards.
            var response = _host.Call("SaveFullInterval", body: new { resourceName = new { n = "Invoices" }, categoryName = "Full Interval", applicationName = "Invoices", data = "{}" });

            Assert.Equal(HttpStatusCode.BadRequest, response.Status);
            Assert.Equal("400", (string)JObject.Parse(response.Body)["Collection"]["Error"]["Code"]);
            Assert.Equal("true", _host.Call("IsAlive", null).Body);
        }

        [Fact]
        public void IntervalThatEndsBeforeItStartsIsRefused()
        {
            var before = File.ReadAllText(_host.SettingsFile);
            var name = "Invoices, Monthly Interval: '1:st - 31:st'";
            // StartDay 20 after EndDay 5 must be refused with NE-MONTHLY-003, and the settings
            // file must stay exactly as it was.
            var data = new { NameFromView = name, StartDay = 20, EndDay = 5, Warning = new { Min = -1, Max = -1 }, Error = new { Min = 1, Max = -1 } };

            var response = _host.Call("SaveMonthlyInterval", body: new { resourceName = name, categoryName = "Monthly Interval", applicationName = "Invoices", data = JsonConvert.SerializeObject(data) });

            Assert.Equal(HttpStatusCode.BadRequest, response.Status);
            Assert.Equal("NE-MONTHLY-003", (string)JObject.Parse(response.Body)["Collection"]["Items"][0]["Data"]["Code"]);
            Assert.Equal(before, File.ReadAllText(_host.SettingsFile));
        }
    }
}
