using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Kind of contract.
/// </summary>
public class ContractType
{
    public int ContractTypeId { get; set; }

    public string Name { get; set; } = null!;
}
