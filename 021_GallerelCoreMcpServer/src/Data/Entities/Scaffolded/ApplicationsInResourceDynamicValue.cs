/*
 * Links an Application to a ResourceDynamicValue by id, with a required Action string, audit
 * fields and a byte-array Timestamp.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class ApplicationsInResourceDynamicValue
{
    public int ApplicationId { get; set; }

    public int ResourceDynamicValueId { get; set; }

    /// <summary>
    /// This is declared non-nullable but initialised with null!, so it stays null on a new instance
    /// until a value is set.
    /// </summary>
    public string Action { get; set; } = null!;

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public byte[] Timestamp { get; set; } = null!;

    public virtual Application Application { get; set; } = null!;

    public virtual ResourceDynamicValue ResourceDynamicValue { get; set; } = null!;
}
