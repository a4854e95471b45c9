using System.IO;
using ClassicDomain = Gallerel.Classic.Tests.Service.ClassicDomain;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.LogFileEvents.Helpers;
using Gallerel.MonitoringAgent.LogFileEvents.Models.Settings;

namespace Gallerel.Classic.Tests.LogFileEvents
{
    public class LogFileEventsTests
    {
        [Fact]
        public void SourceRatesEachStartAndEndPairAgainstThresholdsInSeconds()
        {
            var folder = ClassicDomain.NewFolder();
            File.WriteAllText(Path.Combine(folder, "jobs.log"),
                "2024-01-01 10:00:00 Start to #1\n2024-01-01 10:00:30 End of #1\n2024-01-01 10:01:00 Start to #2\n2024-01-01 10:03:00 End of #2\n");
            RegexMatch Match(string line) => new RegexMatch { LineContains = line, MatchDate = @"^(\S+ \S+)", MatchDateGroups = "1", MatchValue = "#([0-9]+)", MatchValueGroups = "1" };
            var logFileEvent = new LogFileEvent { Name = "Jobs", Folder = folder, WarningTimeSpan = "60", ErrorTimeSpan = "3600", IncludeFileByTime = IncludeFileByTime.EvaluateAll, StartMatch = Match("Start to"), EndMatch = Match("End of") };

            var resource = CheckLogFileHelper.CheckLogFileEvent(logFileEvent, new SettingsModel());

            Assert.Equal(ResourceStatusCode.Warning, resource.StatusCode);
            Assert.StartsWith("0 error(s), 1 warning(s). The 'End match value': '2' on line 4", resource.LogText);
        }
    }
}
