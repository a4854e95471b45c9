/*
 * Service states numbered 1 to 7; the default value 0 has no name.
 */
namespace Gallerel.Libraries.Models.Generic.Windows.Services
{
	public enum WindowsServiceStatus
	{
		Stopped = 1,
		StartPending = 2,
		StopPending = 3,
		Running = 4,
		ContinuePending = 5,
		PausePending = 6,
		Paused = 7
	}
}
