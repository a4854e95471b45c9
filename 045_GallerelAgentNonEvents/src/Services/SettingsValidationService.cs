using System.Globalization;

using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Validates the configuration of the Non-Events Agent: the Non-Event views with their full,
/// partial and monthly intervals, and the ACK/NAK views. Every check appends to the list, so one
/// call reports every problem at once.
/// </summary>
public class SettingsValidationService : ISettingsValidationService
{
    public List<ErrorDto> Validate(SettingsRoot settings)
    {
        var errors = new List<ErrorDto>();
        var monitoring = settings.Settings?.Monitoring;

        if (monitoring == null)
            return errors;

        if (HasDuplicateNames(monitoring.NonEventViews.Select(view => view.Name)))
            errors.Add(Error("NE-001", "Duplicate error", "Duplicate Non-Event configurations with the same name are not permitted. Please ensure that each configuration has a unique name"));

        if (HasDuplicateNames(monitoring.AckNackViews.Select(view => view.Name)))
            errors.Add(Error("AN-001", "Duplicate error", "Duplicate ACK/NAK configurations with the same name are not permitted. Please ensure that each configuration has a unique name"));

        foreach (var view in monitoring.NonEventViews)
        {
            errors.AddRange(ValidateNonEventView(view, monitoring.IntervalInSeconds));

            foreach (var monthly in view.MonthlyIntervals)
                errors.AddRange(ValidateMonthlyInterval(view, monthly));
        }

        foreach (var view in monitoring.AckNackViews)
        {
            if (string.IsNullOrWhiteSpace(view.Name))
                errors.Add(Error("AN-002", "Missing value", "Every ACK/NAK configuration needs a name"));

            if (string.IsNullOrWhiteSpace(view.URI))
                errors.Add(Error("AN-003", "Missing value", $"The ACK/NAK configuration '{view.Name}' has no Log View API URI"));

            if (view.SearchTimeSpan <= TimeSpan.Zero)
                errors.Add(Error("AN-004", "Invalid value", $"The 'Search time span' of the ACK/NAK configuration '{view.Name}' must be greater than zero"));
        }

        return errors;
    }

    /// <summary>
    /// Settings that are accepted but probably not what was meant: a view polled less often than
    /// its search time span reaches back, so events logged in between are never counted.
    /// </summary>
    public List<ErrorDto> GetAdvisories(SettingsRoot settings)
    {
        var advisories = new List<ErrorDto>();
        var monitoring = settings.Settings?.Monitoring;

        if (monitoring == null)
            return advisories;

        foreach (var view in monitoring.NonEventViews)
        {
            var interval = TimeSpan.FromSeconds(view.IntervalInSeconds ?? monitoring.IntervalInSeconds);

            if (TryParseSpan(view.TimeConfiguration?.TimeSpan, out var searchTimeSpan) && interval > searchTimeSpan)
                advisories.Add(Error("NE-100", "Advisory", $"The Non-Event configuration '{view.Name}' is queried every {interval} but searches only the last {searchTimeSpan}, so events logged in between are not counted"));
        }

        return advisories;
    }

    public void GeneratePartialIntervalNames(SettingsRoot settings)
    {
        foreach (var view in settings.Settings?.Monitoring?.NonEventViews ?? [])
        {
            if (view.TimeConfiguration?.Intervals is { Count: > 0 } intervals)
                intervals.EnsureDisplayNames();
        }
    }

    /// <summary>
    /// Gives every view, partial and monthly interval its own ConfigurationId: an empty id, or one
    /// already used earlier in the file, is replaced by a new one. Returns whether any id changed.
    /// </summary>
    public bool FixDuplicateConfigurationIds(SettingsRoot settings)
    {
        var monitoring = settings.Settings?.Monitoring;

        if (monitoring == null)
            return false;

        var configurations = new List<IIdentifiedConfiguration>();

        foreach (var view in monitoring.NonEventViews)
        {
            configurations.Add(view);
            configurations.AddRange(view.TimeConfiguration?.Intervals ?? []);
            configurations.AddRange(view.MonthlyIntervals);
        }

        configurations.AddRange(monitoring.AckNackViews);

        var seen = new HashSet<Guid>();
        var changed = false;

        foreach (var configuration in configurations)
        {
            if (configuration.ConfigurationId == Guid.Empty || !seen.Add(configuration.ConfigurationId))
            {
                configuration.ConfigurationId = Guid.NewGuid();
                seen.Add(configuration.ConfigurationId);
                changed = true;
            }
        }

        return changed;
    }

    /// <summary>
    /// Validates one Non-Event view with its Full Interval settings: a name, a Log View API URI, a
    /// search time span above zero, thresholds whose minimum does not exceed their maximum and,
    /// while the Full Interval is evaluated, at least one enabled threshold.
    /// </summary>
    public List<ErrorDto> ValidateNonEventView(NonEventView view, int intervalInSeconds)
    {
        var errors = new List<ErrorDto>();

        if (string.IsNullOrWhiteSpace(view.Name))
            errors.Add(Error("NE-002", "Missing value", "Every Non-Event configuration needs a name"));

        if (string.IsNullOrWhiteSpace(view.URI))
            errors.Add(Error("NE-003", "Missing value", $"The Non-Event configuration '{view.Name}' has no Log View API URI"));

        if ((view.IntervalInSeconds ?? intervalInSeconds) < 1)
            errors.Add(Error("NE-004", "Invalid value", $"The interval of the Non-Event configuration '{view.Name}' must be at least 1 second"));

        var time = view.TimeConfiguration;

        if (!TryParseSpan(time?.TimeSpan, out var searchTimeSpan) || searchTimeSpan.TotalSeconds < 1)
        {
            errors.Add(Error("NE-005", "Invalid value", $"The configuration parameter 'Search time span' of '{view.Name}' does not contain a valid time span of at least one second (value='{time?.TimeSpan}')"));
        }

        AddThresholdErrors(errors, "NE-006", $"'{view.Name}'", time?.Warning, time?.Error, view.FullIntervalEvaluationEnabled);

        foreach (var interval in time?.Intervals ?? [])
            AddThresholdErrors(errors, "NE-007", $"'{view.Name}', interval '{interval.ResolveName()}'", interval.Warning, interval.Error, requireOne: false);

        return errors;
    }

    /// <summary>
    /// Validates one monthly interval: both days must be a day of the month, 1 to 31 from the start
    /// or -1 to -31 from the end, and the thresholds must be usable.
    /// </summary>
    public List<ErrorDto> ValidateMonthlyInterval(NonEventView view, MonthlyInterval monthlyInterval)
    {
        var errors = new List<ErrorDto>();

        if (!IsDayOfMonth(monthlyInterval.StartDay))
            errors.Add(Error("NE-010", "Invalid value", $"Start day '{monthlyInterval.StartDay}' of a monthly interval of '{view.Name}' is not a day of the month (1 to 31, or -1 to -31 counted from the end of the month)"));

        if (!IsDayOfMonth(monthlyInterval.EndDay))
            errors.Add(Error("NE-011", "Invalid value", $"End day '{monthlyInterval.EndDay}' of a monthly interval of '{view.Name}' is not a day of the month (1 to 31, or -1 to -31 counted from the end of the month)"));

        AddThresholdErrors(errors, "NE-012", $"'{view.Name}', monthly interval", monthlyInterval.Warning, monthlyInterval.Error, requireOne: true);

        return errors;
    }

    private static void AddThresholdErrors(List<ErrorDto> errors, string code, string owner, MinMax? warning, MinMax? error, bool requireOne)
    {
        foreach (var (name, threshold) in new[] { ("Warning", warning), ("Error", error) })
        {
            if (threshold is { Max: >= 0 } && threshold.Min > threshold.Max)
                errors.Add(Error(code, "Invalid value", $"The {name} threshold of {owner} has a minimum ({threshold.Min}) greater than its maximum ({threshold.Max})"));
        }

        // A maximum of -1 and a minimum below 1 disable a threshold.
        if (requireOne && (warning?.Max ?? -1) == -1 && (warning?.Min ?? 0) < 1 && (error?.Max ?? -1) == -1 && (error?.Min ?? 0) < 1)
            errors.Add(Error(code, "Invalid value", $"All thresholds (Min/Max) of {owner} are set to disabled values, which is not allowed"));
    }

    private static bool IsDayOfMonth(int day) => day is >= 1 and <= 31 or >= -31 and <= -1;

    private static bool TryParseSpan(string? value, out TimeSpan span) =>
        TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out span);

    private static bool HasDuplicateNames(IEnumerable<string?> names) =>
        names.Where(name => !string.IsNullOrWhiteSpace(name))
            .GroupBy(name => name!.Trim(), StringComparer.OrdinalIgnoreCase)
            .Any(group => group.Count() > 1);

    private static ErrorDto Error(string code, string title, string message) => new() { Code = code, Title = title, Message = message };
}
