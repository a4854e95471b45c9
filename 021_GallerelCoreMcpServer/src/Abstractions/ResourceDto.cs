#nullable enable
using System;

namespace Gallerel.Core.McpServer.Abstractions
{
    /// <summary>
    /// A Resource configuration entry.
    /// </summary>
    /// <param name="Id">Gets the surrogate key for the resource.</param>
    /// <param name="Name">Gets the resource name.</param>
    /// <param name="Description">Gets the resource description. May be the empty string when no description was recorded.</param>
    /// <param name="StatusCode">Gets the raw <c>StatusCode</c> value: <c>0</c> inactive, <c>1</c> active, <c>4</c> deleted.</param>
    /// <param name="CreatedUtc">Gets the timestamp the resource was created.</param>
    public record ResourceDto(
        int Id,
        string Name,
        string Description,
        int StatusCode,
        DateTime CreatedUtc);
}
