namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// A named set of time intervals.
/// </summary>
[Serializable]
public class TimeIntervalConfig
{
	/// <summary>
	/// Instantiates a new TimeIntervalConfig object.
	/// </summary>
	public TimeIntervalConfig()
	{
	}

	/// <summary>
	/// Database PK of the TimeIntervalConfig.
	/// </summary>
	public Int32? TimeIntervalConfigId { get; set; }

	/// <summary>
	/// The name of the TimeIntervalConfig object.
	/// </summary>
	public String Name { get; set; }

	/// <summary>
	/// A human-readable description of the TimeIntervalConfig.
	/// </summary>
	public String Description { get; set; }

	/// <summary>
	/// Indicates whether this TimeIntervalConfig is available for detailed time search.
	/// </summary>
	public Boolean AllowDetailedTimeSearch { get; set; }

	/// <summary>
	/// Flag to indicate whether the TimeIntervalConfig has been deleted (True) or active
	/// (False).
	/// </summary>
	public Boolean IsDeleted { get; set; }

	/// <summary>
	/// The TimeIntervals associated with the TimeIntervalConfig.
	/// </summary>
	public IList<TimeInterval> TimeIntervals { get; set; }

	/// <summary>
	/// The user who created the TimeIntervalConfig.
	/// </summary>
	public String CreatedBy { get; set; }

	/// <summary>
	/// The date/time that the TimeIntervalConfig was created.
	/// </summary>
	public DateTime Created { get; set; }

	/// <summary>
	/// The user who most recently changed the TimeIntervalConfig.
	/// </summary>
	public String ChangedBy { get; set; }

	/// <summary>
	/// The date/time that the TimeIntervalConfig was most recently changed.
	/// </summary>
	public DateTime Changed { get; set; }
}
