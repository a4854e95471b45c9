namespace Gallerel.Libraries.Model.Log;

/// <summary>
/// Type of notification.
/// </summary>
public enum NotificationType
{
	/// <summary>
	/// It's an alarm.
	/// </summary>
	Alarm
}
