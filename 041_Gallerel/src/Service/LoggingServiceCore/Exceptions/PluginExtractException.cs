/*
 * Exception marked serializable, with the standard constructors. The protected constructor passes
 * SerializationInfo and StreamingContext to the base Exception for deserialization.
 */
namespace Gallerel.Service.LoggingServiceCore.Exceptions;

[Serializable]
public class PluginExtractException : Exception {
    public PluginExtractException() { }

    public PluginExtractException(string message) : base(message) { }

    public PluginExtractException(string message, Exception inner) : base(message, inner) { }

    protected PluginExtractException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
}
