/*
 * Key-value entity for a system-wide setting; Key is required while Value may be null.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Named system-wide setting.
/// </summary>
public class SystemParameter
{
    public int SystemParameterId { get; set; }

    public string Key { get; set; } = null!;

    public string? Value { get; set; }
}
