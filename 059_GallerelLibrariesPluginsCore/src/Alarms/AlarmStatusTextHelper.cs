namespace Gallerel.Libraries.Plugins.Core.Alarms;

/// <summary>
/// Status texts the alarm plugins write into subjects and history entries.
/// </summary>
public static class AlarmStatusTextHelper
{
    // Status codes 4 to 0, worst first, with their singular and plural names.
    private static readonly (int Code, string One, string Many)[] States =
    [
        (4, "Connection Error", "Connection Errors"),
        (3, "Unavailable", "Unavailable"),
        (2, "Error", "Errors"),
        (1, "Warning", "Warnings"),
        (0, "OK", "OK")
    ];

    /// <summary>
    /// E.g. "3 resources with changed state in 2 Monitor Views (A, B). 2 Resources in the 'Error' state. 1 Resources in the 'OK' state."
    /// </summary>
    public static string DistributionSummary(AlarmObject alarm)
    {
        var resources = alarm.MonitorViews.SelectMany(mv => mv.ChangedResources).ToList();
        var summary = $"{resources.Count} resources with changed state in {alarm.MonitorViews.Count} Monitor Views ({string.Join(", ", alarm.MonitorViews.Select(mv => mv.Name))}).";
        foreach (var group in resources.GroupBy(r => r.StatusCode.StatusCode))
            summary += $" {group.Count()} Resources in the '{group.First().StatusCode.Name}' state.";

        return summary;
    }

    /// <summary>
    /// Replaces {StatusAndCount} with e.g. "1 Error, 2 OK", or else {Status} with e.g. "Error, OK",
    /// from the views' status codes, worst state first.
    /// </summary>
    public static string ReplaceStatusTokens(string subject, IEnumerable<int> statusCodes)
    {
        var codes = statusCodes.ToList();
        var withCount = subject.Contains("{StatusAndCount}");
        var parts = States.Select(s => (s, n: codes.Count(c => c == s.Code))).Where(x => x.n > 0)
            .Select(x => (withCount ? $"{x.n} " : string.Empty) + (x.n > 1 ? x.s.Many : x.s.One));

        return subject.Replace(withCount ? "{StatusAndCount}" : "{Status}", string.Join(", ", parts));
    }
}

/// <summary>
/// Explains why a test alarm sent nothing: the states it holds that the 'Send on' options leave out.
/// </summary>
public static class AlarmSendOnHelper
{
    private static readonly string[] Names = ["OK", "Warning", "Error", "Unavailable", "Connection Error"];

    /// <summary>
    /// E.g. codes [2, 0] with only SendOnWarning gives "the alarm holds the state(s) OK, Error,
    /// which the 'Send on' options leave out."; null when no state is left out.
    /// </summary>
    public static string DescribeUnmatchedStates(IEnumerable<int> statusCodes, bool sendOnOK, bool sendOnWarning, bool sendOnError, bool sendOnUnavailable, bool sendOnSourceError)
    {
        bool[] sendOn = [sendOnOK, sendOnWarning, sendOnError, sendOnUnavailable, sendOnSourceError];
        var unmatched = statusCodes.Distinct().Where(c => c is >= 0 and <= 4 && !sendOn[c]).Order().Select(c => Names[c]).ToList();

        return unmatched.Count == 0 ? null : $"the alarm holds the state(s) {string.Join(", ", unmatched)}, which the 'Send on' options leave out.";
    }
}
