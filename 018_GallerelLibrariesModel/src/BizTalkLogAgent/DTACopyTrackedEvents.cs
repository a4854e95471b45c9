using System;

namespace Gallerel.Libraries.Model.BizTalkLogAgent;

/// <summary>
/// DTACopyTracedEvents Model.
/// </summary>
public class DTACopyTrackedEvents
{
	/// <summary>
	/// TotalNumberOfTrackedEvents.
	/// </summary>
	public int InsertedEvents { get; set; }

	/// <summary>
	/// LastTrackingID.
	/// </summary>
	public long? LastServiceInstanceSequenceNo { get; set; }

	/// <summary>
	/// LastCreatedDatetime.
	/// </summary>
	public DateTime? LastCreated { get; set; }
}
