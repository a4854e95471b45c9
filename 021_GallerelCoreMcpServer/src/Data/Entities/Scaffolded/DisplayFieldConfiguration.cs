using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Named set of display fields.
/// </summary>
public class DisplayFieldConfiguration
{
    public int DisplayFieldConfigurationId { get; set; }
}
