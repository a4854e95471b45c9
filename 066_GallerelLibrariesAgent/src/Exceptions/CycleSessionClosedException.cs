/*
 * Raised when an operation runs after ProcessMissingResourcesAsync has closed the cycle session;
 * the message names that operation.
 */
namespace Gallerel.Libraries.Agent.Exceptions;

public class CycleSessionClosedException : InvalidOperationException
{
	public CycleSessionClosedException(string operation)
		: base($"The cycle session has been closed. {operation} must not be called after ProcessMissingResourcesAsync.")
	{
	}
}
