/*
 * Starts the log file parser host in a separate AppDomain for each test and drives its HTTP routes
 * with real requests, checking status codes and the JSON each route returns. Agent writes a
 * settings file whose rules come from the JSON fragment a test passes. It creates the log folder
 * that the fragment's Folder points at, starts the host through HostRunner and stops it on
 * Dispose. Tests write log files with Agent.Log, then call routes through Agent.Call with or
 * without the API key. ActionTemplate checks that an action's template refers only to members of
 * its own data.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Gallerel.Classic.Tests.Service;
using Gallerel.MonitoringAgent.LogFileParserHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.LogFileParser
{
    /// <summary>
    /// Each test starts the Log File Parser service host (112) on its own port over a folder of
    /// log files written here, and calls it the way the portal does.
    /// </summary>
    public class LogFileParserHostTests
    {
        /// <summary>
        /// API key sent in the X-ApiKey header; the first test expects OK with it and Unauthorized
        /// with a fresh Guid.
        /// </summary>
        private const string Key = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Shared body of a log file or event rule, without braces so tests can add Name and Match
        /// members. {0} is replaced by the log folder path, and the Filter regex \.log$ keeps c.txt
        /// out of the scan. It must hold no other braces, because one test passes it to
        /// string.Format.
        /// </summary>
        private const string Content = "\"ApplicationId\":1,\"Enabled\":true,\"Folder\":\"{0}\",\"Filter\":\"\\\\.log$\",\"IncludeFileByTime\":7";
        /// <summary>
        /// Start match: lines containing Start, the date taken from the first two space-separated
        /// tokens, and the value taken from the digits after #, so 'Start #2' and 'End #2' pair up
        /// by value 2. No key name contains Start, so replacing Start with End changes only the
        /// LineContains value and yields the end match.
        /// </summary>
        private const string Match = "{\"LineContains\":\"Start\",\"MatchDate\":\"^(\\\\S+ \\\\S+)\",\"MatchDateGroups\":\"1\",\"MatchValue\":\"#([0-9]+)\",\"MatchValueGroups\":\"1\"}";

        [Fact]
        public void BaseRoutesAnswerOnlyWithTheApiKey()
        {
            // IsAlive answers without a key; the other routes need the configured one.
            using (var agent = new Agent(""))
            {
                Assert.Equal("true", agent.Call("IsAlive", null).Body);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Source", null).Status);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Information", Guid.NewGuid().ToString()).Status);
                Assert.Equal(HttpStatusCode.OK, agent.Call("Information", Key).Status);
            }
        }

        [Fact]
        public void SourceRatesContentFilesAndEventsWithTheirErrorCounts()
        {
            // Two content rules and one event rule over the same folder; the event warns when a
            // start and its end are more than 10 minutes apart, and is an error past one hour.
            using (var agent = new Agent(
                ",\"LogFiles\":[{" + Content + ",\"Name\":\"Errors\",\"Match\":{\"LineContains\":\"ERROR\"}}," +
                "{" + Content + ",\"Name\":\"Fatal\",\"Match\":{\"LineContains\":\"FATAL\"}}]" +
                ",\"LogFileEvents\":[{" + Content + ",\"Name\":\"Jobs\",\"WarningTimeSpan\":\"00:10:00\",\"ErrorTimeSpan\":\"01:00:00\",\"StartMatch\":" + Match + ",\"EndMatch\":" + Match.Replace("Start", "End") + "}]"))
            {
                // Job 1 runs 10:00 to 10:05, five minutes, under the warning. Job 2 runs 10:07 to
                // 10:30, 23 minutes, between 10 and 60, so Jobs gets StatusCode 1 and names end
                // value 2.
                agent.Log("a.log", "2024-01-01 10:00:00 Start #1", "2024-01-01 10:05:00 End #1", "2024-01-01 10:06:00 ERROR disk", "2024-01-01 10:07:00 Start #2", "2024-01-01 10:30:00 End #2");
                agent.Log("b.log", "2024-01-01 11:00:00 ERROR net", "2024-01-01 11:01:00 INFO ok");
                // Holds ERROR but fails the \.log$ filter, so Errors counts only the lines in
                // a.log and b.log: two errors, StatusCode 2.
                agent.Log("c.txt", "ERROR not in a .log file");

                // Keyed by name so the checks do not depend on the order in which the host lists
                // resources.
                var resources = JObject.Parse(agent.Call("Source", Key).Body)["Resources"].ToDictionary(r => (string)r["Name"]);
                Assert.Equal(2, (int)resources["Errors"]["StatusCode"]);
                Assert.StartsWith("2 error(s), 0 warning(s).", (string)resources["Errors"]["LogText"]);
                Assert.Equal(0, (int)resources["Fatal"]["StatusCode"]);
                Assert.Equal(1, (int)resources["Jobs"]["StatusCode"]);
                Assert.StartsWith("0 error(s), 1 warning(s). The 'End match value': '2'", (string)resources["Jobs"]["LogText"]);
            }
        }

        [Fact]
        public void ErrorReportListsTheMatchingLines()
        {
            using (var agent = new Agent(",\"LogFiles\":[{" + Content + ",\"Name\":\"Errors\",\"Match\":{\"LineContains\":\"ERROR\"}}]"))
            {
                // Line numbers count from 1 over the whole file, so the two ERROR lines are
                // numbers 2 and 4.
                agent.Log("a.log", "INFO start", "ERROR #1 disk", "INFO ok", "ERROR #2 net");

                var report = JObject.Parse(agent.Call("ShowErrorReport?resourceName=Errors&categoryName=Content%20File&applicationName=Logs&page=1", Key).Body);
                var events = report["Collection"]["Items"][0]["Data"]["Events"];
                // Sorted before comparing, so the order in which the host reports events does not
                // matter.
                Assert.Equal(new[] { "ERROR #1 disk", "ERROR #2 net" }, events.Select(e => (string)e["StartMatchLine"]).OrderBy(l => l));
                Assert.Equal(new[] { "2", "4" }, events.Select(e => (string)e["StartMatchLineNumber"]).OrderBy(l => l));
            }
        }

        [Fact]
        public void ActionsAnswerWithATemplateForTheirData()
        {
            using (var agent = new Agent(
                ",\"LogFiles\":[{" + Content + ",\"Name\":\"Errors\",\"Match\":{\"LineContains\":\"ERROR\"}}]" +
                ",\"LogFileEvents\":[{" + Content + ",\"Name\":\"Jobs\",\"WarningTimeSpan\":\"00:10:00\",\"ErrorTimeSpan\":\"01:00:00\",\"StartMatch\":" + Match + ",\"EndMatch\":" + Match.Replace("Start", "End") + "}]"))
            {
                agent.Log("a.log", "2024-01-01 10:00:00 Start #1", "2024-01-01 10:06:00 ERROR disk", "2024-01-01 10:30:00 End #1");
                var content = "resourceName=Errors&categoryName=Content%20File&applicationName=Logs";
                var events = "resourceName=Jobs&categoryName=Log%20File%20Events&applicationName=Logs";

                // Edit is only called for the event resource; each answer must carry a template
                // whose names all appear in its data.
                foreach (var route in new[] { $"Edit?{events}", $"ShowErrorReport?{content}&page=1", $"ShowErrorReport?{events}&page=1" })
                    ActionTemplate.NamesItsData(agent.Call(route, Key).Body);
                // ClearErrors takes its arguments as a JSON body in a POST rather than as a query
                // string.
                ActionTemplate.NamesItsData(agent.Call("ClearErrors", Key, "POST", "{\"resourceName\":\"Errors\",\"categoryName\":\"Content File\",\"applicationName\":\"Logs\"}").Body);
                // Last: its rows load System.Web, after which Mono reads this test domain's appSettings no more.
                ActionTemplate.NamesItsData(agent.Call($"ShowLogFiles?{content}&page=1", Key).Body);
            }
        }

        [Fact]
        public void LogFileIsDownloadedThenDeleted()
        {
            using (var agent = new Agent(",\"LogFiles\":[{" + Content + ",\"Name\":\"Errors\",\"Match\":{\"LineContains\":\"ERROR\"}}]"))
            {
                // Log returns the full path, which DownloadLogFile takes as its identifier and
                // Delete takes as data.
                var file = agent.Log("a.log", "ERROR #1 disk");
                var query = "resourceName=Errors&categoryName=Content%20File&applicationName=Logs";

                var download = JObject.Parse(agent.Call($"DownloadLogFile?{query}&identifier={Uri.EscapeDataString(file)}", Key).Body)["Collection"]["Items"][0]["Data"];
                // Content is the file's bytes in Base64; the trailing newline is the one Log
                // appends.
                Assert.Equal("ERROR #1 disk\n", Encoding.UTF8.GetString(Convert.FromBase64String((string)download["Content"])));

                var body = new JObject { ["resourceName"] = "Errors", ["categoryName"] = "Content File", ["applicationName"] = "Logs", ["data"] = file };
                var delete = JObject.Parse(agent.Call("Delete", Key, "POST", body.ToString()).Body);
                Assert.True((bool)delete["Collection"]["Items"][0]["Data"]["StatusOk"]);
                // Delete removes the file from disk, not only from the host's listing.
                Assert.False(File.Exists(file));
            }
        }

        [Fact]
        public void SettingsWithABadRegexAreRefused()
        {
            using (var agent = new Agent(""))
            {
                // A whole settings document built without Agent, so string.Format fills {0}
                // itself; its Errors rule has the unbalanced pattern ERROR[.
                var settings = "{\"Applications\":[{\"ApplicationId\":1,\"Name\":\"Logs\"}],\"LogFileEvents\":[],\"LogFiles\":[{" + string.Format(Content, "logs") + ",\"Name\":\"Errors\",\"Match\":{\"LineContains\":\"ERROR[\"}}]}";
                // The route takes the settings as a JSON string literal, so the document is
                // encoded a second time with JsonConvert.ToString.
                var response = agent.Call("SaveConfiguration", Key, "PUT", JsonConvert.ToString(settings));

                var collection = JObject.Parse(response.Body)["Collection"];
                Assert.Equal("400", (string)collection["Error"]["Code"]);
                Assert.Contains("'ERROR[' is not a valid regular expression", (string)collection["Items"][0]["Data"]["Message"]);
                // The refused settings must not reach the settings file on disk.
                Assert.DoesNotContain("ERROR[", File.ReadAllText(agent.SettingsFile));
            }
        }

        /// <summary>
        /// The 112 host in its own AppDomain, with the host kit (app.config, settings file) and a
        /// log folder written for the test.
        /// </summary>
        private sealed class Agent : IDisposable
        {
            private readonly HostRunner _runner;
            private readonly string _url;
            /// <summary>
            /// Absolute path of the logs folder; it replaces {0} in the rules and is where Log
            /// writes.
            /// </summary>
            private readonly string _logs;

            public Agent(string configurations)
            {
                // A free port per agent keeps hosts of different tests from sharing an endpoint.
                _url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
                var folder = ClassicDomain.NewFolder();
                _logs = Directory.CreateDirectory(Path.Combine(folder, "logs")).FullName;
                SettingsFile = Path.Combine(folder, "settings.json");
                // configurations is spliced in after the empty LogFiles array, before the closing
                // brace, so a non-empty fragment must start with a comma.
                File.WriteAllText(SettingsFile, "{\"Environment\":\"Test\",\"Version\":\"1.4\",\"Applications\":[{\"ApplicationId\":1,\"Name\":\"Logs\"}],\"LogFileEvents\":[],\"LogFiles\":[]" + configurations.Replace("{0}", _logs) + "}");
                // The service model binds the host's ServiceApi to this agent's URL with
                // webHttpBinding; the settings file path is handed over alongside it.
                _runner = ClassicDomain.Create<HostRunner>(folder, SettingsFile,
                    $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.LogFileParser.ServiceApi\"><endpoint address=\"{_url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.LogFileParser.Contracts.ILogFileParserContract\"/></service></services></system.serviceModel>");
                _runner.Start();
            }

            public string SettingsFile { get; }

            public string Log(string name, params string[] lines)
            {
                var path = Path.Combine(_logs, name);
                // Lines are joined with \n and the text ends with one more, so every line,
                // including the last, is followed by a newline.
                File.WriteAllText(path, string.Join("\n", lines) + "\n");
                return path;
            }

            public (HttpStatusCode Status, string Body) Call(string path, string apiKey, string method = "GET", string body = null)
            {
                var request = WebRequest.CreateHttp(_url + path);
                request.Method = method;
                // A null key sends no header, which is how the base-routes test gets Unauthorized.
                if (apiKey != null)
                    request.Headers.Add("X-ApiKey", apiKey);
                if (body != null)
                {
                    request.ContentType = "application/json";
                    using (var writer = new StreamWriter(request.GetRequestStream()))
                        writer.Write(body);
                }

                HttpWebResponse response;
                // A non-success status raises a WebException carrying the response. Taking that
                // response lets tests assert on 401 and 400 answers. Failures without a response,
                // such as a refused connection, still throw.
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
        /// Created inside the host's domain; deriving from MarshalByRefObject gives the test domain
        /// a proxy, so Start and Stop run where the host and its configuration live.
        /// </summary>
        public class HostRunner : MarshalByRefObject
        {
            private LogFileParserHost _host;

            public void Start()
            {
                _host = new LogFileParserHost();
                _host.Init();
            }

            public void Stop() => _host.Stop();
        }
    }

    /// <summary>
    /// The answer of an action carries a template, and each {{name}} in it is a member of the
    /// answer's data, so the page shows what the action computed.
    /// </summary>
    internal static class ActionTemplate
    {
        public static void NamesItsData(string body)
        {
            var collection = JObject.Parse(body)["Collection"];
            // The template is the first entry of Template.data, or null when Template has no
            // values, which fails the blank check with the body as its message.
            var template = collection["Template"].HasValues ? (string)collection["Template"]["data"][0] : null;
            Assert.False(string.IsNullOrWhiteSpace(template), body);
            // Names of properties at any depth under the first item's Data, so a section such as
            // {{#Events}} can use names of the event objects inside it.
            var names = ((JContainer)collection["Items"][0]["Data"]).DescendantsAndSelf().OfType<JProperty>().Select(p => p.Name).ToList();
            // The pattern accepts {{name}}, {{#name}}, {{/name}} and {{^name}} and compares only
            // the name. For example, {{#Events}}{{StartMatchLine}}{{/Events}} passes only if Data
            // has Events and, somewhere below, StartMatchLine.
            Assert.All(Regex.Matches(template, @"{{[#/^]?(\w+)}}").Cast<System.Text.RegularExpressions.Match>(), m => Assert.Contains(m.Groups[1].Value, names));
        }
    }
}
