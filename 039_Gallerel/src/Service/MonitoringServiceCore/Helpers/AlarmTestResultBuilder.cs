/*
 * Turns an alarm distribution's history into a test result, with a headline flagging when nothing
 * was sent and one "[STATUS] log text" line per entry.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;

namespace Gallerel.Service.MonitoringServiceCore.Helpers;

/// <summary>
///     Translates an <see cref="AlarmDistribution" /> into an <see cref="AlarmTestResult" />.
/// </summary>
public static class AlarmTestResultBuilder {
    public static AlarmTestResult Build(AlarmDistribution distribution) {
        var history = distribution?.History ?? new List<AlarmHistory>();
        // This is true only with at least one BLOCKED and no OK entry. A null or empty history
        // gives false and the success headline.
        var nothingSent = history.Any(h => h.StatusCode == AlarmHistoryStatusCode.BLOCKED) && history.All(h => h.StatusCode != AlarmHistoryStatusCode.OK);

        return new AlarmTestResult {
            Headline = nothingSent ? "Alarm test: nothing was sent" : "Alarm execution was successful",
            Lines = history.Select(Line).ToList(),
            NothingSent = nothingSent
        };
    }

    public static string Line(AlarmHistory history) {
        return "[" + Enum.GetName(typeof(AlarmHistoryStatusCode), history.StatusCode) + "] " + history.LogText;
    }
}
