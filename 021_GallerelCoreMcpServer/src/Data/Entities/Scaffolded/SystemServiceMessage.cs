using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Message a service of a system sends or receives; IsContract marks it as the service's contract.
/// </summary>
public class SystemServiceMessage
{
    public int ServiceId { get; set; }

    public int MessageId { get; set; }

    public bool? IsContract { get; set; }

    public string? MessageType { get; set; }

    public string? ProcessingDescription { get; set; }
}
