using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Search field over logged message values.
/// </summary>
public class SearchField
{
    public int SearchFieldId { get; set; }
}
