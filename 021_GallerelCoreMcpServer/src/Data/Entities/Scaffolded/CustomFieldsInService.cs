/*
 * Links a CustomValue to a Service by id, with its own IsActive flag, created and changed audit
 * fields and a byte-array Timestamp. Both navigations are null until assigned.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class CustomFieldsInService
{
    public int CustomValueId { get; set; }

    public int ServiceId { get; set; }

    public bool IsActive { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public byte[] Timestamp { get; set; } = null!;

    public virtual CustomValue CustomValue { get; set; } = null!;

    public virtual Service Service { get; set; } = null!;
}
