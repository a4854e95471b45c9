using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Represents a ISourceInformation
/// </summary>
public interface ISourceInformation
{
    /// <summary>
    /// Gets the environment.
    /// </summary>
    string Environment { get; }   // "Production", "Staging", "Dev"

    /// <summary>
    /// Gets the type of the agent.
    /// </summary>
    public string AgentType { get; }     // e.g., "Worker"

    /// <summary>
    /// Extensions supported by this agent.
    /// </summary>
    SourceDtoExtensions Extensions { get; }
}
