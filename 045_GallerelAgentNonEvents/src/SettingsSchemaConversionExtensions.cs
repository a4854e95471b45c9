/*
 * Converts a legacy NonEvents settings model into an existing SettingsRoot, writing into the given
 * root rather than building a new one. ConvertToNewSchema first checks the legacy schema version,
 * then maps both view lists through the private converters. Those converters share one list of
 * unimportable-value messages, filled by the date and enum parsers. Only after the whole list is
 * checked does it write the environment, logging level, performance warnings and views into the
 * root, then name the intervals and stamp the version. Wrapped secrets that cannot be decrypted
 * are dropped with a warning instead of failing the migration.
 */
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Agent.NonEvents.Settings.LegacySettings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.NonEvents;

/// <summary>
/// Migrates the legacy <c>Settings.json</c> (its <c>MonitoringAgent.NonEvents</c>
/// node — deserialized into the mirror model
/// <see cref="Gallerel.Agent.NonEvents.Settings.LegacySettings.LegacySettingsModel" />)
/// to the current schema (version <c>3.0.1</c>), in place. A legacy file whose schema
/// version is not accepted is rejected with an actionable message.
/// </summary>
public static class SettingsSchemaConversionExtensions
{
    /// <summary>
    /// Converts the legacy model into the new <see cref="SettingsRoot" />:
    /// the legacy <c>CultureInfo</c> has no equivalent in the new schema and the
    /// legacy <c>Debug</c> is applied as the
    /// <c>Serilog:LogLevel:MinimumLevel:Override:Gallerel</c> value
    /// (<c>Debug</c> → <c>Debug</c>, otherwise <c>Error</c>). Every date and enum
    /// value is parsed during conversion, so an unreadable value (a date field that
    /// cannot be parsed, or an unknown enum number) is rejected with an actionable
    /// message instead of being written out.
    /// Sets the new root <c>Environment</c> from the legacy <c>Environment</c>, and
    /// sets <see cref="SettingsRoot.Version" /> to <c>3.0.1</c>.
    /// </summary>
    /// <exception cref="System.InvalidOperationException">When the section holds a
    /// value that cannot be migrated losslessly; the source file must be corrected
    /// by hand before starting the agent.</exception>
    public static void ConvertToNewSchema(this LegacySettingsModel oldModel, SettingsRoot settingsRoot, Microsoft.Extensions.Logging.ILogger? logger = null)
    {
        // Runs before any mapping, so a file with an unaccepted version throws before the
        // converters run or the root is touched.
        GuardLegacyVersion(oldModel.Version);

        // Field-level values the new schema does not accept verbatim — bad dates, unknown
        // enum numbers — are collected and the migration fails as a whole, so a corrupt
        // legacy file cannot come out coerced into a "healthy" new one.
        var unimportable = new List<string>();
        // Views are built into locals, not into settingsRoot, so the throw two lines down leaves
        // the root's views exactly as they were. The index goes into each path, so a message can
        // point at a value such as NonEventViews[2].ClearDate.
        var nonEventViews = MapIndexed(oldModel.NonEventViews, (old, index) => MapNonEventView(old, $"NonEventViews[{index}]", unimportable, logger));
        // Shares the same unimportable list as the NonEvent views, so problems from both lists are
        // reported together in one exception.
        var ackNackViews = MapIndexed(oldModel.AckNackViews, (old, index) => MapAckNackView(old, $"AckNackViews[{index}]", unimportable, logger));
        // Every write to settingsRoot comes after this line, so a rejected file leaves the root
        // unchanged. An empty list lets the migration continue.
        ThrowIfUnimportable(unimportable);

        // A blank or whitespace legacy Environment keeps whatever Environment the root already
        // carries instead of clearing it.
        if (!string.IsNullOrWhiteSpace(oldModel.Environment))
            settingsRoot.Environment = oldModel.Environment;

        // Sets only the Gallerel override key; other override entries already in the root are
        // kept.
        ApplyDebugToSerilogOverride(settingsRoot, oldModel.Debug, logger);
        // LongRunningQuery warnings move to Settings:Monitoring:AgentPerformance.
        settingsRoot.Settings.Monitoring.AgentPerformance.LongRunningQueryWarningEnabled = oldModel.LongRunningQueryWarningEnabled;
        // Both values are copied as they stand, with no range or null check.
        settingsRoot.Settings.Monitoring.AgentPerformance.LongRunningQueryDurationWarning = oldModel.LongRunningQueryDurationWarning;

        // CultureInfo is only logged, and only at debug level when a logger is given; nothing in
        // the root changes.
        if (!string.IsNullOrWhiteSpace(oldModel.CultureInfo))
            logger?.LogDebug("Settings migration: legacy 'CultureInfo' ({CultureInfo}) has no equivalent in the new schema and was dropped.", oldModel.CultureInfo);

        // Assigning the lists replaces any views the root already had, rather than merging with
        // them.
        settingsRoot.Settings.Monitoring.NonEventViews = nonEventViews;
        settingsRoot.Settings.Monitoring.AckNackViews = ackNackViews;

        // Runs after the views are assigned, so it works on the migrated views rather than on the
        // root's earlier ones.
        new SettingsValidationService().GeneratePartialIntervalNames(settingsRoot);

        // Set last, so the root only claims the new version once every other field has been
        // written.
        settingsRoot.Version = "3.0.1";
    }

    /// <summary>Rejects a legacy section whose field-level values (bad dates, unknown
    /// enum numbers) could not be migrated losslessly; the source file must be
    /// corrected by hand first.</summary>
    private static void ThrowIfUnimportable(List<string> unimportable)
    {
        // No collected problems means nothing to report and the migration carries on.
        if (unimportable.Count == 0)
            return;

        // Picks the pronoun for the message: one problem reads "Correct or clear it", two or more
        // read "them". The problems are joined with "; ".
        var correct = unimportable.Count == 1 ? "it" : "them";
        throw new System.InvalidOperationException(
            $"The legacy Settings.json holds {string.Join("; ", unimportable)}. Correct or clear {correct} in Settings.json "
            + "(or in MonitoringAgent.NonEvents) and start Gallerel.Agent.NonEvents again. Nothing was imported.");
    }

    /// <summary>Serilog override key the legacy <c>Debug</c> flag migrates into.</summary>
    private const string SerilogGallerelOverrideKey = "Gallerel";

    /// <summary>Applies the legacy <c>Debug</c> flag as the
    /// <c>Serilog:LogLevel:MinimumLevel:Override:Gallerel</c> value.</summary>
    private static void ApplyDebugToSerilogOverride(SettingsRoot settingsRoot, bool debug, Microsoft.Extensions.Logging.ILogger? logger)
    {
        // Any value other than true, including the default false, maps to Error, so the migrated
        // agent logs Gallerel at Error unless Debug was set.
        var substitution = debug ? "Debug" : "Error";
        // The override section is created when the settings carry none, so this write
        // cannot fail on a missing section.
        _ = EnsureSerilogOverrideSection(settingsRoot);
        // The null-forgiving operators rely on EnsureSerilogOverrideSection having created every
        // level of the path on the line above. Writing by index adds the key or overwrites an
        // existing value.
        settingsRoot.Serilog!.LogLevel!.MinimumLevel!.Override![SerilogGallerelOverrideKey] = substitution;
        logger?.LogDebug("Settings migration: legacy 'Debug' ({Debug}) applied as Serilog minimum level '{Level}' for '{Override}'.", debug, substitution, SerilogGallerelOverrideKey);
    }

    /// <summary>Ensures the log-level section
    /// (<c>Serilog:LogLevel:MinimumLevel:Override</c>) exists; returns whether
    /// anything was added.</summary>
    public static bool EnsureSerilogOverrideSection(this SettingsRoot settingsRoot)
    {
        // Each level is created only when it is null, so existing Serilog settings and override
        // entries are kept. The result is true if at least one level had to be created.
        var added = false;
        if (settingsRoot.Serilog == null) { settingsRoot.Serilog = new SerilogSettingsModel(); added = true; }
        if (settingsRoot.Serilog.LogLevel == null) { settingsRoot.Serilog.LogLevel = new Gallerel.Libraries.Agent.Settings.LogLevel(); added = true; }
        if (settingsRoot.Serilog.LogLevel.MinimumLevel == null) { settingsRoot.Serilog.LogLevel.MinimumLevel = new MinimumLevel(); added = true; }
        if (settingsRoot.Serilog.LogLevel.MinimumLevel.Override == null) { settingsRoot.Serilog.LogLevel.MinimumLevel.Override = new Dictionary<string, string>(); added = true; }
        return added;
    }

    // --- schema version guard -------------------------------------------------

    private static void GuardLegacyVersion(string version)
    {
        // An accepted version returns straight away. The three throws below only decide which
        // message explains the rejection.
        if (SettingsSchemaConversionVersions.IsAcceptedOldSettingsVersion(version))
            return;

        // The one version the messages tell the user to upgrade to.
        const string NeedsUpgradeVersion = "2.5";

        // A version that is not even in schema form, for example missing or free text, gets the
        // message about restoring the file.
        if (!SettingsSchemaConversionVersions.IsSchemaVersion(version))
            throw new System.InvalidOperationException(
                "The legacy Settings.json has no recognisable schema 'Version'. Restore the file MonitoringAgent.NonEvents wrote "
                + $"(a copy is in Settings.json.migrating), or start the latest MonitoringAgent.NonEvents once so it rewrites the file at schema '{NeedsUpgradeVersion}'.");

        // A version newer than 2.5 cannot be handled by upgrading the legacy agent, so the message
        // points at upgrading this agent instead.
        if (SettingsSchemaConversionVersions.IsNewerThan(version, NeedsUpgradeVersion))
            throw new System.InvalidOperationException(
                $"The legacy Settings.json has schema version '{version}', which is newer than this Gallerel.Agent.NonEvents "
                + $"can migrate (only '{NeedsUpgradeVersion}'). Upgrade Gallerel.Agent.NonEvents to a version that supports it, then "
                + $"start it again. The file was left untouched.");

        // Reached when the version is a valid schema version no newer than 2.5 that is still not
        // accepted, so the user is told to upgrade the file with the legacy agent first.
        throw new System.InvalidOperationException(
            $"Can only migrate a legacy Settings.json of schema version '{NeedsUpgradeVersion}'; this file reports '{version}'. "
            + $"Upgrade the Settings.json by starting the latest legacy MonitoringAgent.NonEvents once (it upgrades the file in place to '{NeedsUpgradeVersion}'), so "
            + $"no settings are lost, before starting this Gallerel.Agent.NonEvents.");
    }

    // --- view converters ------------------------------------------------------

    private static NonEventView MapNonEventView(LegacyNonEventView old, string path, List<string> unimportable, Microsoft.Extensions.Logging.ILogger? logger)
    {
        // A null TimeConfiguration stays null, while null interval lists become empty lists
        // through MapIndexed. Every nested path starts with this view's path, which keeps the
        // messages precise.
        var view = new NonEventView
        {
            ClearDate = ParseLegacyDate(old.ClearDate, $"{path}.ClearDate", unimportable),
            FullIntervalEvaluationEnabled = old.FullIntervalEvaluationEnabled,
            MonthlyIntervals = MapIndexed(old.MonthlyIntervals, (m, i) => MapMonthlyInterval(m, $"{path}.MonthlyIntervals[{i}]", unimportable)),
            TimeConfiguration = old.TimeConfiguration == null ? null : MapTimeConfiguration(old.TimeConfiguration, $"{path}.TimeConfiguration", unimportable)
        };
        // Shared BaseView fields are filled after the specific ones on the same object, with the
        // same path and unimportable list.
        MapBaseView(old, view, path, unimportable, logger);
        return view;
    }

    private static AckNackView MapAckNackView(LegacyAckNackView old, string path, List<string> unimportable, Microsoft.Extensions.Logging.ILogger? logger)
    {
        // ClearDateTimeUTC is the only value parsed here. Matching events are copied without a
        // path because nothing in them can be rejected.
        var view = new AckNackView
        {
            ClearDateTimeUTC = ParseLegacyDate(old.ClearDateTimeUTC, $"{path}.ClearDateTimeUTC", unimportable),
            DelayedWarningEnabled = old.DelayedWarningEnabled,
            EndPointMatching = old.EndPointMatching,
            MatchingEvents = Map(old.MatchingEvents, MapMatchingEvent),
            MaxEventsInGroupEnabled = old.MaxEventsInGroupEnabled,
            MaxEventsInGroupErrorThreshold = old.MaxEventsInGroupErrorThreshold,
            MaxEventsInGroupWarningThreshold = old.MaxEventsInGroupWarningThreshold,
            SearchMaxNumberOfGroups = old.SearchMaxNumberOfGroups,
            SearchTimeSpan = old.SearchTimeSpan,
        };
        // Same shared step as for NonEvent views, so both view kinds report their base fields the
        // same way.
        MapBaseView(old, view, path, unimportable, logger);
        return view;
    }

    private static void MapBaseView(LegacyBaseView old, BaseView target, string path, List<string> unimportable, Microsoft.Extensions.Logging.ILogger? logger)
    {
        // An unknown number is added to the shared list, and the default value it returns is never
        // saved because the migration then throws.
        target.AuthenticationType = ToEnum<AuthenticationType>(old.AuthenticationType, $"{path}.AuthenticationType", unimportable);
        target.Description = old.Description;
        target.Enabled = old.Enabled;
        target.IgnoreDates = Map(old.IgnoreDates, MapIgnoreDate);
        target.Name = old.Name;
        target.SchedulingEnabled = old.SchedulingEnabled;
        // Scheduling intervals have their type checked here.
        target.SchedulingIntervals = MapIndexed(old.SchedulingIntervals, (s, i) => MapScheduleInterval(s, $"{path}.SchedulingIntervals[{i}]", unimportable));
        target.URI = old.URI;
        // Secrets get a path pointing at the secret field itself, used only in the warning when
        // decryption fails. Failed secrets are not added to the unimportable list.
        target.Impersonation = MapImpersonation(old.Impersonation, $"{path}.Impersonation.Password", logger);
        target.OAuthSettings = MapOAuthSettings(old.OAuthSettings, $"{path}.OAuthSettings.ClientSecret", logger);
    }

    /// <summary>
    /// Error and Warning bounds stay null when the legacy ones are null.
    /// </summary>
    private static NonEventTimeConfiguration MapTimeConfiguration(LegacyNonEventTimeConfiguration old, string path, List<string> unimportable) => new()
    {
        Error = MapMinMax(old.Error),
        IgnoreDates = Map(old.IgnoreDates, MapIgnoreDate),
        Intervals = MapIndexed(old.Intervals, (p, i) => MapPartialInterval(p, $"{path}.Intervals[{i}]", unimportable)),
        TimeSpan = old.TimeSpan,
        Warning = MapMinMax(old.Warning)
    };

    /// <summary>
    /// Two values can be rejected here: the clear date and the Type number. Start, End and
    /// DaysOfWeek are copied field by field.
    /// </summary>
    private static PartialInterval MapPartialInterval(LegacyPartialInterval old, string path, List<string> unimportable) => new()
    {
        ClearDate = ParseLegacyDate(old.ClearDate, $"{path}.ClearDate", unimportable),
        DaysOfWeek = MapDaysOfWeek(old.DaysOfWeek),
        DisplayName = old.DisplayName,
        End = MapDayTime(old.End),
        Error = MapMinMax(old.Error),
        FloatingTimeSpan = old.FloatingTimeSpan,
        NameFromView = old.NameFromView,
        Start = MapDayTime(old.Start),
        Type = ToEnum<PartialIntervalType>(old.Type, $"{path}.Type", unimportable),
        Warning = MapMinMax(old.Warning)
    };

    /// <summary>
    /// Only ClearDateTime is checked. StartDay and EndDay are copied as they stand, with no range
    /// check.
    /// </summary>
    private static MonthlyInterval MapMonthlyInterval(LegacyMonthlyInterval old, string path, List<string> unimportable) => new()
    {
        ClearDateTime = ParseLegacyDate(old.ClearDateTime, $"{path}.ClearDateTime", unimportable),
        Description = old.Description,
        Enabled = old.Enabled,
        EndDay = old.EndDay,
        Error = MapMinMax(old.Error),
        NameFromView = old.NameFromView,
        StartDay = old.StartDay,
        Warning = MapMinMax(old.Warning)
    };

    /// <summary>
    /// A blank or whitespace Interval falls back to the default Interval of a freshly built
    /// ScheduleInterval instead of being carried over empty.
    /// </summary>
    private static ScheduleInterval MapScheduleInterval(LegacyScheduleInterval old, string path, List<string> unimportable) => new()
    {
        DisplayName = old.DisplayName,
        Interval = string.IsNullOrWhiteSpace(old.Interval) ? new ScheduleInterval().Interval : old.Interval,
        Type = ToEnum<ScheduleType>(old.Type, $"{path}.Type", unimportable),
        DaysOfWeek = MapDaysOfWeek(old.DaysOfWeek),
        Start = MapDayTime(old.Start),
        End = MapDayTime(old.End)
    };

    /// <summary>
    /// The single legacy MessageType becomes a one-item list, and a null one becomes an empty list.
    /// The other fields are copied unchanged.
    /// </summary>
    private static ExpectedEvent MapMatchingEvent(LegacyMatchingEvent old) => new()
    {
        EndPointId = old.EndPointId,
        ErrorTimeSpan = old.ErrorTimeSpan,
        MessageTypes = old.MessageType != null ? [new() { Name = old.MessageType }] : [],
        Order = old.Order,
        WarningTimeSpan = old.WarningTimeSpan
    };

    private static IgnoreDate MapIgnoreDate(LegacyIgnoreDate old) => new() { Date = old.Date };

    /// <summary>
    /// Returns null for a null input, so missing bounds stay missing instead of becoming an empty
    /// MinMax.
    /// </summary>
    private static MinMax? MapMinMax(LegacyMinMax? old) => old == null ? null : new MinMax
    {
        LogText = old.LogText,
        Max = old.Max,
        Min = old.Min
    };

    private static DaysOfWeek? MapDaysOfWeek(LegacyDaysOfWeek? old) => old == null ? null : new DaysOfWeek
    {
        Monday = old.Monday,
        Tuesday = old.Tuesday,
        Wednesday = old.Wednesday,
        Thursday = old.Thursday,
        Friday = old.Friday,
        Saturday = old.Saturday,
        Sunday = old.Sunday
    };

    private static DayTime? MapDayTime(LegacyDayTime? old) => old == null ? null : new DayTime
    {
        DayOfWeek = old.DayOfWeek,
        Time = old.Time
    };

    /// <summary>
    /// Always returns an Impersonation, even when the legacy one is null. That case gives Enabled
    /// false and null user and password.
    /// </summary>
    private static Impersonation MapImpersonation(LegacyImpersonation? old, string secretPath, Microsoft.Extensions.Logging.ILogger? logger) => new()
    {
        Enabled = old?.Enabled ?? false,
        DomainUser = old?.DomainUser,
        Password = DecryptSecret(old?.Password, secretPath, logger)
    };

    /// <summary>
    /// Like impersonation, a null legacy block still gives an OAuthSettings object, with every
    /// field null.
    /// </summary>
    private static OAuthSettings MapOAuthSettings(LegacyOAuthSettings? old, string secretPath, Microsoft.Extensions.Logging.ILogger? logger) => new()
    {
        TokenUrl = old?.TokenUrl,
        ClientId = old?.ClientId,
        ClientSecret = DecryptSecret(old?.ClientSecret, secretPath, logger),
        Scope = old?.Scope
    };

    /// <summary>
    /// Unwraps a legacy secret into the new schema's plaintext value: legacy values
    /// may be wrapped (<c>IsEncrypted</c>). Plaintext passes through; wrapped secrets
    /// that cannot be decrypted are dropped with a warning, to be re-entered in
    /// Remote Config.
    /// </summary>
    private static string? DecryptSecret(Gallerel.Agent.NonEvents.Settings.LegacySettings.LegacyProtectedString? secret, string path, Microsoft.Extensions.Logging.ILogger? logger)
    {
        // A null secret gives a null value and wrapped false, so it ends at the empty check below.
        var (value, wrapped) = (secret?.Value, secret?.IsEncrypted ?? false);

        // An empty value returns null before the IsEncrypted flag is looked at, so an empty
        // wrapped secret never reaches decryption.
        if (string.IsNullOrEmpty(value))
            return null;

        // Unwrapped values are returned as they stand.
        if (!wrapped)
            return value;

        // A null result means the wrapped value could not be decrypted. Any other result is
        // returned as the plaintext.
        var decrypted = Gallerel.Agent.NonEvents.UpdateSettingsSchema.DecryptOldString(value);
        // The failure is reported to the logger if one is given and always to the console, but the
        // migration continues with the secret left null.
        if (decrypted == null)
        {
            // Logger for any log integration, then the console line for the operator.
            logger?.LogWarning("Settings migration: the secret '{SecretPath}' could not be decrypted and was not carried over. Legacy secrets are protected with Windows DPAPI under the account that saved them, so they can only be read by the same Windows user on the same machine as the legacy install. Re-enter it in Remote Config.", path);
            System.Console.WriteLine($"Warning: the secret '{path}' could not be decrypted and was not carried over. Re-enter it in Remote Config.");
        }

        return decrypted;
    }

    /// <summary>
    /// Parses a legacy date into a <see cref="System.DateTimeOffset" /> with a zero
    /// offset. An empty value becomes null; a value that cannot be parsed is recorded
    /// as unimportable and becomes null.
    /// </summary>
    private static System.DateTimeOffset? ParseLegacyDate(string? raw, string path, List<string> unimportable)
    {
        // Blank input is not an error; it simply means no date.
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        if (!NonEventsHelper.TryParseDate(raw, out var value))
        {
            // The raw text is quoted in the message so the user can find the exact value to
            // correct.
            unimportable.Add($"an unreadable date at '{path}' ('{raw}'), where a date and time such as '2026-06-22T07:59:19Z' is accepted");
            return null;
        }

        // The parsed value gets a zero offset.
        return new System.DateTimeOffset(value, System.TimeSpan.Zero);
    }

    /// <summary>Converts a legacy enum number to the typed enum; an out-of-range value
    /// is recorded as unimportable.</summary>
    private static TEnum ToEnum<TEnum>(int raw, string path, List<string> unimportable) where TEnum : struct, System.Enum
    {
        // Checks against the defined members of TEnum. For example, a raw 7 in an enum that only
        // defines 0 to 2 is reported, listing every member with its number.
        if (!System.Enum.IsDefined(typeof(TEnum), raw))
        {
            // Derived from the enum itself (each member with its numeric value), so it
            // stays accurate when the enum changes.
            var acceptedValues = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Enum.GetValues<TEnum>(), member => $"{System.Convert.ToInt32(member, System.Globalization.CultureInfo.InvariantCulture)} ({member})"));
            unimportable.Add($"an unknown {typeof(TEnum).Name} at '{path}' ({raw}), where {JoinAlternatives(acceptedValues)} is accepted");
            // The returned default value is only a placeholder, because the filled list makes
            // ThrowIfUnimportable reject the whole migration.
            return default;
        }

        // Reached only for defined numbers, so the cast gives a named member.
        return (TEnum)System.Enum.ToObject(typeof(TEnum), raw);
    }

    /// <summary>
    /// Joins three items A, B, C as "A, B or C". A single item is returned as it is, and an empty
    /// list gives an empty string.
    /// </summary>
    private static string JoinAlternatives(List<string> alternatives) => alternatives.Count > 1
        ? string.Join(", ", alternatives[..^ 1]) + " or " + alternatives[^ 1]
        : string.Concat(alternatives);

    // --- small mapping helpers ------------------------------------------------

    private static List<TNew> Map<TOld, TNew>(List<TOld>? source, System.Func<TOld, TNew> map) => source?.Select(map).ToList() ?? [];

    /// <summary>
    /// Select passes a zero-based index to the converter. A null source list, like in Map above,
    /// becomes an empty list rather than null.
    /// </summary>
    private static List<TNew> MapIndexed<TOld, TNew>(List<TOld>? source, System.Func<TOld, int, TNew> map) => source?.Select(map).ToList() ?? [];
}
