/*
 * Named integer codes for monitor connection errors, running from -1 to 1.
 */
namespace Gallerel.Libraries.Model.Log;

public static class MonitorConnectionErrorCode
{
	public static int ResourceDuplicates => -1;

	public static int MonitorAgentNotAvailable => 0;

	public static int ResourceDeleted => 1;
}
