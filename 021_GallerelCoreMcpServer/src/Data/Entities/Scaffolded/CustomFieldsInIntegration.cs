/*
 * Links a CustomValue to an Integration by id, with its own IsActive flag, created and changed
 * audit fields and a byte-array Timestamp. Both navigations are null on a new instance until
 * assigned.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class CustomFieldsInIntegration
{
    public int CustomValueId { get; set; }

    public int IntegrationId { get; set; }

    public bool IsActive { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public byte[] Timestamp { get; set; } = null!;

    public virtual CustomValue CustomValue { get; set; } = null!;

    public virtual Integration Integration { get; set; } = null!;
}
