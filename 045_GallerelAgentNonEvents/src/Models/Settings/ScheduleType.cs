namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// Describes the Scheduling type settingn a PartialInterval
/// </summary>
public enum ScheduleType
{
    /// <summary>
    /// Default, specfiy exactly one time span for evedy day
    /// </summary>
    SingleRange,

    /// <summary>
    /// Specify multiple sliding windows, based on various time span.
    /// </summary>
    MultipleDays,
}
