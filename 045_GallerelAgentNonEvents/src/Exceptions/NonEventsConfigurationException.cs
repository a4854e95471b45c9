namespace Gallerel.Agent.NonEvents.Exceptions;

/// <summary>
/// A Non-Events configuration that cannot be evaluated or presented as it stands (for example a Log
/// View the Web API no longer finds, or a setting without a usable value). The message is shown to
/// the user as it is.
/// </summary>
public class NonEventsConfigurationException : Exception
{
    public NonEventsConfigurationException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}
