/*
 * Links a Contract to an Integration by their int ids, with created and changed audit fields and a
 * byte-array Timestamp. Both navigations are null until assigned.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class ContractsInIntegration
{
    public int IntegrationId { get; set; }

    public int ContractId { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public byte[] Timestamp { get; set; } = null!;

    public virtual Contract Contract { get; set; } = null!;

    public virtual Integration Integration { get; set; } = null!;
}
