/*
 * Signals that initial processing is not finished. The parameterless form supplies a default
 * message; the others pass a message and an inner exception through.
 */
namespace Gallerel.Libraries.Agent.Exceptions;

public class InitialProcessingNotCompleteException : Exception
{
	public InitialProcessingNotCompleteException()
		: base("Initial processing is not complete.")
	{
	}

	public InitialProcessingNotCompleteException(string message)
		: base(message)
	{
	}

	public InitialProcessingNotCompleteException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
