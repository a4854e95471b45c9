/*
 * Stores the Value of one integration field for one integration. Both IntegrationId and
 * IntegrationFieldId are nullable, matching nullable navigations, so a row may lack either link;
 * Value may also be null.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class IntegrationFieldValue
{
    public int IntegrationFieldValueId { get; set; }

    public int? IntegrationId { get; set; }

    public int? IntegrationFieldId { get; set; }

    public string? Value { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual Integration? Integration { get; set; }

    public virtual IntegrationField? IntegrationField { get; set; }
}
