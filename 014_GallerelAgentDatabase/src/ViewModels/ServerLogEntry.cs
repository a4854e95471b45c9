namespace Gallerel.Agent.Database.ViewModels;

/// <summary>
/// Server log entry.
/// </summary>
public class ServerLogEntry
{
	/// <summary>
	/// Gets or sets the log date and time.
	/// </summary>
	public DateTime LogDateTime { get; set; }

	/// <summary>
	/// Gets the log date in a formatted string representation.
	/// </summary>
	public string LogDate
	{
		get
		{
			// DateTime.MinValue marks an unset time, which shows as blank rather than as year
			// 0001.
			if (LogDateTime == DateTime.MinValue)
			{
				return string.Empty;
			}

			// The trailing Z is literal text, appended whatever the Kind of LogDateTime.
			return LogDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ");
		}
	}

	/// <summary>
	/// Gets the log date in UTC format.
	/// </summary>
	public string LogDateUTC
	{
		get
		{
			if (LogDateTime == DateTime.MinValue)
			{
				return string.Empty;
			}

			// Uses the current culture's default format, unlike LogDate's fixed pattern.
			return $"UTC: {LogDateTime}";
		}
	}

	/// <summary>
	/// Gets or sets the process info of the log entry.
	/// </summary>
	public string ProcessInfo { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets the log entry text.
	/// </summary>
	public string Text { get; set; } = string.Empty;
}
