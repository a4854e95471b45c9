using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Message type carried by a transport contract.
/// </summary>
public class MessageTypesOnTransport
{
    public int TransportContractId { get; set; }

    public int MessageTypeId { get; set; }

    public virtual MessageType MessageType { get; set; } = null!;
}
