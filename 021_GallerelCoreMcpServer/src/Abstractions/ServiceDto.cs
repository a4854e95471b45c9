#nullable enable
using System;

namespace Gallerel.Core.McpServer.Abstractions
{
    /// <summary>
    /// A Service configuration entry.
    /// </summary>
    /// <param name="Id">Gets the surrogate key for the service.</param>
    /// <param name="Name">Gets the service name.</param>
    /// <param name="Description">Gets the service description. May be the empty string when no description was recorded.</param>
    /// <param name="Direction">Gets the service direction as stored: <c>0</c> unknown, <c>1</c> inbound, <c>2</c> outbound, <c>3</c> app-to-app, <c>4</c> external.</param>
    /// <param name="IsActive">Gets the raw <c>IsActive</c> flag.</param>
    /// <param name="CreatedUtc">Gets the timestamp the service was created.</param>
    /// <param name="SystemName">Gets the name of the parent <c>System</c> entity (without the <c>Systems/</c> folder prefix).</param>
    public record ServiceDto(
        int Id,
        string Name,
        string Description,
        int Direction,
        bool IsActive,
        DateTime CreatedUtc,
        string SystemName);
}
