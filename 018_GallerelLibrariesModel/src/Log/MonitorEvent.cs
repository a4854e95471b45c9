/*
 * One logged monitor result for a resource, identified by MonitorEventId and reported as the
 * MonitorEvent log item type.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.Interfaces;
using System;

namespace Gallerel.Libraries.Model.Log;

[Serializable]
public class MonitorEvent : LogCreatedItem
{
	public Guid MonitorEventId { get; set; }
	public DateTimeOffset LogDateTime { get; set; }
	public MonitorStatusCode StatusCode { get; set; }
	public MonitorStatusCode? ExpectedStatusCode { get; set; }
	public int ErrorCode { get; set; }
	public string LogText { get; set; }
	public bool ReceiptStatus { get; set; }
	public Resource Resource { get; set; }

	/// <summary>
	/// True exactly when ExpectedStatusCode has a value; the empty private setter discards any
	/// value assigned to it.
	/// </summary>
	public bool UsingExpectedState
	{
		get
		{
			if (ExpectedStatusCode != null) return true;
			return false;
		}
		private set { }
	}

	public override Guid? GetItemId()
	{
		return MonitorEventId;
	}

	public override Types.LogItemTypes GetLogItemType()
	{
		return Types.LogItemTypes.MonitorEvent;
	}
}
