/*
 * Tests the log file events rules in two ways: directly through CheckLogFileHelper, and through
 * the host's HTTP actions. Each event pairs a start line with an end line and rates the time
 * between them against warning and error spans given in seconds. The host test writes a log file
 * and a settings file into a new folder and starts the host in its own AppDomain on a free port.
 * It then calls each action and passes every answer to ActionTemplate.NamesItsData, stopping the
 * host in a finally block.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ClassicDomain = Gallerel.Classic.Tests.Service.ClassicDomain;
using Gallerel.Classic.Tests.LogFileParser;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.LogFileEvents.Helpers;
using Gallerel.MonitoringAgent.LogFileEvents.Models.Settings;
using Gallerel.MonitoringAgent.LogFileEventsHost;

namespace Gallerel.Classic.Tests.LogFileEvents
{
    public class LogFileEventsTests
    {
        [Fact]
        public void SourceRatesEachStartAndEndPairAgainstThresholdsInSeconds()
        {
            var folder = ClassicDomain.NewFolder();
            // There are two start and end pairs: #1 takes 30 seconds and #2 takes 120 seconds,
            // from 10:01:00 to 10:03:00.
            File.WriteAllText(Path.Combine(folder, "jobs.log"),
                "2024-01-01 10:00:00 Start to #1\n2024-01-01 10:00:30 End of #1\n2024-01-01 10:01:00 Start to #2\n2024-01-01 10:03:00 End of #2\n");
            // A match picks its lines by LineContains, reads the date from the first two
            // space-separated fields, and reads the number after '#' as the value that ties a
            // start to its end.
            RegexMatch Match(string line) => new RegexMatch { LineContains = line, MatchDate = @"^(\S+ \S+)", MatchDateGroups = "1", MatchValue = "#([0-9]+)", MatchValueGroups = "1" };
            // The spans are given in seconds: 120 seconds is past the 60 second warning but short
            // of the 3600 second error, so only #2 gives a warning.
            var logFileEvent = new LogFileEvent { Name = "Jobs", Folder = folder, WarningTimeSpan = "60", ErrorTimeSpan = "3600", IncludeFileByTime = IncludeFileByTime.EvaluateAll, StartMatch = Match("Start to"), EndMatch = Match("End of") };

            var resource = CheckLogFileHelper.CheckLogFileEvent(logFileEvent, new SettingsModel());

            Assert.Equal(ResourceStatusCode.Warning, resource.StatusCode);
            Assert.StartsWith("0 error(s), 1 warning(s). The 'End match value': '2' on line 4", resource.LogText);
        }

        [Fact]
        public void ActionsOfTheHostAnswerWithATemplateForTheirData()
        {
            var folder = ClassicDomain.NewFolder();
            File.WriteAllText(Path.Combine(folder, "jobs.log"), "2024-01-01 10:00:00 Start to #1\n2024-01-01 10:30:00 End of #1\n");
            // The match JSON is left without its closing brace. Event closes it, and after
            // EndMatch it first adds IsDisabled, so that flag belongs inside the EndMatch object.
            var match = "{\"LineContains\":\"{0}\",\"MatchDate\":\"^(\\\\S+ \\\\S+)\",\"MatchDateGroups\":\"1\",\"MatchValue\":\"#([0-9]+)\",\"MatchValueGroups\":\"1\"";
            // Backslashes in the folder path are doubled so the path stays valid inside a JSON
            // string.
            string Event(string name, bool endDisabled) => "{\"ApplicationId\":1,\"Name\":\"" + name + "\",\"Folder\":\"" + folder.Replace("\\", "\\\\") + "\",\"WarningTimeSpan\":\"600\",\"ErrorTimeSpan\":\"1200\",\"ShowLinesInAction\":true,\"IncludeFileByTime\":7," +
                "\"StartMatch\":" + match.Replace("{0}", "Start to") + "},\"EndMatch\":" + match.Replace("{0}", "End of") + ",\"IsDisabled\":" + (endDisabled ? "true" : "false") + "}}";
            var settings = Path.Combine(folder, "settings.json");
            // "Starts" is the same event with its end match disabled, so both kinds are served by
            // the same actions.
            File.WriteAllText(settings, "{\"Environment\":\"Test\",\"Version\":\"1.1\",\"Applications\":[{\"ApplicationId\":1,\"Name\":\"Logs\"}],\"LogFileEvents\":[" + Event("Jobs", false) + "," + Event("Starts", true) + "]}");
            var url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
            var runner = ClassicDomain.Create<HostRunner>(folder, settings,
                $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.LogFileEvents.ServiceApi\"><endpoint address=\"{url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.LogFileEvents.Contracts.ILogFileEventsContract\"/></service></services></system.serviceModel>");
            runner.Start();
            try
            {
                using (var web = new WebClient())
                {
                    // "Nope" is not configured, so its answer is also checked for a resource that
                    // does not exist.
                    foreach (var route in new[] { "Jobs", "Starts", "Nope" })
                        ActionTemplate.NamesItsData(web.DownloadString($"{url}ShowDetails?resourceName={route}&categoryName=Log%20File%20Events&applicationName=Logs&page=1"));
                    // The JSON content type must be set before UploadString, or the POST to
                    // ClearErrors is not sent as JSON.
                    web.Headers[HttpRequestHeader.ContentType] = "application/json";
                    ActionTemplate.NamesItsData(web.UploadString(url + "ClearErrors", "{\"resourceName\":\"Jobs\",\"categoryName\":\"Log File Events\",\"applicationName\":\"Logs\"}"));
                    // Last: its rows load System.Web, after which Mono reads this test domain's appSettings no more.
                    ActionTemplate.NamesItsData(web.DownloadString($"{url}ShowLogFiles?resourceName=Jobs&categoryName=Log%20File%20Events&applicationName=Logs&page=1"));
                }
            }
            finally
            {
                // The host is stopped even when a check throws, which frees its port and files for
                // later tests.
                runner.Stop();
            }
        }

        /// <summary>
        /// Created inside the host's AppDomain by ClassicDomain.Create. Start and Stop run there
        /// through the proxy.
        /// </summary>
        public class HostRunner : MarshalByRefObject
        {
            private LogFileEventsHost _host;

            public void Start()
            {
                _host = new LogFileEventsHost();
                _host.Init();
            }

            public void Stop() => _host.Stop();
        }
    }
}
