#nullable enable
using System;

namespace Gallerel.Core.McpServer.Abstractions
{
    /// <summary>
    /// A Source (NServiceBus endpoint, BizTalk instance, or other agent) entry.
    /// </summary>
    /// <param name="Id">Gets the surrogate key for the source.</param>
    /// <param name="Name">Gets the source name.</param>
    /// <param name="Description">Gets the source description. May be the empty string when no description was recorded.</param>
    /// <param name="IsDeleted">Gets a value indicating whether the source is soft-deleted.</param>
    /// <param name="IsAlive">Gets the agent liveness flag. <c>null</c> when no heartbeat has been recorded.</param>
    /// <param name="LastPing">Gets the timestamp of the last heartbeat received from the agent. <c>null</c> when no heartbeat has been recorded.</param>
    /// <param name="AgentType">Gets the agent type identifier (for example <c>NServiceBus</c> or <c>BizTalk</c>).</param>
    /// <param name="Environment">Gets the environment label for the source (for example <c>Production</c>, <c>Test</c>).</param>
    /// <param name="Version">Gets the agent version string reported on the last heartbeat.</param>
    /// <param name="CreatedUtc">Gets the timestamp the source was created.</param>
    public record SourceDto(
        int Id,
        string Name,
        string Description,
        bool IsDeleted,
        bool? IsAlive,
        DateTime? LastPing,
        string AgentType,
        string Environment,
        string Version,
        DateTime CreatedUtc);
}
