using System;

namespace Gallerel.Libraries.Model.BizTalkLogAgent;

/// <summary>
/// LastDateTimeForTracked.
/// </summary>
public class LastDateTimeForTracked
{
	/// <summary>
	/// The LogAgentValueId
	/// </summary>
	public long LogAgentValueId { get; set; }

	/// <summary>
	/// LastServiceInstanceSequenceNoEvent.
	/// </summary>
	public long? LastServiceInstanceSequenceNoEvent { get; set; }

	/// <summary>
	/// LastDateTimeUtcForTrackedEvent Tick (BizTalk).
	/// </summary>
	public DateTime? LastDateTimeUtcForTrackedEvent { get; set; }

	/// <summary>
	/// LastDateTimeUtcForTrackedData Tick (BizTalk).
	/// </summary>
	public DateTime? LastDateTimeUtcForTrackedData { get; set; }

	/// <summary>
	/// Gets LastDateTimeUtcForTracked.
	/// </summary>
	/// <returns>null if both LastDateTimeUtcForTrackedData and LastDateTimeUtcForTrackedEvent are empty.</returns>
	public DateTime? GetMinDateTime()
	{
		// When both values are null, this returns null rather than DateTime.MinValue, because the
		// return type is nullable.
		if (LastDateTimeUtcForTrackedData == null && LastDateTimeUtcForTrackedEvent == null)
		{ return default; }
		else if (LastDateTimeUtcForTrackedData != null && LastDateTimeUtcForTrackedEvent != null)
		{ return LastDateTimeUtcForTrackedData < LastDateTimeUtcForTrackedEvent ? LastDateTimeUtcForTrackedData : LastDateTimeUtcForTrackedEvent; }
		else if (LastDateTimeUtcForTrackedData is not null)
		{ return LastDateTimeUtcForTrackedData; }
		else
		{ return LastDateTimeUtcForTrackedEvent; }
	}
}
