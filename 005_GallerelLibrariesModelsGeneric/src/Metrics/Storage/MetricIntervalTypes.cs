using System;

namespace Gallerel.Libraries.Models.Generic.Metrics.Storage;

[Flags]
public enum MetricIntervalTypes
{
	/// <summary>
	/// Bit flags; None is 0.
	/// </summary>
	None = 0x0,
	// Relative based
	Hourly = 0x1,
	Daily = 0x2,
	Monthly = 0x4,
	Yearly = 0x8,
	// Absolute based
	Fixed_TimeOfDay = 0x10,
	Fixed_DayOfMonth = 0x20,
	// Minutely based
	Minutely = 0x40,
	Every_5_Minutes = 0x80,
	Every_15_Minutes = 0x100,
	// Week based
	Weekly = 0x200
}
