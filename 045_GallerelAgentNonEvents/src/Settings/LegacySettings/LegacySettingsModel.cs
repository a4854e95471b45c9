using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.NonEvents.Settings.LegacySettings;

/// <summary>
/// The legacy monolithic Settings.json: a single JSON object holding the agent's
/// operational settings and views. The migration reads this shape; nothing writes it afterwards.
/// </summary>
public sealed class LegacySettingsModel
{
    /// <summary>
    /// Environment identifier.
    /// </summary>
    public string Environment { get; set; }

    public bool Debug { get; set; }
    public string CultureInfo { get; set; }
    public string Version { get; set; } = string.Empty;

    /// <summary>
    /// These defaults apply when the legacy file lacks the keys. They match the AgentPerformance
    /// defaults, so a missing key migrates to the same behaviour.
    /// </summary>
    public bool LongRunningQueryWarningEnabled { get; set; } = true;
    public int LongRunningQueryDurationWarning { get; set; } = 60;

    /// <summary>All Nonevent Views (legacy).</summary>
    public List<LegacyNonEventView> NonEventViews { get; set; }

    /// <summary>All AckNack Views (legacy).</summary>
    public List<LegacyAckNackView> AckNackViews { get; set; }

    /// <summary>Legacy protected values (connection strings etc.).</summary>
    [JsonIgnore]
    public Dictionary<string, string> ProtectedValues { get; set; }
}

/// <summary>
/// The legacy base view shared by Non Event and ACK/NACK Views.
/// </summary>
public abstract class LegacyBaseView
{
    /// <summary>
    /// The LegacyAuthenticationType which can be: UserPass, OAuth or Impersonation.
    /// </summary>
    public int AuthenticationType { get; set; }
    public string Description { get; set; }
    public bool Enabled { get; set; }
    public List<LegacyIgnoreDate> IgnoreDates { get; set; }
    public LegacyImpersonation Impersonation { get; set; }
    public LegacyOAuthSettings OAuthSettings { get; set; }
    public string Name { get; set; }
    public bool SchedulingEnabled { get; set; }
    public List<LegacyScheduleInterval> SchedulingIntervals { get; set; }
    public string URI { get; set; }
}

/// <summary>
/// Legacy Non Event View: monitors when SLA is not fulfilled, i.e. when a message/file/notification
/// suddenly is missing in an endpoint where they should reside.
/// </summary>
public sealed class LegacyNonEventView : LegacyBaseView
{
    public string ClearDate { get; set; }
    /// <summary>
    /// Excluded from JSON. The serialized flag is FullIntervalEvaluationEnabled below, which
    /// defaults to true when absent.
    /// </summary>
    [JsonIgnore]
    public bool? FullIntervallEvaluationEnabled { get; set; }
    public List<LegacyMonthlyInterval> MonthlyIntervals { get; set; }
    public LegacyNonEventTimeConfiguration TimeConfiguration { get; set; }
    /// <summary>
    /// Defaults to true, so an older file without this key keeps full interval evaluation on.
    /// </summary>
    public bool FullIntervalEvaluationEnabled { get; set; } = true;
}

/// <summary>
/// Legacy ACK/NACK View: monitors and produces events from endpoint messages/logs/notifications.
/// </summary>
public sealed class LegacyAckNackView : LegacyBaseView
{
    public string ClearDateTimeUTC { get; set; }
    public bool DelayedWarningEnabled { get; set; }
    public bool EndPointMatching { get; set; }
    public List<LegacyMatchingEvent> MatchingEvents { get; set; }
    public bool MaxEventsInGroupEnabled { get; set; }
    /// <summary>
    /// Nullable, so a missing threshold stays distinct from a threshold of zero.
    /// </summary>
    public int? MaxEventsInGroupErrorThreshold { get; set; }
    public int? MaxEventsInGroupWarningThreshold { get; set; }
    public int SearchMaxNumberOfGroups { get; set; }

    /// <summary>
    /// Stored as a .NET TimeSpan.
    /// </summary>
    public System.TimeSpan SearchTimeSpan { get; set; }
}

/// <summary>
/// Legacy time configuration of a Non Event View.
/// </summary>
public sealed class LegacyNonEventTimeConfiguration
{
    public LegacyMinMax Error { get; set; }
    public List<LegacyIgnoreDate> IgnoreDates { get; set; }
    public List<LegacyPartialInterval> Intervals { get; set; }
    /// <summary>
    /// Kept as raw text, unlike the TimeSpan-typed members of the ACK/NACK view, so a malformed
    /// value does not stop the read.
    /// </summary>
    public string TimeSpan { get; set; }
    public LegacyMinMax Warning { get; set; }
}

public sealed class LegacyPartialInterval
{
    public string ClearDate { get; set; }
    public LegacyDaysOfWeek DaysOfWeek { get; set; }
    public string DisplayName { get; set; }
    public LegacyDayTime End { get; set; }
    public LegacyMinMax Error { get; set; }
    public string FloatingTimeSpan { get; set; }
    public string NameFromView { get; set; }
    public LegacyDayTime Start { get; set; }
    /// <summary>
    /// Carried as a raw integer and not mapped to an enum here.
    /// </summary>
    public int Type { get; set; }
    public LegacyMinMax Warning { get; set; }
}

public sealed class LegacyMonthlyInterval
{
    public string ClearDateTime { get; set; }
    public string Description { get; set; }
    public bool Enabled { get; set; } = true;
    public int EndDay { get; set; }
    public LegacyMinMax Error { get; set; }
    public string NameFromView { get; set; }
    public int StartDay { get; set; }
    public LegacyMinMax Warning { get; set; }
}

/// <summary>
/// Legacy MinMax.
/// </summary>
public sealed class LegacyMinMax
{
    public string LogText { get; set; }
    public int Max { get; set; }
    public int Min { get; set; }
}

/// <summary>
/// Legacy matching event for ACK/NACK views.
/// </summary>
public sealed class LegacyMatchingEvent
{
    public string EndPointId { get; set; }
    public System.TimeSpan ErrorTimeSpan { get; set; }
    public string MessageType { get; set; }
    public int Order { get; set; }
    public System.TimeSpan WarningTimeSpan { get; set; }
}

public sealed class LegacyScheduleInterval
{
    public string DisplayName { get; set; }
    public string Interval { get; set; }
    public int Type { get; set; }
    public LegacyDaysOfWeek DaysOfWeek { get; set; }
    public LegacyDayTime Start { get; set; }
    public LegacyDayTime End { get; set; }
}

public sealed class LegacyDaysOfWeek
{
    public bool Monday { get; set; }
    public bool Tuesday { get; set; }
    public bool Wednesday { get; set; }
    public bool Thursday { get; set; }
    public bool Friday { get; set; }
    public bool Saturday { get; set; }
    public bool Sunday { get; set; }
}

public sealed class LegacyDayTime
{
    /// <summary>
    /// Without a string enum converter in DeserializeOptions, System.Text.Json reads this as a
    /// number. For example, 0 is Sunday and 1 is Monday.
    /// </summary>
    public System.DayOfWeek DayOfWeek { get; set; }
    public string Time { get; set; }
}

public sealed class LegacyIgnoreDate
{
    public string Date { get; set; }
}

/// <summary>
/// Legacy impersonation section of a view.
/// </summary>
public sealed class LegacyImpersonation
{
    public bool Enabled { get; set; }
    public string DomainUser { get; set; }
    /// <summary>
    /// Accepts either a plain string or the {"Protected": ...} wrapper. An absent key leaves the
    /// Empty value in place, never null.
    /// </summary>
    [JsonConverter(typeof(LegacyProtectedStringConverter))]
    public LegacyProtectedString Password { get; set; } = LegacyProtectedString.Empty;
}

/// <summary>
/// Legacy OAuth settings section of a view.
/// </summary>
public sealed class LegacyOAuthSettings
{
    public string TokenUrl { get; set; }
    public string ClientId { get; set; }
    /// <summary>
    /// Same dual shape as Impersonation.Password. The migration must check IsEncrypted before using
    /// Value.
    /// </summary>
    [JsonConverter(typeof(LegacyProtectedStringConverter))]
    public LegacyProtectedString ClientSecret { get; set; } = LegacyProtectedString.Empty;
    public string Scope { get; set; }
}
