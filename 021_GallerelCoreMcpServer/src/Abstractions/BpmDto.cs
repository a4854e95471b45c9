/*
 * Positional record bundling a BpmDto's id, name, description, active flag and creation timestamp.
 */
using System;

namespace Gallerel.Core.McpServer.Abstractions
{
    /// <summary>
    /// Compiler generates init-only properties and value-based equality across all five fields.
    /// </summary>
    public record BpmDto(
        int Id,
        string Name,
        string Description,
        bool IsActive,
        DateTime CreatedUtc
    );
}
