using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// A time interval is made up of two parts, a quantity, and a time unit.
/// </summary>
[Serializable]
public class TimeInterval
{
	/// <summary>
	/// Instantiates a new TimeInterval object.
	/// </summary>
	public TimeInterval()
	{
	}

	/// <summary>
	/// Database PK of the time interval.
	/// </summary>
	public Int32? TimeIntervalId { get; set; }

	/// <summary>
	/// The quantity portion of the time interval (e.g. the 52 in "every 52 seconds")
	/// </summary>
	[Required]
	[Range(0, Int32.MaxValue)]
	public Int32 Quantity { get; set; }

	/// <summary>
	/// The time portion of the time interval (e.g. the "seconds" in "every 52 seconds")
	/// </summary>
	[Required]
	public TimeUnit Unit { get; set; }

	/// <summary>
	/// A human-readable description of the interval (optional)
	/// </summary>
	public String Description { get; set; }

	/// <summary>
	/// Flags the interval as deleted.
	/// </summary>
	public Boolean IsDeleted { get; set; }

	/// <summary>
	/// The user who created the interval.
	/// </summary>
	public String CreatedBy { get; set; }

	/// <summary>
	/// The date/time that the interval was created.
	/// </summary>
	public DateTime Created { get; set; }

	/// <summary>
	/// The user who most recently changed the interval.
	/// </summary>
	public String ChangedBy { get; set; }

	/// <summary>
	/// The date/time that the interval was most recently changed.
	/// </summary>
	public DateTime Changed { get; set; }

	/// <summary>
	/// Adds the current time interval to a date/time value and returns the result.  For example, let's say that
	/// this time interval was equal to the time interval "5 seconds" and that the dateTime parameter was
	/// "Monday, Jan 5 2007 11:20:00.0".  The return value from this method would be "Monday, Jan 5 2007
	/// 11:20:05.0".
	/// </summary>
	/// <param name="dt">The DateTime value to add the time interval to</param>
	/// <returns>the time interval plus the date/time value provided as a parameter</returns>
	public DateTime Add(DateTime dt)
	{
		// Units are checked one by one. Any TimeUnit value not listed throws ArgumentException.
		if (Unit == TimeUnit.Seconds)
		{
			return dt.AddSeconds(Quantity);
		}
		else if (Unit == TimeUnit.Minutes)
		{
			return dt.AddMinutes(Quantity);
		}
		else if (Unit == TimeUnit.Hours)
		{
			return dt.AddHours(Quantity);
		}
		else if (Unit == TimeUnit.Days)
		{
			return dt.AddDays(Quantity);
		}
		else if (Unit == TimeUnit.Weeks)
		{
			// Weeks become days: 3 weeks adds 21 days. Like the other Add calls, this throws
			// ArgumentOutOfRangeException when the result falls outside DateTime's range.
			return dt.AddDays(7 * Quantity);
		}
		else if (Unit == TimeUnit.Months)
		{
			// Months and years follow the calendar. Jan 31 plus 1 month gives Feb 28 or 29, so one
			// month is not a fixed length.
			return dt.AddMonths(Quantity);
		}
		else if (Unit == TimeUnit.Years)
		{
			return dt.AddYears(Quantity);
		}
		else
		{
			throw new ArgumentException("TimeInterval has unknown TimeUnit");
		}
	}

	/// <summary>
	/// Converts the time interval, such as "5 seconds", "3 hours", or "9 months",
	/// to a .NET TimeSpan object, measured from the current UTC time.
	/// </summary>
	/// <returns>a TimeSpan version of the time interval represented in this object.
	/// For "months" or "years" the result depends upon the current time when the
	/// method is called.</returns>
	public TimeSpan ToTimeSpan()
	{
		// For months and years the span depends on today's date: 1 month from Jan 31 is 28 or 29
		// days, from Mar 1 it is 31. The clock is read once, so the span is the exact interval.
		DateTime now = DateTime.Now.ToUniversalTime();
		return Add(now) - now;
	}
}

/// <summary>
/// Compares TimeIntervals by value, not by their ID's or by their spread.
/// For example, "3 minutes" will be counted as equal to "3 minutes",
/// but it would not be equal to "20 seconds" even though both time ranges
/// represent the same amount of time.
/// </summary>
public class TimeIntervalValueComparer : IEqualityComparer<TimeInterval>
{
	/// <summary>
	/// Determines whether the specified TimeInterval Objects represented in parameters x
	/// and y are equal.
	/// </summary>
	/// <param name="x">The first TimeInterval Object to compare.</param>
	/// <param name="y">The second TimeInterval Object to compare.</param>
	/// <returns>True if both the quantity and units are equal, false if either the
	/// quantity or the unit (or both) are different.</returns>
	public bool Equals(TimeInterval x, TimeInterval y)
	{
		//Check whether the objects' references are the same. 
		if (ReferenceEquals(x, y)) return true;

		// Check whether any of the compared objects are null.
		if (x is null || y is null)
			return false;

		// Only quantity and unit count. Id, description and audit fields are ignored, so 60
		// seconds and 1 minute are not equal.
		return x.Quantity == y.Quantity && x.Unit == y.Unit;

	}

	/// <summary>
	/// Returns a hash code for the Object specified.
	/// </summary>
	/// <param name="obj">The Object to retrieve the hash code for.</param>
	/// <returns>The hash code for the specified object.</returns>
	public int GetHashCode(TimeInterval obj)
	{
		// Hashes the quantity followed by the unit name, e.g. 5 and Minutes gives "5Minutes". This
		// matches what Equals compares.
		return String.Concat(obj.Quantity, obj.Unit.ToString()).GetHashCode();
	}
}
