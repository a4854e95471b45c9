namespace Gallerel.Libraries.Model.Log.Types
{
	/// <summary>
	/// Unknown is 0, so an unset item type reads as Unknown; later members follow declaration
	/// order.
	/// </summary>
	public enum LogItemTypes
	{
		/// <summary>
		/// Unknown type.
		/// </summary>
		Unknown,

		/// <summary>
		/// Comment.
		/// </summary>
		Comment,

		/// <summary>
		/// LogMonitorEvent
		/// </summary>
		MonitorEvent,

		/// <summary>
		/// Event.
		/// </summary>
		Event,

		/// <summary>
		/// Log Audit.
		/// </summary>
		LogAudit,

		/// <summary>
		/// Distrubuted Notification.
		/// </summary>
		DistributedNotification
	}
}
