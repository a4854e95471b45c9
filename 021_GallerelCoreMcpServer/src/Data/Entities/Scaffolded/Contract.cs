/*
 * Describes a contract with optional System and Service links, a required TransportContract link,
 * a name and description, active and deleted flags, audit fields and a byte-array Timestamp. Its
 * collections hold integration links, custom field values, resource links and transports.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class Contract
{
    public int ContractId { get; set; }

    public int? SystemId { get; set; }

    public int? ServiceId { get; set; }

    public int TransportContractId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string? WebSite { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public byte[] Timestamp { get; set; } = null!;

    public virtual ICollection<ContractsInIntegration> ContractsInIntegrations { get; set; } = new List<ContractsInIntegration>();

    public virtual ICollection<CustomFieldsInContract> CustomFieldsInContracts { get; set; } = new List<CustomFieldsInContract>();

    public virtual ICollection<ResourcesInContract> ResourcesInContracts { get; set; } = new List<ResourcesInContract>();

    public virtual Service? Service { get; set; }

    /// <summary>
    /// Here System names the entity type in this namespace, which name lookup finds before the
    /// System namespace, so this nullable navigation points to that class.
    /// </summary>
    public virtual System? System { get; set; }

    public virtual TransportContract TransportContract { get; set; } = null!;

    public virtual ICollection<Transport> Transports { get; set; } = new List<Transport>();

    /// <summary>
    /// This is a nullable navigation with no matching id property in this class.
    /// </summary>
    public virtual ContractType? ContractType { get; set; }
}
