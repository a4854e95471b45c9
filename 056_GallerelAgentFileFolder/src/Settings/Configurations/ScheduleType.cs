namespace Gallerel.Agent.FileFolder.Settings.Configurations;

/// <summary>
/// Configurable schedule types.
/// </summary>
public enum ScheduleType
{
	/// <summary>
	/// Single time range.
	/// </summary>
	SingleRange,

	/// <summary>
	/// Multiple days.
	/// </summary>
	MultipleDays,
	// The name HelpersForMonitoring uses.
	SingleDay = SingleRange
}
