using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Client of an application, linked to the integration metadata it applies.
/// </summary>
public class ClientInformation
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public int? IntegrationInformationId { get; set; }
}
