#nullable enable
using System;

namespace Gallerel.Core.McpServer.Abstractions
{
    /// <summary>
    /// A System configuration entry.
    /// </summary>
    /// <param name="Id">Gets the surrogate key for the system.</param>
    /// <param name="Name">Gets the system name.</param>
    /// <param name="Description">Gets the system description. May be the empty string when no description was recorded.</param>
    /// <param name="IsActive">Gets the raw <c>IsActive</c> flag from the underlying entity.</param>
    /// <param name="CreatedUtc">Gets the timestamp the system was created.</param>
    /// <param name="WebSite">Gets the system's web site, if recorded. May be the empty string.</param>
    public record SystemDto(
        int Id,
        string Name,
        string Description,
        bool IsActive,
        DateTime CreatedUtc,
        string? WebSite = null);
}
