/*
 * Plain entity for a custom field definition; ValueType is stored as a bare int, and SingleValue,
 * IsActive and IsDeleted are independent flags.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Custom field definition.
/// </summary>
public class CustomField
{
    public int CustomFieldId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public int ValueType { get; set; }

    public bool SingleValue { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public DateTime Created { get; set; }
}
