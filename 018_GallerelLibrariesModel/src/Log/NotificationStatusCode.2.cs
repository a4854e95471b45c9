namespace Gallerel.Libraries.Model.Log;

/// <summary>
/// The level to use when validating. Use the highest in order to show highest priority
/// </summary>
public enum NotificationStatusCode
{
	/// <summary>
	/// OK is 0 and ERROR is 2, so the highest value is the most severe.
	/// </summary>
	OK,

	WARNING,

	ERROR
}
