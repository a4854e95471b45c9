namespace Gallerel.Agent.RabbitMQ.Models;

/// <summary>
/// Represents a protected string value.
/// </summary>
public class ProtectedString
{
    /// <summary>
    /// Gets or sets the protected string value.
    /// </summary>
    public string Protected { get; set; } = string.Empty;
}
