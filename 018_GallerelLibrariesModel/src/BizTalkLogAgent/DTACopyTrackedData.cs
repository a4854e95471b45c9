using System;

namespace Gallerel.Libraries.Model.BizTalkLogAgent;

/// <summary>
/// DTACopyTracedData MODEL.
/// </summary>
public class DTACopyTrackedData
{
	/// <summary>
	/// TotalNumberOfTrackedDataRows.
	/// </summary>
	public int InsertedRows { get; set; }

	/// <summary>
	/// TotalNumberOfTrackedDataBodies.
	/// </summary>
	public int InsertedBodies { get; set; }

	/// <summary>
	/// LastLogDatetime.
	/// </summary>
	public DateTime? LastLogDateTime { get; set; }
}
