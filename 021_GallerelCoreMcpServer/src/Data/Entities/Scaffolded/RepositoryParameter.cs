/*
 * Stores one key and value pair as strings, with a DataType string beside the value and audit
 * fields. The class itself does no conversion of Value.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class RepositoryParameter
{
    public int RepositoryParameterId { get; set; }

    public string Key { get; set; } = null!;

    public string Value { get; set; } = null!;

    public string DataType { get; set; } = null!;

    public string? Description { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public byte[]? Timestamp { get; set; }
}
